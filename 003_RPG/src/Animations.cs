/*
 * Builds a static catalogue of battle animation steps and turns comma-separated step lists into
 * flat event sequences. Init fills DefElement with single AnimationEvent templates made mostly by
 * the New* factory methods. It fills DefAanimation with composite names that map to step lists,
 * and those lists may name other composites. Parse splits a list, expands each composite in place
 * and adds a fresh AnimationEvent for each leaf step, then wraps the flat list in an AnimatiOne.
 * Init must run before Parse, because both dictionaries are null until then; progN is shared by
 * the factories and only numbers event names.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace RPG {
	/// <summary>
	/// Holds only static state and static methods; nothing here reads instance data.
	/// </summary>
	public class Animations {

		/// <summary>
		/// Leaf steps keyed by name. GetList never returns a value from here directly: it passes it
		/// to the AnimationEvent constructor each time the name is used. Keys use the default
		/// case-sensitive comparer and must match exactly, including inner spaces as in "Spaghetti
		/// S_01" or "Blasph Baloon_01".
		/// </summary>
		public static Dictionary<string, AnimationEvent> DefElement;
		/// <summary>
		/// Composite steps keyed by name; each value is a comma-separated list of names from either
		/// dictionary. The lists carry no spaces around commas, because GetList splits on commas
		/// and does not trim. A name present here is expanded as a composite even if DefElement
		/// holds the same key.
		/// </summary>
		public static Dictionary<string, string> DefAanimation;

		/// <summary>
		/// Rebuilds both dictionaries from scratch. Calling it again replaces them, but progN is
		/// not reset, so later event names carry higher numbers.
		/// </summary>
		public static void Init() {
			// Factory-built entries take a start and a duration and store start + duration as the
			// end, so RunToEnemy (1/12, 0.25) ends at 1/3. The direct AnimationEvent constructor
			// calls, such as Summon, FireExplosion and IceWave, pass the end time itself, so
			// FireExplosion spans 0 to 1/6 and IceWave 0 to 1.5. Starts may be negative, and ends
			// can then be negative too: Backstab2 spans about -1.333 to -0.667. Vectors scaled by
			// 10000 give FireWave an x range of -150 to 150 and BombDrop a y range of -300 to -16.
			// Most times here are multiples of 1/60.
			DefElement = new Dictionary<string, AnimationEvent> {
				{ "StepForward", NewMove (0.25f, new Vector3 ( 0, 0, 0 ), new Vector3 ( -32, 0, 0 )  ) },
				{ "StepBack", NewMove (1f / 6f, new Vector3 ( 0, 0, 0 ), new Vector3 ( 32, 0, 0 )   ) },
				{ "StayBack", NewMove (0.6666667f, new Vector3 ( 0, 0, 0 ), new Vector3 ( 0, 0, 0 )   ) },
				{ "RunToEnemy", NewMove (1f / 12f, 0.25f, RelativeTo.Hero, RelativeTo.Target, new Vector3 ( 0, 0, 0 ), new Vector3 ( 32, 0, 0 )   ) },
				{ "RunToEnemy_Wait", NewMove (0, 0.25f, RelativeTo.Hero, RelativeTo.Target, new Vector3 ( 0, 0, 0 ), new Vector3 ( 32, 0, 0 )   ) },
				{ "RunPastEnemy", NewMove (1f / 12f, 0.25f, RelativeTo.Hero, RelativeTo.Target, new Vector3 ( 0, 0, 0 ), new Vector3 ( -32, 0, 0 )   ) },
				{ "Wait10", NewMove (0, 1f / 6f, RelativeTo.Hero, RelativeTo.Hero, new Vector3 ( 0, 0, 0 ), new Vector3 ( 0, 0, 0 )   ) },
				{ "Wait20", NewMove (0, 0.333333343f, RelativeTo.Hero, RelativeTo.Hero, new Vector3 ( 0, 0, 0 ), new Vector3 ( 0, 0, 0 )   ) },
				{ "Wait30", NewMove (0, 0.5f, RelativeTo.Hero, RelativeTo.Hero, new Vector3 ( 0, 0, 0 ), new Vector3 ( 0, 0, 0 )   ) },
				{ "JumpToEnemy0", NewMove (1f / 12f, 0.25f, RelativeTo.Hero, RelativeTo.Target, new Vector3 ( 0, 0, 0 ), new Vector3 ( 125, -150, 0 ), 0, 180  ) },
				{ "JumpToEnemy0_R", NewMove (0, 0.25f, RelativeTo.Hero, RelativeTo.Target, new Vector3 ( 0, 0, 0 ), new Vector3 ( 125, -150, 0 ), 0, 180  ) },
				{ "JumpToEnemy1", NewMove (0, 0.20000002f, RelativeTo.Target, RelativeTo.Target, new Vector3 ( 125, -175, 0 ), new Vector3 ( 32, 0, 0 ), -180, 0  ) },
				{ "Mirror", NewMirror (-1f / 6f, 1.33333337f  ) },
				{ "Mirror2", NewMirror (0, 2  ) },
				{ "Mirror3", NewMirror (0, 2  ) },
				{ "RunOut", NewMove (0.5f, 0.25f, RelativeTo.Hero, RelativeTo.Hero, new Vector3 ( 0, 0, 0 ), new Vector3 ( 316, 0, 0 )   ) },
				{ "BlackHole1", NewAnimation (0, 0.333333343f, RelativeTo.Hero, new Vector3 ( 0, 0, 0 ), 0, 155  ) },
				{ "BlackHole2", NewAnimation (-2, 0.333333343f, RelativeTo.Target, new Vector3 ( 0, 0, 0 ), 0, 156  ) },
				{ "BlackHole1_1", NewAnimation (0, 0.333333343f, RelativeTo.Hero, new Vector3 ( 0, 0, 0 ), 0, 308  ) },
				{ "BlackHole2_1", NewAnimation (-2, 0.333333343f, RelativeTo.Target, new Vector3 ( 0, 0, 0 ), 0, 309  ) },
				{ "Backstab0", NewMove (0, 0.333333343f, RelativeTo.Hero, RelativeTo.Hero, new Vector3 ( 0, 0, 0 ), new Vector3 ( 256, 0, 0 ) ) },
				{ "Backstab1", NewMove (0, 1f/60f, RelativeTo.Hero, RelativeTo.Target, new Vector3 ( 256, 0, 0 ), new Vector3 ( -256, 0, 0 ) ) },
				{ "Backstab2", NewMove (-1.33333337f, 0.6666667f, RelativeTo.Target, RelativeTo.Target, new Vector3 ( -256, 0, 0 ), new Vector3 ( -32, 0, 0 ) ) },
				{ "SwingWeaponBS", NewAttackBackStab (-1f/60f, 0.26666668f, 0, 225 ) },
				{ "Backstab2Var", NewMove (-1.6666667f, 0.5f, RelativeTo.Target, RelativeTo.Target, new Vector3 ( -256, 0, 0 ), new Vector3 ( -32, 0, 0 ) ) },
				{ "TeleportOut", NewMove (-0.5f, 1f/60f, RelativeTo.Hero, RelativeTo.Hero, new Vector3 ( 0, 0, 0 ), new Vector3 ( 0, 1000, 0 ) ) },
				{ "TeleportBack", NewMove (-1f/6f, 1f/60f, RelativeTo.Hero, RelativeTo.Target, new Vector3 ( 0, 0, 0 ), new Vector3 ( -32, 0, 0 ) ) },
				{ "Return", NewReturn ( 0, 0.25f ) },
				{ "Stay", NewStay () },
				{ "StartShowWeapon", NewWeaponDisplay ( 1f/60f, 0.333333343f, new Vector3 ( 12, 0, -5 ), -45 ) },
				{ "StartShowWeapon_R", NewWeaponDisplay ( 0f, 0.333333343f, new Vector3 ( 12, 0, -5 ), -45 ) },
				{ "PRE-StartShowWeapon_R", NewWeaponDisplay ( -0.25f, 0.333333343f, new Vector3 ( 12, 0, -5 ), -45 ) },
				{ "StartShowWeaponR", NewWeaponDisplay ( 1f/60f, 0.333333343f, new Vector3 ( 20, 6, -5 ), 45 ) },
				{ "ContinueShowWeapon60f", NewWeaponDisplay ( 0, 1f ) },
				{ "ContinueShowWeapon20f", NewWeaponDisplay ( 0, 0.333333343f ) },
				{ "SwingWeapon", NewAttack (-1f/60f, 0.26666668f, -45, 90) },
				{ "SwingWeaponSlow", NewAttack (0f, 0.21666668f, 0, 90) },
				{ "StartShowItem30f", NewWeaponThrow (1f/60f, 0.333333343f, RelativeTo.Hero, RelativeTo.Hero, new Vector3 ( 0, -44, 1 ), new Vector3 ( 0, -44, 1 ), 45, 45, -999 ) },
				{ "StartShowItem15f", NewWeaponThrow (1f/60f, 1f/6f, RelativeTo.Hero, RelativeTo.Hero, new Vector3 ( 0, -44, 1 ), new Vector3 ( 0, -44, 1 ), 45, 45, -999 ) },
				{ "ThrowItem", NewWeaponThrow (0, 0.333333343f, RelativeTo.Hero, RelativeTo.Target, new Vector3 ( float.NaN, 0, 0 ), new Vector3 ( 0, -16, 0 ), 45, 1080, -999 ) },
				{ "ThrowArrow", NewWeaponThrow (0, 0.333333343f, RelativeTo.Hero, RelativeTo.Target, new Vector3 ( 0, -24, 0 ), new Vector3 ( 0, -24, 0 ), 45, 45, -999 ) },
				{ "ThrowIcon", NewWeaponThrow (0, 0.333333343f, RelativeTo.Hero, RelativeTo.Target, new Vector3 ( float.NaN, 0, 0 ), new Vector3 ( 0, -16, 0 ), 45, 1080, -999 ) },
				{ "ThrowFlame", NewWeaponThrow (0, 0.333333343f, RelativeTo.Hero, RelativeTo.TargetParty, new Vector3 ( 16, -16, 0 ), new Vector3 ( 0, -16, 0 ), 90, 90, 302, 0, new int[]{150,150}, 287 ) },
				{ "ThrowKi", NewWeaponThrow (0, 0.333333343f, RelativeTo.Hero, RelativeTo.Target, new Vector3 ( 16, -16, 0 ), new Vector3 ( 0, -16, 0 ), 90, 90, 300, 1, new int[]{150,150}, 284 ) },
				{ "VictoryThrow", NewWeaponThrow (0, 0.333333343f, RelativeTo.Hero, RelativeTo.Hero, new Vector3 ( -6, -16, -1 ), new Vector3 ( -6, -175, 0 ), 45, 360, -1 ) },
				{ "VictoryDrop", NewWeaponThrow (0, 0.333333343f, RelativeTo.Hero, RelativeTo.Hero, new Vector3 ( -6, -175, 0 ), new Vector3 ( -6, -16, -1 ), 360, 765, -1 ) },
				{ "VictoryJump", NewMove (0.23333335f, 0.10000001f, new Vector3 ( 0, 0, 0 ), new Vector3 ( 0, -44, 0 )   ) },
				{ "VictoryFall", NewMove (0.45000002f, 0.10000001f, new Vector3 ( 0, 0, 0 ), new Vector3 ( 0, 44, 0 )   ) },
				{ "StartJump", NewOption ( EventType.Jump ) },
				{ "EndJump", NewOption ( EventType.Jump ) },
				{ "Damage", NewDamage ( -0.050000004f, RelativeTo.Target, 1, 1 ) },
				{ "WeaponAnimation", NewAnimation ( -0.33333334f, 0.500000f, RelativeTo.Target, new Vector3 ( 0, 0, 0 ), 0, -2  ) },
				{ "WeaponAnimation1", NewAnimation ( 0, 0.500000f , RelativeTo.Target, new Vector3 ( 0, 0, 0 ), 0, -2  ) },
				{ "WeaponAnimation_FAST", NewAnimation ( -1f / 2f, 0.25f, RelativeTo.Target, new Vector3 ( 0, 0, 0 ), 0, -2  ) },
				{ "PRE-SkillAnimation", NewAnimation ( -0.4f, 0.5f, RelativeTo.Target, new Vector3 ( 0, 0, 0 ), 0, -2  ) },
				{ "SkillAnimation", NewAnimation ( 0f, 0.5f, RelativeTo.Target, new Vector3 ( 0, 0, 0 ), 0, -2  ) },
				{ "ItemAnimation", NewAnimation ( 0f, 0.500000f , RelativeTo.Target, new Vector3 ( 0, 0, 0 ), 0, -2  ) },
				{ "CastAnimation", NewAnimation ( 0.500000f, 0.500000f , RelativeTo.Hero, new Vector3 ( 0, 0, 0 ), 0, 84  ) },
				{ "Explosion", NewAnimation ( 0, 1f / 6f, RelativeTo.Target, new Vector3 ( 0, 0, 0 ), 0, 177  ) },
				{ "Explosion1", NewAnimation ( 0, 1f / 6f, RelativeTo.Target, new Vector3 ( 0, 0, 0 ), 0, 243  ) },
				{ "Flash33", NewAnimation ( 0, 1f / 6f, RelativeTo.Hero, new Vector3 ( 0, 0, 0 ), 0, 33  ) },
				{ "Flash33_2", NewAnimation ( -2, 1f / 6f, RelativeTo.Target, new Vector3 ( 0, 0, 0 ), 0, 66  ) },
				{ "Spaghetti S_01", NewAnimation ( 0, 0.33333334f, RelativeTo.TargetParty, new Vector3 ( 0, 0, 0 ), 0, 77  ) },
				{ "Blasph Baloon_01", NewAnimation ( 0, 0.33333334f, RelativeTo.Hero, new Vector3 ( 0, 0, 0 ), 0, 75  ) },
				{ "Summon", new AnimationEvent("Summon", 0, 1, EventType.Picture, RelativeTo.Absolute, RelativeTo.Absolute, new Vector3 ( 0, 0, 0 ), new Vector3 ( 0, 0, 0 ), 0, 0, 1, 1, 0, new int[]{100,100} ) },
				{ "FireExplosion", new AnimationEvent("Animation", 0f, 0.16666667f, EventType.Animation, RelativeTo.Target, RelativeTo.Target, new Vector3(0, 0, 0), new Vector3(0, 0, 0), 0, 0, 58, 1f, 0, new int[]{100,100}) },
				{ "REDFireExplosion", new AnimationEvent("Animation", 0f, 0.16666667f, EventType.Animation, RelativeTo.Target, RelativeTo.Target, new Vector3(0, 0, 0), new Vector3(0, 0, 0), 0, 0, 226, 1f, 0, new int[]{100,100}) },
				{ "BLACKFireExplosion", new AnimationEvent("Animation", 0f, 0.16666667f, EventType.Animation, RelativeTo.Target, RelativeTo.Target, new Vector3(0, 0, 0), new Vector3(0, 0, 0), 0, 0, 227, 1f, 0, new int[]{100,100}) },
				{ "FireWave", new AnimationEvent("Animation Wave", 0f, 1f, EventType.AnimationWave, RelativeTo.Target, RelativeTo.Target, new Vector3(-0.015f, 0, 0)*10000, new Vector3(0.015f, 0, 0)*10000, 0, 0, 57, 1f, 0, new int[]{100,100}) },
				{ "DarkWave", new AnimationEvent("Animation Wave", 0f, 1f, EventType.AnimationWave, RelativeTo.Target, RelativeTo.Target, new Vector3(-0.015f, 0, 0)*10000, new Vector3(0.015f, 0, 0)*10000, 0, 0, 222, 1f, 0, new int[]{100,100}) },
				{ "IceWave", new AnimationEvent("Animation Wave", 0f, 1.5000001f, EventType.AnimationWave, RelativeTo.Target, RelativeTo.Target, new Vector3(0.03f, 0, 0)*10000, new Vector3(-0.03f, 0, 0)*10000, 0, 0, 57, 1f, 0, new int[]{100,100}) },
				{ "NuclearExplosion", new AnimationEvent("Animation Expansion", 0f, 0.75000006f, EventType.AnimationExplosion, RelativeTo.Target, RelativeTo.Target, new Vector3(0, 0, 0), new Vector3(0.025f, 0, 0)*10000, 0, 0, 79, 1f, 0, new int[]{100,100}) },
				{ "BombDrop", NewWeaponThrow(0f, 2f/3f, RelativeTo.TargetParty, RelativeTo.TargetParty,  -0.03f*10000*Vector3.UnitY, -0.0016f*10000*Vector3.UnitY, -90, -90, 674, 1, new int[]{100,100}, 287) },
				{ "RocketDrop", NewWeaponThrow(0f, 2f/3f, RelativeTo.Hero, RelativeTo.Target, -0.03f*10000*Vector3.UnitY, -0.0016f*10000*Vector3.UnitY, 140, 140, 672, 1, new int[]{125,125}, 286) },
				{ "RocketDrop1", NewWeaponThrow(0f, 2f/3f, RelativeTo.Hero, RelativeTo.Target, -0.03f*10000*Vector3.UnitY, -0.0016f*10000*Vector3.UnitY, 140, 140, 674, 1, new int[]{125,125}, 286) },
				{ "EarlyRocketDrop", NewWeaponThrow(-1f/3f, 2f/3f, RelativeTo.Hero, RelativeTo.Target, -0.03f*10000*Vector3.UnitY, -0.0016f*10000*Vector3.UnitY, 140, 140, 672, 1, new int[]{125,125}, 286) },
				{ "Shake", NewShake(-0.5f, 0.5f, 7f, 6f) },
				{ "NuclearShake", NewShake(-0.73333335f, 0.73333335f, 8f, 7f) },
				{ "WatchDown", NewFace(0, 3.0000002f) },
				{ "RaiseWeapon", NewWeaponDisplay(-3.0000002f, 3.0000002f, new Vector3(0, -10, -1), -45) },
				{ "Trail", new AnimationEvent("Trail", 0f, 1f/60f, EventType.Trailing, RelativeTo.Target, RelativeTo.Target, new Vector3(-0.015f, 0, 0)*10000, new Vector3(0.015f, 0, 0)*10000, 0, 0, 57, 1f, 0, new int[]{100,100}) },
			};

			// Composites can nest several levels deep. Gerico expands SpellCast into 4 steps.
			// RocketRain gives RocketDrop, the 3 steps of RocketExplosion, and four
			// EarlyRocketChain copies of 4 steps each, so Gerico yields 24 events in all. Every
			// name in these lists must exist in one of the two dictionaries when Parse runs. No
			// composite may reach itself, directly or through others, because expansion keeps no
			// record of names already visited. Many keys share identical lists; each is parsed on
			// its own.
			DefAanimation = new Dictionary<string, string> {
				{ "Escape", "Mirror3,RunOut,Stay" },
				{ "RocketExplosion", "Explosion,Shake,Damage" },
				{ "RocketExplosion1", "Explosion1,Shake,Damage" },
				{ "EarlyRocketChain", "EarlyRocketDrop,RocketExplosion" },
				{ "RocketRain", "RocketDrop,RocketExplosion,EarlyRocketChain,EarlyRocketChain,EarlyRocketChain,EarlyRocketChain" },
				{ "NuclearRain", "BombDrop,NuclearExplosion,NuclearShake" },
				{ "SpellCast", "StepForward,SwingWeaponSlow,ContinueShowWeapon60f,CastAnimation" },
				{ "SetActive", "StepForward,Stay" },
				{ "Guard", "Return" },
				{ "RunSlash", "RunToEnemy,StartShowWeapon,SwingWeapon,ContinueShowWeapon20f,WeaponAnimation,Damage,Return" },
				{ "StandardContact", "RunToEnemy,SkillAnimation,Damage,Return" },
				{ "StandardRanged", "StartShowWeaponR,ThrowArrow,WeaponAnimation1,Damage,Return" },
				{ "StandardLaunch", "StepForward,StartShowItem15f,ThrowItem,ItemAnimation,Damage,Return" },
				{ "StandardSummon", "SpellCast,Summon,SkillAnimation,Damage,Return" },
				{ "StandardCast", "SpellCast,SkillAnimation,Damage,Return" },
				{ "StandardItem", "StepForward,StartShowItem30f,ThrowItem,ItemAnimation,Damage,Return" },
				{ "VictoryDance1", "StartJump,VictoryJump,VictoryThrow,VictoryDrop,VictoryFall,EndJump" },
				{ "VictoryDance2", "StepForward,VictoryThrow,VictoryDrop,SwingWeapon,ContinueShowWeapon20f,Stay" },
				{ "VictoryDance3", "WatchDown,RaiseWeapon" },
				{ "VictoryDance4", "StartJump,VictoryJump,VictoryThrow,VictoryDrop,VictoryFall,EndJump" },
				{ "Fire Ball", "SpellCast,ThrowFlame,FireExplosion,Damage" },
				{ "Fire Wall", "SpellCast,FireWave,Damage" },
				{ "Magic Missile", "SpellCast,RocketDrop,RocketExplosion" },
				{ "Eldritch Missile", "SpellCast,RocketDrop1,RocketExplosion1" },
				{ "Gerico", "SpellCast,RocketRain" },
				{ "Magic Nuke", "SpellCast,NuclearRain" },
				{ "Gravity Smash", "StartJump,JumpToEnemy0,JumpToEnemy1,EndJump,StartShowWeapon,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "Meteor Smash", "StartJump,JumpToEnemy0,JumpToEnemy1,EndJump,StartShowWeapon,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "Blasphemy", "SpellCast,Blasph Baloon_01,SkillAnimation,Damage,Return" },
				{ "Charge", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "Overwhelming Charge", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "Twin Slash", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "Blade Cascade", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "Blade Tornado", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "Wirlwind Attack", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "UNUSED", "StartJump,JumpToEnemy0,JumpToEnemy1,EndJump,StartShowWeapon,SwingWeapon,ContinueShowWeapon20f,SkillAnimation,Damage,Return" },
				{ "Scorching Attack", "CastAnimation,RunToEnemy_Wait,StartShowWeapon_R,SwingWeapon,ContinueShowWeapon20f,WeaponAnimation_FAST,Damage,Return" },
				{ "Winter Attack", "CastAnimation,RunToEnemy_Wait,StartShowWeapon_R,SwingWeapon,ContinueShowWeapon20f,WeaponAnimation_FAST,Damage,Return" },
				{ "Dispelling Attack", "CastAnimation,RunToEnemy_Wait,StartShowWeapon_R,SwingWeapon,ContinueShowWeapon20f,WeaponAnimation_FAST,Damage,Return" },
				{ "Smite Evil", "CastAnimation,RunToEnemy_Wait,StartShowWeapon_R,SwingWeapon,ContinueShowWeapon20f,WeaponAnimation_FAST,Damage,Return" },
				{ "Holy Smite", "CastAnimation,StartJump,JumpToEnemy0_R,JumpToEnemy1,EndJump,PRE-StartShowWeapon_R,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "Burning Cold Attack", "CastAnimation,StartJump,JumpToEnemy0_R,JumpToEnemy1,EndJump,PRE-StartShowWeapon_R,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "Power Attack", "StartJump,JumpToEnemy0,JumpToEnemy1,EndJump,StartShowWeapon,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "Cleave", "StartJump,JumpToEnemy0,JumpToEnemy1,EndJump,StartShowWeapon,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "Supreme Cleave", "StartJump,JumpToEnemy0,JumpToEnemy1,EndJump,StartShowWeapon,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "Shocking Palm", "CastAnimation,RunToEnemy_Wait,Wait10,SkillAnimation,Damage,Return" },
				{ "Quivering Palm", "CastAnimation,RunToEnemy_Wait,Wait10,SkillAnimation,Damage,Return" },
				{ "Ki Punch", "CastAnimation,RunToEnemy_Wait,Wait10,SkillAnimation,Damage,Return" },
				{ "Ki Blast", "CastAnimation,ThrowKi,SkillAnimation,Damage,Return" },
				{ "Poison Strike", "StartJump,JumpToEnemy0,JumpToEnemy1,EndJump,StartShowWeapon,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "Toxic Stike", "StartJump,JumpToEnemy0,JumpToEnemy1,EndJump,StartShowWeapon,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "Fists of the North Star", "Trail,RunToEnemy,Trail,Wait20,SkillAnimation,Damage,Return" },
				{ "Fists of the South Star", "Trail,RunToEnemy,Trail,Wait20,SkillAnimation,Damage,Return" },
				{ "Fists of the Fist Star", "Trail,RunToEnemy,Trail,Wait20,SkillAnimation,Damage,Return" },
				{ "Nimble Strike", "Trail,RunToEnemy,SkillAnimation,Damage,Return,Trail" },
				{ "Wind Assault", "Trail,RunToEnemy,SkillAnimation,Damage,Return,Trail" },
				{ "Blinking Strike", "Trail,RunToEnemy,SkillAnimation,Damage,Return,Trail" },
				{ "Disembowl", "Trail,RunToEnemy,SkillAnimation,Damage,Return,Trail" },
				{ "UNNAMED SNAKE", "Backstab0,Backstab1,Mirror,Backstab2,SwingWeaponBS,SkillAnimation,Damage,Return" },
				{ "Sneak Attack", "Flash33,TeleportOut,Mirror2,Flash33_2,TeleportBack,SwingWeaponBS,SkillAnimation,Damage,Return" },
				{ "Sneaker Attack", "BlackHole1,TeleportOut,Mirror2,BlackHole2,TeleportBack,SwingWeaponBS,SkillAnimation,Damage,Return" },
				{ "Sneakest Attack", "BlackHole1_1,TeleportOut,Mirror2,BlackHole2_1,TeleportBack,SwingWeaponBS,SkillAnimation,Damage,Return" },
				{ "Evade", "StepBack,StayBack,Return" },
				{ "Skelet Nimble", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "Orc Power", "StartJump,JumpToEnemy0,JumpToEnemy1,EndJump,StartShowWeapon,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "Merc Power", "StartJump,JumpToEnemy0,JumpToEnemy1,EndJump,StartShowWeapon,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "Nimble Chick", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "Orc Twin", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "Orc Fire", "SpellCast,ThrowFlame,FireExplosion,Damage" },
				{ "Fire 1", "SpellCast,ThrowFlame,FireExplosion,Damage" },
				{ "Santa Nimble Strike", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "Twin Guy", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "Nimble Guy", "Trail,RunToEnemy,SkillAnimation,Damage,Return,Trail" },
				{ "Demon Fire Ball", "SpellCast,ThrowFlame,FireExplosion,Damage" },
				{ "Demon Nimble Strike", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "Demon Power Attack", "StartJump,JumpToEnemy0,JumpToEnemy1,EndJump,StartShowWeapon,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "Robot Nimble Strike", "Trail,RunToEnemy,SkillAnimation,Damage,Return,Trail" },
				{ "Des Power Attack", "StartJump,JumpToEnemy0,JumpToEnemy1,EndJump,StartShowWeapon,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "FF Fire 1", "SpellCast,ThrowFlame,FireExplosion,Damage" },
				{ "FF Twin Slash", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "FF Multi Slash", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "FF Power Attack", "StartJump,JumpToEnemy0,JumpToEnemy1,EndJump,StartShowWeapon,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "FF Nimble Strike", "Trail,RunToEnemy,SkillAnimation,Damage,Return,Trail" },
				{ "DEMO Nimble Strike", "Trail,RunToEnemy,SkillAnimation,Damage,Return,Trail" },
				{ "Sk Fire Ball", "SpellCast,ThrowFlame,FireExplosion,Damage" },
				{ "Scoundrel Poison", "StartJump,JumpToEnemy0,JumpToEnemy1,EndJump,StartShowWeapon,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "Dark Holy Smite", "CastAnimation,StartJump,JumpToEnemy0_R,JumpToEnemy1,EndJump,PRE-StartShowWeapon_R,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "ELF Twin Slash", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "ELF Wind Assault", "Trail,RunToEnemy,SkillAnimation,Damage,Return,Trail" },
				{ "Mutte Quivering Palm", "Trail,RunToEnemy,SkillAnimation,Damage,Return,Trail" },
				{ "Des Holy Smite", "CastAnimation,StartJump,JumpToEnemy0_R,JumpToEnemy1,EndJump,PRE-StartShowWeapon_R,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "ZOD Charge Poison", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "ZOD Charge Bleed", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "CYB Scorching Attack", "CastAnimation,RunToEnemy_Wait,StartShowWeapon_R,SwingWeapon,ContinueShowWeapon20f,WeaponAnimation_FAST,Damage,Return" },
				{ "CYB Winter Attack", "CastAnimation,RunToEnemy_Wait,StartShowWeapon_R,SwingWeapon,ContinueShowWeapon20f,WeaponAnimation_FAST,Damage,Return" },
				{ "DRAG Scorching Attack", "CastAnimation,RunToEnemy_Wait,StartShowWeapon_R,SwingWeapon,ContinueShowWeapon20f,WeaponAnimation_FAST,Damage,Return" },
				{ "DRAG Ice Attack", "CastAnimation,RunToEnemy_Wait,StartShowWeapon_R,SwingWeapon,ContinueShowWeapon20f,WeaponAnimation_FAST,Damage,Return" },
				{ "DRAG Smite Evil", "CastAnimation,RunToEnemy_Wait,StartShowWeapon_R,SwingWeapon,ContinueShowWeapon20f,WeaponAnimation_FAST,Damage,Return" },
				{ "DRAG Charge Poison", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "DRAG Charge Bleed", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "TREX Meteor Smash", "StartJump,JumpToEnemy0,JumpToEnemy1,EndJump,StartShowWeapon,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "POKE Charge Veleno", "Trail,RunToEnemy,Trail,SkillAnimation,Damage,Return" },
				{ "POKE Fire Ball", "SpellCast,ThrowFlame,FireExplosion,Damage" },
				{ "MARUT Quivering Palm", "CastAnimation,RunToEnemy_Wait,Wait10,SkillAnimation,Damage,Return" },
				{ "BRONZ Holy Smite", "CastAnimation,StartJump,JumpToEnemy0_R,JumpToEnemy1,EndJump,PRE-StartShowWeapon_R,SwingWeapon,ContinueShowWeapon20f,PRE-SkillAnimation,Damage,Return" },
				{ "I Eldritch Missile", "SpellCast,RocketDrop1,RocketExplosion1" },
			};
		}

		/// <summary>
		/// Returns an AnimatiOne over the fully expanded list. A name found in neither dictionary
		/// makes the DefElement indexer throw KeyNotFoundException. An empty string fails the same
		/// way, because splitting it yields one empty name.
		/// </summary>
		public static AnimatiOne Parse(string p) {
			return new AnimatiOne(GetList(p));
		}
		/// <summary>
		/// Depth-first expansion that keeps the written order: a composite's events are spliced in
		/// where its name appears, before any names that follow it. Magic Missile gives
		/// StepForward, SwingWeaponSlow, ContinueShowWeapon60f and CastAnimation from SpellCast,
		/// then RocketDrop, then Explosion, Shake and Damage from RocketExplosion.
		/// </summary>
		private static List<AnimationEvent> GetList(string p) {
			// Split keeps empty pieces, so a doubled, leading or trailing comma produces an empty
			// name that matches no entry and throws.
			string[] vals = p.Split(',');
			List<AnimationEvent> list = new List<AnimationEvent>();
			for (int n = 0; n < vals.Length; n++) {
				// The composite check comes first, so a DefElement entry under a composite's name
				// is never reached. Every leaf gets its own newly constructed AnimationEvent, so
				// the list holds separate objects even when a name repeats, as Trail does in
				// Charge.
				if (DefAanimation.ContainsKey(vals[n]))
					list.AddRange(GetList(DefAanimation[vals[n]]));
				else
					list.Add(new AnimationEvent(DefElement[vals[n]]));
			}
			return list;

		}

		/// <summary>
		/// Core move factory that the shorter overloads funnel into. It advances progN for the name
		/// and converts the duration into an end time. The trailing values are fixed to 0, 0 and 1,
		/// with a {100,100} pair. JumpToEnemy0 (start 1/12, duration 0.25, rotation 0 to 180)
		/// therefore ends at 1/3.
		/// </summary>
		public static AnimationEvent NewMove(float start, float duration, RelativeTo startPosRelativeTo, RelativeTo endPosRelativeTo, Vector3 startPos, Vector3 endPos, float startRot, float endRot) {
			// Incremented before use, so with a fresh counter the first move Init builds,
			// StepForward, is named "Move 1".
			progN++;
			return new AnimationEvent("Move "+progN, start, start + duration, EventType.Move, startPosRelativeTo, endPosRelativeTo, startPos, endPos, startRot, endRot, 0, 0, 1, new int[]{100,100});
		}

		/// <summary>
		/// Same as the full overload, with both rotations set to 0.
		/// </summary>
		public static AnimationEvent NewMove(float start, float duration, RelativeTo startPosRelativeTo, RelativeTo endPosRelativeTo, Vector3 startPos, Vector3 endPos) {
			return NewMove(start, duration, startPosRelativeTo, endPosRelativeTo, startPos, endPos, 0, 0);
		}

		/// <summary>
		/// Anchors both ends to the hero, with no rotation. VictoryFall (start 0.45, duration 0.1)
		/// runs from 0.45 to 0.55 and ends 44 below its start offset on y.
		/// </summary>
		public static AnimationEvent NewMove(float start, float duration, Vector3 startPos, Vector3 endPos) {
			return NewMove(start, duration, RelativeTo.Hero, RelativeTo.Hero, startPos, endPos, 0, 0);
		}

		/// <summary>
		/// Takes only a duration and always starts at 0. A single float before the vectors is
		/// therefore a duration, not a start: StepForward runs from 0 to 0.25, and StayBack holds
		/// zero offsets for 2/3.
		/// </summary>
		public static AnimationEvent NewMove(float duration, Vector3 startPos, Vector3 endPos) {
			return NewMove(0, duration, RelativeTo.Hero, RelativeTo.Hero, startPos, endPos, 0, 0);
		}

		/// <summary>
		/// Builds a zero-length event of the given type at time 0. It does not advance progN, so
		/// its name repeats the current number. StartJump and EndJump are built here back to back
		/// with the same EventType.Jump, and their fields match, name included. They differ only by
		/// where they sit in a sequence.
		/// </summary>
		public static AnimationEvent NewOption(EventType type) {
			return new AnimationEvent("NAME "+ progN, 0, 0, type, RelativeTo.Hero, RelativeTo.Hero, Vector3.Zero, Vector3.Zero, 0, 0, 0, 0, 0, new int[]{100,100});
		}

		/// <summary>
		/// Shorthand for the indexed overload with index 0, which is what the Return entry uses.
		/// </summary>
		public static AnimationEvent NewReturn(float start, float duration) {
			return NewReturn(start, duration,0);
		}
		/// <summary>
		/// Return-typed event with zero offsets, hero anchors and zero rotations. The caller's
		/// index goes where the other factories put 1 or a targetIndex. Return (0, 0.25) spans 0 to
		/// 0.25.
		/// </summary>
		public static AnimationEvent NewReturn(float start, float duration, int index) {
			progN++;
			return new AnimationEvent("Return " + progN, start, start + duration, EventType.Return, RelativeTo.Hero, RelativeTo.Hero, Vector3.Zero, Vector3.Zero, 0, 0, 0, 0,index, new int[]{100,100});
		}

		/// <summary>
		/// Mirror-toggle event anchored to the hero. Mirror starts at -1/6 with duration 4/3, so it
		/// ends at 7/6. Mirror2 and Mirror3 span 0 to 2.
		/// </summary>
		public static AnimationEvent NewMirror(float start, float duration) {
			progN++;
			return new AnimationEvent("Mirror " + progN, start, start + duration, EventType.EnableMirror, RelativeTo.Hero, RelativeTo.Hero, Vector3.Zero, Vector3.Zero, 0, 0, 0, 0, 1, new int[]{100,100});
		}

		/// <summary>
		/// FaceCamera event with no offsets. WatchDown spans 0 to about 3, the same length that
		/// RaiseWeapon covers from about -3 to 0.
		/// </summary>
		public static AnimationEvent NewFace(float start, float duration) {
			progN++;
			return new AnimationEvent("Face " + progN, start, start + duration, EventType.FaceCamera, RelativeTo.Hero, RelativeTo.Hero, Vector3.Zero, Vector3.Zero, 0, 0, 0, 0, 1, new int[]{100,100});
		}

		/// <summary>
		/// The swing path is fixed from (12, -6, -5) to (24, 12, -5) relative to the hero; only
		/// timing and rotation vary. SwingWeapon rotates from -45 to 90 between -1/60 and 0.25.
		/// </summary>
		public static AnimationEvent NewAttack(float start, float duration, float startRot, float endRot) {
			progN++;
			return new AnimationEvent("Attack " + progN, start, start + duration, EventType.WeaponAttack, RelativeTo.Hero, RelativeTo.Hero, new Vector3(12, -6, -5), new Vector3(24, 12, -5), startRot, endRot, 0, 0, 1, new int[]{100,100});
		}

		/// <summary>
		/// Same as NewAttack but with its own fixed path, from (10, 4, -16) to (16, 16, -16).
		/// SwingWeaponBS rotates from 0 to 225 over the same -1/60 to 0.25 span as SwingWeapon.
		/// </summary>
		public static AnimationEvent NewAttackBackStab(float start, float duration, float startRot, float endRot) {
			progN++;
			return new AnimationEvent("Attack " + progN, start, start + duration, EventType.WeaponAttack, RelativeTo.Hero, RelativeTo.Hero, new Vector3(10, 4, -16), new Vector3(16, 16, -16), startRot, endRot, 0, 0, 1, new int[]{100,100});
		}

		/// <summary>
		/// Holds a single pose for its whole span, because startPos and startRot are passed as both
		/// the start and end values. Both display overloads use a {-1,-1} pair where the other
		/// factories use {100,100}.
		/// </summary>
		public static AnimationEvent NewWeaponDisplay(float start, float duration, Vector3 startPos, float startRot) {
			progN++;
			return new AnimationEvent("DisplayW " + progN, start, start + duration, EventType.WeaponDisplay, RelativeTo.Hero, RelativeTo.Hero, startPos, startPos, startRot, startRot, 0, 0, 1, new int[]{-1,-1});
		}

		/// <summary>
		/// Sets every position and rotation component to NaN. ContinueShowWeapon60f and
		/// ContinueShowWeapon20f therefore carry no pose values of their own, only spans of 0 to 1
		/// and 0 to 1/3.
		/// </summary>
		public static AnimationEvent NewWeaponDisplay(float start, float duration) {
			progN++;
			return new AnimationEvent("DisplayW " + progN, start, start + duration, EventType.WeaponDisplay, RelativeTo.Hero, RelativeTo.Hero, new Vector3(float.NaN, float.NaN, float.NaN), new Vector3(float.NaN, float.NaN, float.NaN), float.NaN, float.NaN, 0, 0, 1, new int[]{-1,-1});
		}

		/// <summary>
		/// Stores trailIcon negated, so ThrowFlame's 287 becomes -287. It places the caller's
		/// targetIndex and zoom after it. Like the other throw overload and the remaining factories
		/// below, it reads progN without advancing it.
		/// </summary>
		public static AnimationEvent NewWeaponThrow(float start, float duration, RelativeTo startPosRelativeTo, RelativeTo endPosRelativeTo, Vector3 startPos, Vector3 endPos, float startRot, float endRot, int animationIndex, int targetIndex, int[] zoom, int trailIcon) {
			return new AnimationEvent("ThrowW " + progN, start, start + duration, EventType.WeaponThrow, startPosRelativeTo, endPosRelativeTo, startPos, endPos, startRot, endRot, animationIndex, -trailIcon, targetIndex, zoom);
		}

		/// <summary>
		/// Fixes the trailing values to 0 and 1 and a {100,100} pair. Positions pass through
		/// unchanged, including the NaN start x of ThrowItem and ThrowIcon.
		/// </summary>
		public static AnimationEvent NewWeaponThrow(float start, float duration, RelativeTo startPosRelativeTo, RelativeTo endPosRelativeTo, Vector3 startPos, Vector3 endPos, float startRot, float endRot, int animationIndex) {
			return new AnimationEvent("ThrowW " + progN, start, start + duration, EventType.WeaponThrow, startPosRelativeTo, endPosRelativeTo, startPos, endPos, startRot, endRot, animationIndex, 0, 1, new int[]{100,100});
		}

		/// <summary>
		/// Uses startPosRelativeTo as both anchors, Vector3.Zero for both positions and 0 as the
		/// end rotation. The WeaponAnimation, SkillAnimation and ItemAnimation entries pass -2 as
		/// animationIndex; the others pass their own positive index.
		/// </summary>
		public static AnimationEvent NewAnimation(float start, float duration, RelativeTo startPosRelativeTo, Vector3 startPos, float startRot, int animationIndex) {
			return new AnimationEvent("Animation " + progN, start, start + duration, EventType.Animation, startPosRelativeTo, startPosRelativeTo, Vector3.Zero, Vector3.Zero, startRot, 0, animationIndex, 0, 1, new int[]{100,100});
		}

		/// <summary>
		/// Length is always 0.5, so the Damage entry starting at -0.05 ends at 0.45. Anchors run
		/// from hero to target, the animation slot is -1, and damageMultiplier and targetIndex
		/// follow it.
		/// </summary>
		public static AnimationEvent NewDamage(float start, RelativeTo startPosRelativeTo, float damageMultiplier, int targetIndex) {
			return new AnimationEvent("Damage " + progN, start, start + 0.5f, EventType.DealDamage, RelativeTo.Hero, RelativeTo.Target, Vector3.Zero, Vector3.Zero, 0, 0, -1, damageMultiplier, targetIndex, new int[]{100,100});
		}

		/// <summary>
		/// Packs strenght and speed into the x and y of the start position. Shake stores (7, 6, 0)
		/// over -0.5 to 0, and NuclearShake stores (8, 7, 0) over about -0.733 to 0.
		/// </summary>
		public static AnimationEvent NewShake(float start, float duration, float strenght, float speed) {
			return new AnimationEvent("Shake " + progN, start, start + duration, EventType.Shake, RelativeTo.Hero, RelativeTo.Target, new Vector3(strenght, speed, 0), Vector3.Zero, 0, 0, -1, 0, 1, new int[]{100,100});
		}
		/// <summary>
		/// Fixed span from 0 to 0.1 with no offsets or rotation; Escape and SetActive end with it.
		/// </summary>
		public static AnimationEvent NewStay() {
			return new AnimationEvent("Stay " + progN, 0, 0.1f, EventType.Stay, RelativeTo.Hero, RelativeTo.Hero, Vector3.Zero, Vector3.Zero, 0, 0, 0, 0, 1, new int[]{100,100});
		}

		/// <summary>
		/// Counter appended to event names. Only NewMove, NewReturn, NewMirror, NewFace, both
		/// attack factories and both display factories increment it. Names are therefore not
		/// unique, and their numbers depend on the order in which Init creates entries.
		/// </summary>
		private static int progN = 0;

	}
}
