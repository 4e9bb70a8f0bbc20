/*
 * Plays a battler's scripted battle action on its sprite. start_animation takes a list of
 * AnimationEvent entries, and PrepareEvent turns their relative timing into absolute seconds and
 * expands some event types into more events. On each update, follow_events advances a frame clock,
 * moves the body by per-second speeds, and starts or ends each event as its times pass. Weapon,
 * throw and animation events create Moving_Sprite children that are updated and drawn with the
 * body. Damage delegates fire on OnHit, on Evade or when the clock passes path_duration, and
 * end_animation puts the sprite back at its saved home position. Work deferred onto other sprites
 * runs through the paired timers and OnTimerEnd lists, which are counted down once per update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using RPG;

namespace ProjectOne
{
	/// <summary>
	/// Battle sprite for one Game_BattleCharacter. The constructor stores a back-reference in
	/// battler.sprite, so the battler and its sprite can reach each other.
	/// </summary>
	class Sprite_BattleCharacter : Sprite_Base
	{
		public Game_BattleCharacter character;
		public Game_Battler battler;
		/// <summary>
		/// Single delegate called with this battler when an Evade event starts, and again at path
		/// end if no OnHit has dealt damage. It is set to null once the path finishes.
		/// </summary>
		public dealDamageDelegate action1EffectsProc = null;
		/// <summary>
		/// Per-target damage delegates. For random or dual actions, delegate i is paired with
		/// _targets[i]. A new empty list replaces this one when the path finishes.
		/// </summary>
		public List<dealDamageDelegate> action2EffectsProc = new System.Collections.Generic.List<dealDamageDelegate>();
		public string enemyName;
		/// <summary>
		/// Shared shadow texture. It must be assigned before any instance is built, because
		/// initialize reads its size.
		/// </summary>
		public static Texture2D shadow;
		Vector2 shadowPos;
		Vector2 shadowScale = Vector2.One;
		/// <summary>
		/// Eight fading tints for the afterimage trail. Index 0 is the newest copy and is the most
		/// opaque. Draw caps the trail at this same count of eight.
		/// </summary>
		static Color[] trailColors = new Color[8] { new Color(200, 200, 200, 200), new Color(175, 175, 175, 175), new Color(150, 150, 150, 150), new Color(125, 125, 125, 125), new Color(100, 100, 100, 100), new Color(75, 75, 75, 75), new Color(50, 50, 50, 50), new Color(25, 25, 25, 25) };
		/// <summary>
		/// Toggled by each Jump event. While true, update interpolates the shadow's Y between
		/// jumpstart and jumpend instead of following the sprite.
		/// </summary>
		bool jumping;
		Vector2 jumpstart = Vector2.Zero;
		Vector2 jumpend = Vector2.Zero;
		/// <summary>
		/// Width and height of one frame cell inside the bitmap, chosen in update_bitmap from the
		/// graphic's name.
		/// </summary>
		int cw;
		int ch;
		/// <summary>
		/// Cached copies of the character's graphic name and index. A difference from the
		/// character's values triggers a reload in update_bitmap.
		/// </summary>
		string character_name;
		int character_index;
		/// <summary>
		/// When true, the whole bitmap is treated as one frame, and update_src keeps the source
		/// rectangle at the origin.
		/// </summary>
		bool isFullSize;
		bool following_path;
		/// <summary>
		/// Largest endTime, in seconds, among the prepared events. follow_events ends the path once
		/// the clock passes it.
		/// </summary>
		float path_duration;
		public static int BALLOON_WAIT = 12;
		List<AnimationEvent> events;
		/// <summary>
		/// Saved positions indexed by an event's targetIndex. Slot 0 holds the home position saved
		/// at path start and restored at path end. Only one slot is allocated, so BackMove and
		/// ChangeRef events must use targetIndex 0.
		/// </summary>
		internal Vector3[] originalPos = new Vector3[1];
		protected Vector2 targetPos = Vector2.Zero;
		/// <summary>
		/// Children created by events. When its event ends, a child is found by the event's name
		/// and removed.
		/// </summary>
		List<Moving_Sprite> moving_sprites;
		List<GameplayMessage> gpm_list;
		/// <summary>
		/// Fractional movement left over from the last frame, carried forward so that speeds below
		/// one pixel per frame still add up.
		/// </summary>
		Vector3 rem = Vector3.Zero;
		/// <summary>
		/// _ranTargets holds ten random indices into _targets, drawn when the targets property is
		/// set. Later reads return the same ten picks.
		/// </summary>
		List<Sprite_BattleCharacter> _targets;
		int[] _ranTargets;
		public Point pointer_hook = Point.Zero;
		bool uses_character_graphics = false;
		/// <summary>
		/// Frames elapsed since the path started. start_animation accepts a new path only while
		/// this is zero, and end_animation resets it.
		/// </summary>
		protected int moveTime;
		protected bool goBack;
		protected bool attacking = false;
		/// <summary>
		/// Animation id used in place of animationIndex -2.
		/// </summary>
		int standard_animation_id;
		/// <summary>
		/// Path clock in seconds, computed as moveTime / 60. Event start and end times are compared
		/// with it.
		/// </summary>
		float floatTime = 0;
		bool damageDealed = false;
		/// <summary>
		/// Parallel to timers: the entries at the same index form one pending action, and its count
		/// is in update frames.
		/// </summary>
		protected List<EventHandler> OnTimerEnd = new List<EventHandler>();
		protected List<int> timers = new List<int>();
		/// <summary>
		/// Toggled by Incants events. When set, the next start_animation keeps the old home
		/// position, and end_animation leaves the sprite where it stands.
		/// </summary>
		bool staying;
		/// <summary>
		/// Linear speed in pixels per second and rotation speed per second. Both are set by move
		/// events and integrated in follow_events.
		/// </summary>
		Vector3 speed;
		float rotSpeed;
		List<Vector2> trailPos = new List<Vector2>();
		List<float> trailRot = new List<float>();
		/// <summary>
		/// Icon shown by weapon events whose animationIndex is -999, and the picture slot used by
		/// Popup events whose animationIndex is -3.
		/// </summary>
		public int inuse_icon_index = 0;
		bool action_for_random = false;
		bool action_dual = false;
		bool trailing = false;
		Vector2 shadowCenter;
		/// <summary>
		/// Offset from the viewport center at which Popup pictures are shown.
		/// </summary>
		public int event_x;
		public int event_y;
		/// <summary>
		/// Frame column shared by all instances. update_src uses it for living sprites that are not
		/// full size.
		/// </summary>
		public static int T_030;
		/// <summary>
		/// Face area relative to the current frame. DrawFaceAt shifts it by src_rect only while
		/// drawing.
		/// </summary>
		Rectangle faceRect;
		/// <summary>
		/// initialize runs first and loads the graphic from the character only. The battler is
		/// attached afterwards.
		/// </summary>
		public Sprite_BattleCharacter(Rectangle viewport, Game_BattleCharacter character, Game_Battler battler)
		{
			this.initialize(viewport, character);
			this.battler = battler;
			battler.sprite = this;
		}
		public void initialize(Rectangle viewport, Game_BattleCharacter character)
		{
			this.initialize(viewport);
			this.character = character;
			moving_sprites = new List<Moving_Sprite>();
			gpm_list = new List<GameplayMessage>();

			// Places the shadow's origin near its bottom center so the shadow sits under the feet.
			// For example, a 32x16 shadow gives an origin of (14, 11).
			shadowCenter = new Vector2(shadow.Width / 2 - 2, shadow.Height - 5);

			// Loads the bitmap and frame rectangle right away, so the sprite can be drawn before
			// its first update.
			this.update_basic();
		}
		public override void dispose()
		{
			// end_animation walks the events list and runs the end handling of started events,
			// such as fading popups. It must run before the lists are set to null.
			this.end_animation();
			if (events != null)
				events.Clear();
			if (moving_sprites != null)
			{
				foreach (Moving_Sprite m in moving_sprites)
					m.dispose();
				moving_sprites.Clear();
			}
			if (gpm_list != null)
			{
				foreach (GameplayMessage g in gpm_list)
					g.dispose();
				gpm_list.Clear();
			}
			if (_targets != null)
				_targets.Clear();
			events = null;
			moving_sprites = null;
			gpm_list = null;
			_targets = null;
			following_path = false;
			base.dispose();
		}
		/// <summary>
		/// Maps a tile id to one of the map spriteset's bitmaps: the set number is tile_id / 256 +
		/// 5. For example, tile 512 gives set 7. Integer division truncates toward zero, so null is
		/// returned only for ids of -1536 or less.
		/// </summary>
		public static Texture2D tileset_bitmap(int tile_id)
		{
			int set = tile_id / 256 + 5;
			if (0 <= set)
				return Spriteset_Map.get_bitmap(set);
			return null;
		}
		/// <summary>
		/// Reloads the graphic only when the character's name or index has changed. It then derives
		/// the cell size from the name; the first matching rule wins, so the order of the checks
		/// matters.
		/// </summary>
		public void update_bitmap()
		{

			if (this.character_name != this.character.character_name || this.character_index != this.character.character_index)
			{
				this.character_name = this.character.character_name;
				// For "Classes" graphics the game object's index is forced to 1 before it is
				// cached. This keeps the two equal, so the reload is not triggered again on the
				// next update.
				if (character_name.StartsWith("Classes"))
					character.character_index = 1;
				this.character_index = this.character.character_index;
				uses_character_graphics = false;
				this.bitmap = RPG.Cache.Battler(this.character_name, 0);
				if (this.bitmap != null)
				{
					if (this.character_name.EndsWith("192x256"))
					{
						this.cw = 64;
						this.ch = 64;
					}
					else if (this.character_name.StartsWith("Classes"))
					{
						this.cw = 32;
						this.ch = 32;
						uses_character_graphics = true;
					}
					else if (this.character_name.EndsWith("96x128"))
					{
						this.cw = 32;
						this.ch = 32;
					}
					else if (this.character_name.EndsWith("192x256"))
					{
						this.cw = 64;
						this.ch = 64;
					}
					else if (this.character_name.EndsWith("96x192"))
					{
						this.cw = 32;
						this.ch = 48;
					}
					else if (this.character_name.Contains("$"))
					{
						this.cw = this.bitmap.Width / 3;
						this.ch = this.bitmap.Height;
					}
					else if (isFullSize)
					{
						cw = bitmap.Width;
						ch = bitmap.Height;
					}
					else if (this.character_name.StartsWith("H_"))
					{
						this.cw = this.bitmap.Width / 4;
						this.ch = this.bitmap.Height / 4;
					}
					else
					{
						this.cw = this.bitmap.Width / 3;
						this.ch = this.bitmap.Height / 4;
					}
				}
				// These run even when the bitmap failed to load, which keeps the previous cell
				// size. The origin at the bottom center makes x and y the position of the feet.
				this.src_rect.Width = this.cw;
				this.src_rect.Height = this.ch;
				this.oPos.X = this.cw / 2;
				this.oPos.Y = this.ch;
			}
		}
		/// <summary>
		/// Column comes from the walk pattern, with patterns 3 and above drawn as column 1. Row
		/// comes from character_index. For example, pattern 2 with 32-pixel cells and index 1 gives
		/// a source of (64, 32).
		/// </summary>
		public void update_src_rect()
		{
			int index = this.character.character_index;
			int pattern = (this.character.pattern < 3 ? this.character.pattern : 1) * this.cw;
			int sy = index * this.ch;
			this.src_rect.X = pattern; this.src_rect.Y = sy;
			this.src_rect.Width = cw;
			this.src_rect.Height = ch;
		}
		/// <summary>
		/// Runs every update after follow_events and overrides update_src_rect's column. Dead
		/// battlers use column 3; living ones use the shared T_030 column.
		/// </summary>
		public void update_src()
		{
			if (battler.dead)
			{
				if (!isFullSize)
				{
					int index = this.character.character_index;
					int pattern = 3 * this.cw;
					int sy = index * this.ch;
					this.src_rect.X = pattern; this.src_rect.Y = sy;
				}
			}
			else
			{
				if (!isFullSize)
				{
					int index = this.character.character_index;
					int pattern = T_030 * this.cw;
					int sy = index * this.ch;
					this.src_rect.X = pattern; this.src_rect.Y = sy;
				}
				else
				{
					if (isFullSize)
					{
						this.src_rect.X = 0; this.src_rect.Y = 0;
					}
				}
			}
		}
		/// <summary>
		/// Icon of the actor's first weapon slot or of the enemy's weapon. It is 0 when no weapon
		/// is held. Any battler that is not an actor is cast to Game_Enemy.
		/// </summary>
		public int weapon_icon_index
		{
			get
			{
				if (battler.isActor)
				{
					if (((Game_Actor)battler).weapons[0] != null)
						return ((Game_Actor)battler).weapons[0].icon_index;
				}
				else if (((Game_Enemy)battler).weapon != null)
					return ((Game_Enemy)battler).weapon.icon_index;
				return 0;
			}
		}
		/// <summary>
		/// The getter always returns ten entries, picked through _ranTargets, so the same target
		/// can appear several times. The setter must have been given a non-empty list first.
		/// Setting an empty list stores it but keeps the old _ranTargets.
		/// </summary>
		private List<Sprite_BattleCharacter> targets
		{
			get
			{
				List<Sprite_BattleCharacter> result = new List<Sprite_BattleCharacter>();
				for (int i = 0; i < 10; i++)
					result.Add(_targets[_ranTargets[i]]);
				return result;
			}
			set
			{
				_targets = value;
				if (_targets.Count > 0)
				{
					_ranTargets = new int[10];
					// Picks are drawn with replacement. For example, with three targets, each of
					// the ten slots holds 0, 1 or 2.
					for (int i = 0; i < 10; i++)
						_ranTargets[i] = Globals.rangen.Next(_targets.Count);
				}
			}
		}
		/// <summary>
		/// Records the id that animationIndex -2 resolves to, then starts the path.
		/// </summary>
		internal void start_animation(AnimatiOne animatiOne, List<Sprite_BattleCharacter> targets, int animation_id)
		{
			standard_animation_id = animation_id;
			start_animation(animatiOne, targets);
		}
		/// <summary>
		/// Ignored while a path is already running (moveTime is not zero). A null target list keeps
		/// the previous targets, which the Evade reaction relies on.
		/// </summary>
		internal void start_animation(AnimatiOne animatiOne, List<Sprite_BattleCharacter> inputTargets)
		{
			List<AnimationEvent> events = animatiOne.events;
			if (moveTime == 0)
			{
				if (inputTargets != null)
					targets = inputTargets;
				// A pending staying flag is used up here: the previous home position is kept, and
				// the flag is cleared for the new path.
				if (!staying)
				{
					originalPos[0].X = this.x;
					originalPos[0].Y = this.y;
					originalPos[0].Z = this.z;
				}
				else
					staying = false;
				following_path = true;

				this.events = events;
				path_duration = 0;
				staying = false;
				// Count is re-read on every pass, so the Evade and explosion events that
				// PrepareEvent appends are prepared by this same loop.
				for (int i = 0; i < events.Count; i++)
					PrepareEvent(events, i);
				damageDealed = false;
				// Runs the first frame immediately. This makes moveTime 1, so later start requests
				// are refused until end_animation resets it.
				follow_events();
			}
		}
		/// <summary>
		/// Resets the event's state, resolves relative timing, expands or sizes it by type, and
		/// widens path_duration to cover its end.
		/// </summary>
		void PrepareEvent(List<AnimationEvent> events, int i)
		{
			events[i].state = EventState.Original;

			if (events[i].startTime <= 0) //init
				PrepareEventTiming(events, i);
			// Each OnHit adds an Evade event 0.25 s before it, at full zoom. The loop in
			// start_animation prepares it later.
			if (events[i].type == EventType.OnHit) //OnHit
				events.Add(new AnimationEvent("Evade", events[i].startTime - 0.25f, 0, EventType.Evade, RelativeTo.Self, RelativeTo.Self, Vector3.Zero, Vector3.Zero, 0, 0, 0, 0, 0, new int[2] { 100, 100 }));
			else if (events[i].type == EventType.Popup)
			{ }
			else if (events[i].type == EventType.Animation)
				PrepareAnimation(events, i);
			else if (events[i].type == EventType.ExplosionSphere || events[i].type == EventType.ExplosionWave)
				PrepareExplosionWave(events, i);
			else if (events[i].type == EventType.WeaponDisplayUnder || events[i].type == EventType.WeaponDisplayUpper || events[i].type == EventType.WeaponThrow)
				PrepareWeaponDisplay(events, i);
			if (events[i].endTime > path_duration)
				path_duration = events[i].endTime;
		}
		/// <summary>
		/// A startTime of zero or less is an offset from the previous event's end, and the event's
		/// length is kept. For example, if the previous event ends at 1.0 and this one has start
		/// -0.2 and end 0.3, the length is 0.5, so it runs from 0.8 to 1.3. The first event keeps
		/// its times as given.
		/// </summary>
		private static void PrepareEventTiming(List<AnimationEvent> events, int i)
		{
			if (i > 0)
			{
				events[i].endTime -= events[i].startTime;
				events[i].startTime = events[i - 1].endTime + events[i].startTime;
				events[i].endTime += events[i].startTime;
			}
		}
		/// <summary>
		/// Resolves the id only to size the event: -1 means the actor's first weapon animation (1
		/// when unarmed or not an actor), and -2 means the standard id. An animation lasts
		/// (frame_max * 4 + 3) / 60 seconds; for example, 10 frames gives 43/60 ≈ 0.72 s. Other ids
		/// get a single frame.
		/// </summary>
		private void PrepareAnimation(List<AnimationEvent> events, int i)
		{
			int ani_id = events[i].animationIndex;
			if (ani_id == -1)
			{
				if (battler.GetType() == typeof(Game_Actor)) // Basic Animation
				{
					if (((Game_Actor)battler).weapons[0] == null)
						ani_id = 1; // bare_hand
					else
						ani_id = ((Game_Actor)battler).weapons[0].animation_id;
				}
				else
					ani_id = 1; // bare_hand
			}
			if (ani_id == -2) // Standard
				ani_id = standard_animation_id;
			if (ani_id > 0)
			{
				// Animation ids are 1-based, while data_animations is 0-based.
				Animation animation = Globals.data_animations[ani_id - 1];
				events[i].endTime = events[i].startTime + (animation.frame_max * 4 + 3) / 60f;
			}
			else
				events[i].endTime = events[i].startTime + 1.0f / 60;
		}
		/// <summary>
		/// Fills NaN fields from the nearest earlier weapon event of type under, upper or throw.
		/// Both a missing start and a missing end take that event's end pose, so a weapon with no
		/// end given stays still.
		/// </summary>
		private static void PrepareWeaponDisplay(List<AnimationEvent> events, int i)
		{
			if (float.IsNaN(events[i].startPos.X)) // inherit from previous weapon sprite
				for (int j = i - 1; j >= 0; j--)
					if (events[j].type == EventType.WeaponDisplayUnder || events[j].type == EventType.WeaponDisplayUpper || events[j].type == EventType.WeaponThrow)
					{
						events[i].startPos = events[j].endPos;
						break;
					}
			if (float.IsNaN(events[i].startRot)) // inherit from previous weapon sprite
				for (int j = i - 1; j >= 0; j--)
					if (events[j].type == EventType.WeaponDisplayUnder || events[j].type == EventType.WeaponDisplayUpper || events[j].type == EventType.WeaponThrow)
					{
						events[i].startRot = events[j].endRot;
						break;
					}
			if (float.IsNaN(events[i].endPos.X)) // fill in endPos if not specified
				for (int j = i - 1; j >= 0; j--)
					if (events[j].type == EventType.WeaponDisplayUnder || events[j].type == EventType.WeaponDisplayUpper || events[j].type == EventType.WeaponThrow)
					{
						events[i].endPos = events[j].endPos;
						break;
					}
			if (float.IsNaN(events[i].endRot)) // fill in endRot if not specified
				for (int j = i - 1; j >= 0; j--)
					if (events[j].type == EventType.WeaponDisplayUnder || events[j].type == EventType.WeaponDisplayUpper || events[j].type == EventType.WeaponThrow)
					{
						events[i].endRot = events[j].endRot;
						break;
					}
			// A negative zoom height means the zoom is inherited from the earlier weapon event. If
			// no weapon event precedes it, the width becomes 100. In both cases the height ends at
			// 100.
			if (events[i].zoom[1] < 0)
			{
				for (int j = i - 1; j >= 0; j--)
					if (events[j].type == EventType.WeaponDisplayUnder || events[j].type == EventType.WeaponDisplayUpper || events[j].type == EventType.WeaponThrow)
					{
						events[i].zoom = events[j].zoom;
						break;
					}
				if (events[i].zoom[1] < 0)
					events[i].zoom[0] = 100;
				events[i].zoom[1] = 100;
			}
		}
		/// <summary>
		/// Replaces an explosion event with Animation events placed around the targets' centroid.
		/// The positions are mirrored when the first target faces the mirrored way. _targets must
		/// already be set.
		/// </summary>
		private void PrepareExplosionWave(List<AnimationEvent> events, int i)
		{// startPos endPos duration 

			AnimationEvent eve = events[i];
			Vector3 startPos = eve.startPos;
			Vector3 endPos = eve.endPos;
			if (_targets.Count > 0 && _targets[0].mirror == true)
			{
				startPos.X = -startPos.X;
				endPos.X = -endPos.X;
			}
			ChangeRef(ref startPos, eve, _targets);
			ChangeRef(ref endPos, eve, _targets);

			float duration = eve.endTime - eve.startTime;
			float period = duration / 4;
			// Speed is taken from the event's raw X distance, before the mirroring and the
			// centroid shift.
			float speed = (eve.endPos - eve.startPos).X / duration;
			int maxWidth, width;

			// Sphere: h takes only -39 and 39, so each time step adds two events, and t steps by a
			// quarter of the duration. Each pair drifts sideways by speed * t, in the direction
			// given by this sprite's mirror.
			if (eve.type == EventType.ExplosionSphere)
			{
				width = 78;
				maxWidth = width;
				for (float t = 0; t <= duration; t += period)
				{
					for (int h = -width / 2; h <= width / 2; h += maxWidth)
					{
						AnimationEvent newE = new AnimationEvent(eve);
						newE.type = EventType.Animation;
						newE.startPosRelativeTo = RelativeTo.Actor;
						newE.endPosRelativeTo = RelativeTo.Actor;
						newE.startPos = startPos + Vector3.UnitY * h + Vector3.UnitX * speed * t * (this.mirror ? 1 : -1);
						newE.endPos = newE.startPos;
						newE.startTime = eve.startTime + t;
						// This end time is later replaced by PrepareAnimation, when the
						// preparation loop reaches the appended Animation event.
						newE.endTime = eve.startTime + 2 * t;
						events.Add(newE);
					}
				}
			}
			else
			{
				// Wave: with the period equal to the duration, only t = 0 and t = duration are
				// generated. At the end the ring radius is the X distance, and the count is
				// (int)(radius * 6.28 / 200) + 1. For example, a radius of 100 gives 4 events at
				// 90° steps, each starting one frame after the previous one.
				period = duration;

				for (float t = 0; t <= duration; t += period)
				{
					float range = speed * t;

					for (int number = (int)(range * 6.28f / 200) + 1, k = 0; k < number; k++)
					{
						AnimationEvent newE = new AnimationEvent(eve);
						newE.type = EventType.Animation;
						newE.startPosRelativeTo = RelativeTo.Actor;
						newE.endPosRelativeTo = RelativeTo.Actor;
						newE.startPos = startPos + range *
							(Vector3.UnitY *
							(float)Math.Sin(k * 2 * Math.PI / number) +
							Vector3.UnitX *
							(float)Math.Cos(k * 2 * Math.PI / number));
						newE.endPos = newE.startPos;
						newE.startTime = eve.startTime + t + k / 60f;
						newE.endTime = eve.startTime + 2 * t + k / 60f;
						events.Add(newE);
					}
				}
			}
		}
		/// <summary>
		/// Advances one frame. The event clock assumes 60 frames per second, while movement uses
		/// Globals.FPS.
		/// </summary>
		private void follow_events()
		{
			moveTime++;
			floatTime = moveTime / 60f;
			float dTime = 1f / Globals.FPS;
			// Integer pixels are applied and the fraction is carried in rem. For example, at 90
			// px/s and 60 FPS, the first frame moves 1 with 0.5 left over, and the second moves 2
			// with 0 left over. In C#, % keeps the sign, so negative motion carries a negative
			// remainder.
			Vector3 moveVector = speed * dTime + rem;
			this.x += (int)moveVector.X;
			this.y += (int)moveVector.Y;
			this.z += (int)moveVector.Z;
			// Rotation keeps no remainder, so a turn of less than one whole unit per frame has no
			// effect.
			this.angle += (int)(this.rotSpeed * dTime);
			rem.X = moveVector.X % 1;
			rem.Y = moveVector.Y % 1;
			rem.Z = moveVector.Z % 1;
			// At path end the damage delegates fire here only if no OnHit already did. They are
			// then cleared so the next path starts empty.
			if (floatTime > path_duration)
			{
				if (damageDealed == false)
				{
					if (action1EffectsProc != null)
						action1EffectsProc(battler);
					if (action2EffectsProc.Count > 0)
					{
						foreach (dealDamageDelegate deleg in action2EffectsProc)
							deleg(battler);
					}
				}
				damageDealed = true;
				action1EffectsProc = null;
				action2EffectsProc = new List<dealDamageDelegate>();
				this.end_animation();
				return;
			}
			// An event becomes Started once the clock passes its startTime, and Completed at a
			// later frame once it passes endTime. The comparison is strict, so an event starting
			// at 0 begins on the first frame, at 1/60 s.
			foreach (AnimationEvent eve in events)
				switch (eve.state)
				{
					case EventState.Original:
						if (floatTime > eve.startTime)
							start_animation_event(eve);
						break;
					case EventState.Started:
						if (floatTime > eve.endTime)
							end_animation_event(eve);
						break;
				}
		}
		/// <summary>
		/// Stops motion for move events, flips UpAndDown back, removes the child created by the
		/// event, and fades out popups.
		/// </summary>
		private void end_animation_event(AnimationEvent eve)
		{
			eve.state = EventState.Completed;

			switch (eve.type)
			{
				case EventType.ForwardMove:
					speed = Vector3.Zero;
					rotSpeed = 0;
					break;
				case EventType.UpAndDown:
					mirror = !mirror;
					break;
				case EventType.BackMove:
					speed = Vector3.Zero;
					rotSpeed = 0;
					break;
				case EventType.WeaponDisplayUnder:
				case EventType.WeaponDisplayUpper:
				case EventType.WeaponThrow:
				case EventType.Animation:
					// Only the first child with the matching name is removed and disposed.
					Moving_Sprite mov = moving_sprites.Find(delegate(Moving_Sprite m)
					{
						return m.name == eve.name;
					});
					if (mov != null)
					{
						moving_sprites.Remove(mov);
						mov.dispose();
					}
					break;
				case EventType.Popup:
					int index = eve.animationIndex;
					if (index == -3)
						index = inuse_icon_index;
					Globals.game_battle.screen.pictures[index].fading_out = true;
					break;
				default:
					break;
			}

		}
		/// <summary>
		/// Dispatches an event that has just started. The toggling types (Jump, Incants, UpAndDown,
		/// Trail) take effect in pairs: the first event turns the effect on and a second one turns
		/// it off.
		/// </summary>
		private void start_animation_event(AnimationEvent eve)
		{
			eve.state = EventState.Started;
			switch (eve.type)
			{
				case EventType.ForwardMove:
					ProcessMove(eve);
					break;
				case EventType.Jump:
					ProcessJump(eve);
					break;
				case EventType.Incants:
					staying = !staying;
					break;
				case EventType.UpAndDown:
					mirror = !mirror;
					break;
				case EventType.BackMove:
					ProcessReturn(eve);
					break;
				case EventType.WeaponDisplayUnder:
					ProcessWeaponAttack(eve);
					break;
				case EventType.WeaponDisplayUpper:
					ProcessWeaponDisplay(eve);
					break;
				case EventType.WeaponThrow:
					ProcessWeaponThrow(eve);
					break;
				case EventType.OnHit:
					ProcessDealDamage();
					break;
				case EventType.Evade:
					ProcessStartEvade();
					break;
				case EventType.Trail:
					trailing = !trailing;
					if (trailing)
					{
						trailPos = new List<Vector2>();
						trailRot = new List<float>();
					}
					break;
				case EventType.Animation:
					ProcessStartAnimation(eve);
					break;
				case EventType.Popup:
					int index = eve.animationIndex;
					if (index == -3)
						index = inuse_icon_index;
					// Shows picture "S_<index>" at 100% zoom, offset from the viewport center, and
					// fades it in. The matching end fades it out.
					Globals.game_battle.screen.pictures[index].show("S_" + index, 0,
						Globals.renderTargetViewport.Width / 2 + event_x,
						Globals.renderTargetViewport.Height / 2 + event_y, 100, 100, 0, 0);
					Globals.game_battle.screen.pictures[index].fading_in = true;
					break;
				case EventType.Shake:
					// The shake length in frames is the event's duration times 60.
					BattleScreenHelper.start_shake((int)eve.startPos.X, (int)eve.startPos.Y, (int)((eve.endTime - eve.startTime) * 60));
					break;
				case EventType.ChangeRef:
					// Saves the current position into the originalPos slot chosen by the event,
					// for a later BackMove.
					recPosition(eve.targetIndex);
					break;
				default:
					break;
			}
		}
		internal void recPosition(int p)
		{
			originalPos[p] = new Vector3(this.x, this.y, this.z);
		}
		/// <summary>
		/// Must be called before start_animation to choose how animations and damage are spread
		/// over targets. A null item selects the plain single-action mode.
		/// </summary>
		internal void setup_animation(UsableItem usable)
		{
			if (usable != null)
			{
				action_dual = usable.dual;
				action_for_random = usable.for_random;
			}
			else
			{
				action_for_random = false;
				action_dual = false;
			}
		}
		/// <summary>
		/// Plays the event's battle animation. -2 resolves to the standard id; an index of 0 or
		/// less plays nothing.
		/// </summary>
		private void ProcessStartAnimation(AnimationEvent eve)
		{
			if (eve == null)
				throw new NullReferenceException("eve");
			int index = eve.animationIndex;
			if (index == -2)
				index = standard_animation_id;
			if (index > 0)
			{
				Animation animation = Globals.data_animations[index - 1];
				if (animation == null)
					throw new NullReferenceException("ani");
				switch (eve.startPosRelativeTo)
				{
					case RelativeTo.Self:
						this.start_animation(animation, this.mirror);
						break;

					case RelativeTo.Targets:
						// Animations with position 3 (the screen) play once on a carrier sprite.
						// Otherwise each target i plays the animation after i * 30 frames; for
						// example, three targets start at 0, 30 and 60 frames. In dual mode the
						// delegate count sets how many targets are used, so _targets must have at
						// least that many.
						if (animation.position == 3) // screen
							AnimationOnFakeTarget(eve, animation);
						else
							if (action_for_random)
							{
								for (int i = 0; i < _targets.Count; i++)
									if (_targets[i] != null)
										_targets[i].start_animation(animation, _targets[i].mirror, i * 30);
							}
							else if (action_dual)
							{
								for (int i = 0; i < action2EffectsProc.Count; i++)
									if (_targets[i] != null)
										_targets[i].start_animation(animation, _targets[i].mirror, i * 30);
							}
							else
								for (int i = 0; i < _targets.Count; i++)
									if (_targets[i] != null)
										_targets[i].start_animation(animation, _targets[i].mirror, i * 30);
						break;
					default:
						AnimationOnFakeTarget(eve, animation);
						break;
				}
			}
		}
		/// <summary>
		/// Runs action1EffectsProc, then plays the default Evade path on each picked target that
		/// evaded. A target picked more than once starts only once, because its own start_animation
		/// refuses a second path while moveTime is not zero.
		/// </summary>
		private void ProcessStartEvade()
		{
			if (action1EffectsProc != null)
				action1EffectsProc(battler);
			foreach (Sprite_BattleCharacter t in this.targets)
				if (t.battler.evaded)
				{
					AnimatiOne evade = Animations.Parse(Animations.DefAanimation["Evade"]);
					t.start_animation(evade, null, 0);
				}
		}
		/// <summary>
		/// For random and dual actions, delegate i is scheduled on _targets[i] after i * 30 frames,
		/// matching the animation delays in ProcessStartAnimation. Otherwise every delegate runs
		/// now.
		/// </summary>
		private void ProcessDealDamage()
		{
			if (action_for_random)
			{
				for (int i = 0; i < action2EffectsProc.Count; i++)
				{
					// Copies the index and the delegate into locals so that each anonymous method
					// captures its own values rather than the shared loop variable.
					int a = i;
					dealDamageDelegate deleg = action2EffectsProc[a];
					_targets[a].start_proc(delegate(object n, EventArgs b) { deleg(battler); }, a * 30);
				}
			}
			else if (action_dual)
			{
				for (int i = 0; i < action2EffectsProc.Count; i++)
				{
					int a = i;
					dealDamageDelegate deleg = action2EffectsProc[a];
					_targets[a].start_proc(delegate(object n, EventArgs b) { deleg(battler); }, a * 30);
				}
			}
			else
				for (int i = 0; i < action2EffectsProc.Count; i++)
					action2EffectsProc[i](battler);
			// Set even when delegates are still waiting on timers, so path end does not fire them
			// a second time.
			damageDealed = true;
		}
		/// <summary>
		/// Launches an icon sprite that moves in a straight line from start to end over the event's
		/// duration.
		/// </summary>
		private void ProcessWeaponThrow(AnimationEvent eve)
		{
			Moving_Sprite mSprite = new Moving_Sprite(
				eve.name,
				new Vector3(-8, -16 + 0, eve.startPos.Z),
				eve.startRot,
				eve.startTime);
			mSprite.moveType = MovementType.Uniform;
			Vector3 _startPos = eve.startPos;
			Vector3 _endPos = eve.endPos;
			// Mixed references, or group- or actor-based references, resolve both ends to absolute
			// coordinates. The later check is the exact opposite of this one, so exactly one of
			// the two sets posType.
			if (eve.startPosRelativeTo != eve.endPosRelativeTo ||
				eve.startPosRelativeTo == RelativeTo.BattleGroup ||
				eve.startPosRelativeTo == RelativeTo.TargetGroup ||
				eve.startPosRelativeTo == RelativeTo.ActorGroup ||
				eve.startPosRelativeTo == RelativeTo.Actor)
			{
				mSprite.posType = PositionType.Absolute;
				ChangeRef(ref _startPos, eve.startPosRelativeTo, eve);
				ChangeRef(ref _endPos, eve.endPosRelativeTo, eve);
			}
			mSprite.x = (int)_startPos.X;
			mSprite.y = (int)_startPos.Y;
			mSprite.z = (int)_startPos.Z;
			// A mirrored sprite measures angles from the other side, using 180 - rotation.
			mSprite.angle = this.mirror ? 180 - (int)eve.startRot : (int)eve.startRot;
			if (eve.startPosRelativeTo == eve.endPosRelativeTo &&
				eve.startPosRelativeTo != RelativeTo.BattleGroup &&
				eve.startPosRelativeTo != RelativeTo.TargetGroup &&
				eve.startPosRelativeTo != RelativeTo.ActorGroup &&
				eve.startPosRelativeTo != RelativeTo.Actor)
				mSprite.posType = PositionType.Relative;
			mSprite.speed = (_endPos - _startPos) / (eve.endTime - eve.startTime);
			mSprite.rotSpeed = (eve.endRot - eve.startRot) / (eve.endTime - eve.startTime);
			mSprite.zoom_x = eve.zoom[0];
			mSprite.zoom_y = eve.zoom[1];
			mSprite.parent = this;
			mSprite.bitmap = Cache.System("IconSet");
			// Negative indices select the in-use icon (-999) or the weapon icon (any other
			// negative value). Zero and positive values are used as given.
			int index = (eve.animationIndex < 0) ? ((eve.animationIndex == -999) ? inuse_icon_index : weapon_icon_index) : (eve.animationIndex);
			// IconSet is a grid of 24-pixel cells, 16 per row. For example, index 35 gives a cell
			// at (72, 48).
			mSprite.src_rect = new Rectangle((index % 16) * 24, (index / 16) * 24, 24, 24);
			mSprite.oPos = new Vector2(mSprite.width, mSprite.height) / 2;
			// A negative damageMultiplier gives the sprite a star trail, with the negated value as
			// its parameter.
			if (eve.damageMultiplier < 0)
			{
				mSprite.trail = new StarTrailGenerator(mSprite, floatTime, -(int)eve.damageMultiplier);
			}
			moving_sprites.Add(mSprite);

		}
		/// <summary>
		/// Shows a weapon icon that stays still, held relative to this sprite. X and rotation are
		/// negated when the sprite is not mirrored; for example, startPos.X 10 gives -(−8 + 10) =
		/// -2.
		/// </summary>
		private void ProcessWeaponDisplay(AnimationEvent eve)
		{
			int isInverted = this.mirror ? 1 : -1;
			Moving_Sprite mSprite = new Moving_Sprite(
				eve.name,
				new Vector3(isInverted * (-8 + eve.startPos.X), -16 + eve.startPos.Y, eve.startPos.Z),
				isInverted * eve.startRot,
				eve.startTime);
			mSprite.moveType = MovementType.Uniform;
			mSprite.mirror = !this.mirror;
			mSprite.zoom_x = eve.zoom[0];
			mSprite.zoom_y = eve.zoom[1];
			mSprite.posType = PositionType.Relative;
			mSprite.parent = this;
			mSprite.bitmap = Cache.System("IconSet");
			// Unlike ProcessWeaponThrow, an index of 0 falls back to the in-use or weapon icon.
			int index = eve.animationIndex > 0 ? eve.animationIndex : (eve.animationIndex == -999 ? inuse_icon_index : weapon_icon_index);
			mSprite.src_rect = new Rectangle((index % 16) * 24, (index / 16) * 24, 24, 24);
			// The origin sits four pixels inside the bottom corner on the handle side, so rotation
			// pivots at the grip.
			mSprite.oPos = mirror ?
				new Vector2(4, mSprite.height - 4) :
				new Vector2(mSprite.width - 4, mSprite.height - 4);
			moving_sprites.Add(mSprite);

		}
		/// <summary>
		/// Like ProcessWeaponDisplay, but the icon also moves and rotates.
		/// </summary>
		private void ProcessWeaponAttack(AnimationEvent eve)
		{
			int isInverted = this.mirror ? 1 : -1;
			Moving_Sprite mSprite = new Moving_Sprite(
				eve.name,
				new Vector3(isInverted * (-8 + eve.startPos.X), -16 + eve.startPos.Y, eve.startPos.Z),
				isInverted * eve.startRot,
				eve.startTime);
			mSprite.moveType = MovementType.Uniform;
			mSprite.mirror = !this.mirror;
			// Dividing by the duration minus 1/30 s makes the swing reach its end pose about two
			// frames before the event ends. For example, a 0.5 s event uses a divisor of about
			// 0.467 s.
			mSprite.rotSpeed = isInverted * (eve.endRot - eve.startRot) / (eve.endTime - eve.startTime - 1.0f / 30);
			mSprite.speed = (eve.endPos - eve.startPos) / (eve.endTime - eve.startTime - 1.0f / 30);
			mSprite.speed.X *= isInverted;
			mSprite.zoom_x = eve.zoom[0];
			mSprite.zoom_y = eve.zoom[1];
			mSprite.posType = PositionType.Relative;
			mSprite.parent = this;
			mSprite.bitmap = Cache.System("IconSet");

			int index = eve.animationIndex > 0 ? eve.animationIndex : (eve.animationIndex == -999 ? inuse_icon_index : weapon_icon_index);

			mSprite.src_rect = new Rectangle((index % 16) * 24, (index / 16) * 24, 24, 24);
			mSprite.oPos = mirror ?
				new Vector2(4, mSprite.height - 4) :
				new Vector2(mSprite.width - 4, mSprite.height - 4);
			moving_sprites.Add(mSprite);

		}
		/// <summary>
		/// Self with a zero offset resolves to the current position, so only the angle jumps. The
		/// sprite then glides to the saved slot over the event's duration.
		/// </summary>
		private void ProcessReturn(AnimationEvent eve)
		{
			Vector3 startPos = Vector3.Zero;
			Vector3 endPos = new Vector3(originalPos[eve.targetIndex].X, originalPos[eve.targetIndex].Y, originalPos[eve.targetIndex].Z);
			ChangeRef(ref startPos, RelativeTo.Self, eve);
			this.x = (int)startPos.X;
			this.y = (int)startPos.Y;
			this.z = (int)startPos.Z;
			this.angle = (int)eve.startRot;
			speed = (endPos - startPos) / (eve.endTime - eve.startTime);
			rotSpeed = (eve.endRot - eve.startRot) / (eve.endTime - eve.startTime);
		}
		/// <summary>
		/// On the opening jump, finds the last ForwardMove before the next Jump event and resolves
		/// its end as the landing point. The landing point only drives the shadow. If no later Jump
		/// exists, the search starts from the end of the list.
		/// </summary>
		private Vector3 ProcessJump(AnimationEvent eve)
		{
			Vector3 targetPos = Vector3.Zero;
			jumping = !jumping;
			if (jumping)
			{
				jumpstart = new Vector2(x, y);
				//check where next ForwardMove exists
				int i = 0;
				bool ju = false;
				for (i = 0; i < events.Count; i++)
				{
					if (events[i] == eve)
						ju = true;
					else if (ju && events[i].type == EventType.Jump)
						break;
				}
				for (int j = i - 1; j >= 0; j--)
					if (events[j].type == EventType.ForwardMove)
					{
						targetPos = events[j].endPos;
						targetPos.X = mirror ? -targetPos.X : targetPos.X;
						ChangeRef(ref targetPos, events[j].endPosRelativeTo, events[j]);
						break;
					}
				jumpend = new Vector2(targetPos.X, targetPos.Y);
			}
			return targetPos;
		}
		/// <summary>
		/// Snaps to the start point and sets speeds to reach the end point when the event ends. X
		/// offsets are negated for units that are not right units. For example, a right unit at x
		/// 100 with end (-40, 0, 0) relative to a target at x 300 ends at 260; over 0.5 s that is
		/// 320 px/s.
		/// </summary>
		private void ProcessMove(AnimationEvent eve)
		{
			Vector3 startPos = eve.startPos;
			startPos.X = this.battler.isRightUnit ? startPos.X : -startPos.X;
			Vector3 endPos = eve.endPos;
			endPos.X = this.battler.isRightUnit ? endPos.X : -endPos.X;
			ChangeRef(ref startPos, eve.startPosRelativeTo, eve);
			ChangeRef(ref endPos, eve.endPosRelativeTo, eve);
			this.x = (int)startPos.X;
			this.y = (int)startPos.Y;
			this.z = (int)startPos.Z;
			this.angle = (int)eve.startRot;
			speed = (endPos - startPos) / (eve.endTime - eve.startTime);
			rotSpeed = (eve.endRot - eve.startRot) / (eve.endTime - eve.startTime);
		}
		/// <summary>
		/// Creates a carrier sprite at absolute coordinates, moving from the resolved start to the
		/// resolved end, and plays the battle animation on it. Targets-relative ends resolve to the
		/// centroid of all targets.
		/// </summary>
		private void AnimationOnFakeTarget(AnimationEvent eve, Animation ani)
		{
			{
				Moving_Sprite mSprite = new Moving_Sprite(
					eve.name,
					new Vector3(0, 0, z + 1),
					0,
					eve.startTime);
				mSprite.moveType = MovementType.Uniform;
				mSprite.posType = PositionType.Absolute;
				mSprite.parent = this;
				Vector3 startPos = eve.startPos;
				Vector3 endPos = eve.endPos;

				if (eve.startPosRelativeTo == RelativeTo.Targets)
					ChangeRef(ref startPos, eve, _targets);
				else
					ChangeRef(ref startPos, eve.startPosRelativeTo, eve);

				if (eve.endPosRelativeTo == RelativeTo.Targets)
					ChangeRef(ref endPos, eve, _targets);
				else
					ChangeRef(ref endPos, eve.endPosRelativeTo, eve);

				mSprite.x = (int)startPos.X;
				mSprite.y = (int)startPos.Y;
				mSprite.z = (int)startPos.Z;
				mSprite.angle = this.mirror ? 180 - (int)eve.startRot : (int)eve.startRot;

				mSprite.speed = (endPos - startPos) / (eve.endTime - eve.startTime);
				mSprite.rotSpeed = (eve.endRot - eve.startRot) / (eve.endTime - eve.startTime);
				mSprite.zoom_x = eve.zoom[0];
				mSprite.zoom_y = eve.zoom[1];
				mSprite.bitmap = Cache.System("IconSet");
				mSprite.src_rect = new Rectangle(0, 0, 24, 24);
				mSprite.oPos = new Vector2(mSprite.width, mSprite.height) / 2;
				if (eve.damageMultiplier < 0)
				{
					mSprite.trail = new StarTrailGenerator(mSprite, floatTime, -(int)eve.damageMultiplier);
				}
				mSprite.start_animation(ani);
				moving_sprites.Add(mSprite);
			}
		}
		/// <summary>
		/// Adds the average position of the non-null targets to pos. For example, targets at x 100
		/// and 200 add 150. If there are none, pos is unchanged.
		/// </summary>
		private void ChangeRef(ref Vector3 pos, AnimationEvent eve, List<Sprite_BattleCharacter> targets)
		{
			Vector3 result = Vector3.Zero;
			if (targets == null)
				throw new NullReferenceException("targets");
			int c = 0;
			foreach (Sprite_BattleCharacter t in targets)
				if (t != null)
				{
					result.X += t.x;
					result.Y += t.y;
					result.Z += t.z;
					c++;
				}
			if (c > 0)
				result /= c;
			pos += result;
		}
		/// <summary>
		/// Shifts pos from the given reference frame to screen coordinates. BattleCenter, and
		/// values without a case such as Actor, leave pos as given.
		/// </summary>
		private void ChangeRef(ref Vector3 pos, RelativeTo PosRelativeTo, AnimationEvent eve)
		{
			Vector3 result = Vector3.Zero;
			switch (PosRelativeTo)
			{
				case RelativeTo.BattleCenter:
					break;
				case RelativeTo.Self:
					pos.X += this.x;
					pos.Y += this.y;
					pos.Z += this.z;
					break;
				case RelativeTo.Targets:
					if (eve == null)
						throw new NullReferenceException("eve");
					// Targets uses a 1-based targetIndex into the ten fixed random picks, so
					// repeated calls resolve to the same sprite.
					Sprite_BattleCharacter t = this.targets[eve.targetIndex - 1];
					if (t == null)
						throw new NullReferenceException("t");
					pos.X += t.x;
					pos.Y += t.y;
					pos.Z += t.z;
					break;
				case RelativeTo.TargetGroup:
					if (eve == null)
						throw new NullReferenceException("eve2");
					// TargetGroup uses targetIndex as a 0-based pick and averages the positions of
					// that target's whole unit.
					Game_Battler t2 = this.targets[eve.targetIndex].battler;
					if (t2 == null)
						throw new NullReferenceException("sbattler");
					if (t2.friends_unit == null)
						throw new NullReferenceException("sbattler.friends_unit");
					List<Sprite_BattleCharacter> target_friendly_battlers = t2.friends_unit.sprite_members();
					foreach (Sprite_BattleCharacter c in target_friendly_battlers)
					{
						result.X += c.x;
						result.Y += c.y;
						result.Z += c.z;
					}
					if (target_friendly_battlers == null)
						throw new NullReferenceException("target_friendly_battlers");
					result /= target_friendly_battlers.Count;
					pos += result;
					break;
				case RelativeTo.ActorGroup:
					if (battler == null)
						throw new NullReferenceException("battler");
					if (battler.friends_unit == null)
						throw new NullReferenceException("battler.friends_unit2");
					List<Sprite_BattleCharacter> friendly_battlers = battler.friends_unit.sprite_members();
					foreach (Sprite_BattleCharacter c in friendly_battlers)
					{
						result.X += c.x;
						result.Y += c.y;
						result.Z += c.z;
					}
					if (friendly_battlers == null)
						throw new NullReferenceException("friendly_battlers2");
					result /= friendly_battlers.Count;
					pos += result;
					break;
				// Averages every sprite on both sides, giving the center of the battle.
				case RelativeTo.BattleGroup:
					if (battler == null)
						throw new NullReferenceException("battler2");
					if (battler.friends_unit == null)
						throw new NullReferenceException("battler.friends_unit");
					if (battler.opponents_unit == null)
						throw new NullReferenceException("battler.opponents_unit");
					List<Sprite_BattleCharacter> ally_battlers = battler.friends_unit.sprite_members();
					List<Sprite_BattleCharacter> enemy_battlers = battler.opponents_unit.sprite_members();
					foreach (Sprite_BattleCharacter c in ally_battlers)
					{
						result.X += c.x;
						result.Y += c.y;
						result.Z += c.z;
					}
					foreach (Sprite_BattleCharacter c in enemy_battlers)
					{
						result.X += c.x;
						result.Y += c.y;
						result.Z += c.z;
					}
					if (ally_battlers == null)
						throw new NullReferenceException("ally_battlers");
					if (enemy_battlers == null)
						throw new NullReferenceException("enemy_battlers");
					result /= (ally_battlers.Count + enemy_battlers.Count);
					pos += result;
					break;
			}
		}
		/// <summary>
		/// Does nothing when no path is running, so repeated calls are harmless. Unless staying is
		/// set, x, y and the angle return home while z is kept. Started events get their end
		/// handling, and every state is reset so the list can run again.
		/// </summary>
		private void end_animation()
		{
			if (!following_path)
				return;
			following_path = false;
			moveTime = 0;
			if (!staying)
			{
				this.x = (int)originalPos[0].X;
				this.y = (int)originalPos[0].Y;
				this.angle = 0;
			}
			foreach (AnimationEvent eve in events)
			{
				if (eve.state == EventState.Started)
					end_animation_event(eve);
				eve.state = EventState.Original;
			}
			if (moving_sprites != null)
				moving_sprites.Clear();
		}
		internal void update_btl_move()
		{
		}
		/// <summary>
		/// Stays true for the whole scripted path, not only while a base animation plays.
		/// </summary>
		public override bool isAnimation
		{
			get
			{
				return animation != null || following_path;
			}
		}
		/// <summary>
		/// The handler runs once its count drops below zero, which is timer + 1 updates later. For
		/// example, 0 runs on the next update.
		/// </summary>
		protected void start_proc(EventHandler handler, int timer)
		{
			timers.Add(timer);
			OnTimerEnd.Add(handler);
		}
		/// <summary>
		/// Schedules the base animation for later, with the same countdown as start_proc.
		/// </summary>
		public void start_animation(RPG.Animation animation, bool mirror, int timer)
		{
			timers.Add(timer);
			OnTimerEnd.Add(delegate(object n, EventArgs b)
			{
				start_animation(animation, mirror);
			});
		}
		public void update_basic()
		{
			base.update();
			this.update_bitmap();
			this.update_src_rect();
			this.opacity = this.character.opacity;
			this.blend_type = this.character.blend_type;
		}
		/// <summary>
		/// Order matters: timers first, then the path step, then the frame column, shadow and
		/// children, and base.update last with the final position. The shadow X includes screen
		/// shake.
		/// </summary>
		public override void update()
		{
			uprs();
			if (following_path)
				follow_events();
			update_src();
			shadowPos.X = this.x + Globals.game_set.screen.shake;
			if (jumping)
			{
				// During a jump, the shadow's Y follows the horizontal progress. For example, with
				// start (100, 200), end (300, 220) and x 200, the progress is 0.5, giving Y 210.
				if (jumpend.X - jumpstart.X != 0)
					shadowPos.Y = MathHelper.Lerp(jumpstart.Y, jumpend.Y, (shadowPos.X - jumpstart.X) / (jumpend.X - jumpstart.X));
			}
			else
				shadowPos.Y = this.y;
			foreach (Moving_Sprite mSprite in moving_sprites)
				mSprite.update(floatTime);
			foreach (GameplayMessage mSprite in gpm_list)
				mSprite.Update(1.0f / Globals.FPS);
			if (battler != null)
				visible = battler is Game_Actor ? true : battler.exist;
			base.update();
		}
		/// <summary>
		/// Decrements each pending countdown once per update. An entry that drops below zero is
		/// invoked, then removed together with its timer.
		/// </summary>
		private void uprs()
		{
			if (timers.Count > 0)
			{
				for (int i = 0; i < timers.Count; i++)
				{
					timers[i]--;
					if (timers[i] < 0)
					{
						OnTimerEnd[i].Invoke(null, null);
						if (i < OnTimerEnd.Count)
						{
							OnTimerEnd.RemoveAt(i);
							timers.RemoveAt(i);
						}
					}
				}

			}
		}
		public override void Draw(int shake)
		{
			// Children and messages are drawn even when the body is hidden.
			foreach (Moving_Sprite sprite in moving_sprites)
				sprite.Draw(shake);
			foreach (GameplayMessage sprite in gpm_list)
				sprite.Draw(); //draw damage popup

			if (visible)
			{
				if (!battler.dead)
				{
					// The drawn body is always upright; the angle set by movement does not reach
					// the drawn body.
					this.angle = 0;
					base.Draw(shake);
					// Trail copies are drawn before the current position is recorded, so each copy
					// lags by at least one frame. Once eight are stored, the newest is inserted at
					// the front and the ninth is dropped.
					if (trailing)
					{
						int j = 0;
						foreach (Vector2 pos in trailPos)
						{
							DrawAt(pos, trailRot[j], mirror, trailColors[j]);
							j++;
						}
						if (trailPos.Count < 8)
						{
							trailPos.Add(new Vector2(x, y));
							trailRot.Add(rotation);
						}
						else
						{
							trailPos.Insert(0, new Vector2(x, y));
							trailPos.RemoveAt(8);
							trailRot.Insert(0, rotation);
							trailRot.RemoveAt(8);
						}
					}
					// Draw Shadow
					Globals.SpriteBatch.Draw(shadow, shadowPos, null,
						Color.White, 0, shadowCenter, this.width / 32f * shadowScale,
						SpriteEffects.None, (this.z - 1) / 200f);
				}
				else if (battler is Game_Actor)
				{
					// A dead actor is drawn lying down, 16 pixels lower and one layer back. The
					// offsets are undone right after, so its logical position is kept.
					this.y += 16;
					this.z -= 1;
					this.angle = 90;
					base.Draw(shake);
					this.y -= 16;
					this.z += 1;
					// Draw Shadow
					Globals.SpriteBatch.Draw(shadow, shadowPos, null,
						Color.White, 0, shadowCenter, this.width / 32f * shadowScale,
						SpriteEffects.None, (this.z - 1) / 200f);
				}
			}
			else if (isAnimation && this.animation_sprites != null)
			{
				// A hidden sprite still shows a playing animation. In battle every cell is drawn
				// directly; elsewhere additive cells are queued for the additive pass, and other
				// blend types are skipped.
				foreach (Sprite ani_sprite in this.animation_sprites)
				{
					if (ani_sprite.bitmap != null)
					{
						if (Globals.game_temp.in_battle || ani_sprite.blend_type == 0)
							ani_sprite.Draw(shake); //draw animation
						else if (ani_sprite.blend_type == 1)//perform additive blending
							Globals.AdditiveBlendingSpriteList.Add(ani_sprite);
					}
				}
			}
		}
		/// <summary>
		/// Drops pending delayed actions without running them.
		/// </summary>
		internal void cleanup()
		{
			timers.Clear();
			OnTimerEnd.Clear();
		}
		/// <summary>
		/// Requires the current scene to be a Scene_Battle; its spriteset performs the collapse.
		/// </summary>
		internal void Collapse()
		{
			(Globals.scene as Scene_Battle).spriteset.Collapse(this);
		}
		/// <summary>
		/// Copies the current frame into the left third of a transparent render target three frames
		/// wide, then restores the default target. The result copies the position, mirror and
		/// origin, and its source covers the full width.
		/// </summary>
		internal Sprite collapse_sprite()
		{
			Sprite result = new Sprite();
			RenderTarget2D rt = TextureFactory.MakeRenderTarget(Globals.Device, src_rect.Width * 3, src_rect.Height, "Sprite.CollapseSprite");
			Globals.Graphics.SetRenderTarget(rt);
			Globals.Device.Clear(Color.Transparent);
			Globals.SpriteBatch.Begin("collapse_sprite");
			Globals.SpriteBatch.Draw(bitmap, Vector2.Zero, new Rectangle?(src_rect), Color.White);
			Globals.SpriteBatch.End();
			Globals.Graphics.SetRenderTarget(null);
			result.bitmap = rt;
			result.src_rect = new Rectangle(0, 0, rt.Width, src_rect.Height);
			result.x = this.x;
			result.y = this.y;
			result.z = this.z;
			result.visible = true;
			result.mirror = this.mirror;
			result.oPos = oPos;
			result.update();
			return result;
		}

		/// <summary>
		/// faceRect is shifted into the current frame only for this draw and then shifted back, so
		/// it stays relative. Without upsideDown the face is always flipped horizontally.
		/// </summary>
		public virtual void DrawFaceAt(Vector2 position, float rotation, bool upsideDown, Color color, float scale, float layer)
		{
			if (this.bitmap == null)
				return;
			createPos(position.X, position.Y, rotation);
			faceRect.Offset(src_rect.X, src_rect.Y);
			Globals.SpriteBatch.Draw
			(
					this.bitmap,
					draw_pos,
					new Rectangle?(faceRect),
					color,
					rotation,
					Vector2.Zero,
					scale,
					upsideDown ? SpriteEffects.FlipVertically : SpriteEffects.FlipHorizontally,
					layer
			);
			faceRect.Offset(-src_rect.X, -src_rect.Y);
		}

	}
}
