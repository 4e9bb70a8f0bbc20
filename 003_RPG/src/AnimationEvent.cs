/*
 * Defines one step of a battle animation and the enums that describe it: what kind of step it is,
 * its run state, and which battle position its start and end points are measured from.
 * AnimationEvent can be saved and loaded in a fixed binary layout, and binary_write and
 * binary_read must list the fields in the same order. The enum aliases share values with the main
 * names, so either spelling stands for the same stored number.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace RPG
{
    public enum EventType
    {
        /// <summary>
        /// Twenty distinct kinds, numbered 0 to 19 in order; binary_write stores the number as an
        /// Int32.
        /// </summary>
        Move, Stay, Return, EnableMirror, WeaponAttack,
        WeaponDisplay, WeaponThrow, Animation, Picture, DealDamage,
        FaceCamera, Shake, Jump, OnAllTargetParallel, OnAllTargetSerial, AnimationWave, AnimationExplosion, StartEvade, Trailing, RecPosition,
        // Names the battle sprite uses for the kinds above.
        ForwardMove = Move, Incants = Stay, BackMove = Return, UpAndDown = EnableMirror, WeaponDisplayUnder = WeaponAttack,
        /// <summary>
        /// Each alias equals an earlier value, so EventType.ForwardMove == EventType.Move, a switch
        /// can't label both, and ToString on such a value may give either name.
        /// </summary>
        WeaponDisplayUpper = WeaponDisplay, Popup = Picture, OnHit = DealDamage, ExplosionWave = AnimationWave,
        ExplosionSphere = AnimationExplosion, Evade = StartEvade, Trail = Trailing, ChangeRef = RecPosition
    }

    public enum EventState
    {
        Idle,
        Running,
        Terminated,
        /// <summary>
        /// These aliases share values with the three states above, so Original is Idle (0) and
        /// Completed is Terminated (2).
        /// </summary>
        Original = Idle,
        Started = Running,
        Completed = Terminated
    }

    public enum SkillSpecialEffect
    {
        None, Hide, Hunt
    }

    public enum RelativeTo
    {
        Absolute,
        Hero,
        Target,
        Party,
        TargetParty,
        EveryBody,
        /// <summary>
        /// Actor (6) has no alias; every alias below maps onto one of the first six values.
        /// </summary>
        Actor,
        // Names the battle sprite uses for the places above.
        BattleCenter = Absolute,
        Self = Hero,
        Targets = Target,
        ActorGroup = Party,
        TargetGroup = TargetParty,
        BattleGroup = EveryBody
    }
    [Serializable]
    public class AnimationEvent : IBinarizable
    {
        public string name;
        public float startTime;
        public float endTime;
        public EventType type;
        public EventState state;

        /// <summary>
        /// Both positions are offsets measured from the place named by the matching RelativeTo
        /// field.
        /// </summary>
        public Vector3 startPos = Vector3.Zero;
        public Vector3 endPos = Vector3.Zero;

        public RelativeTo startPosRelativeTo;
        public RelativeTo endPosRelativeTo;

        public float startRot;
        public float endRot;

        public int animationIndex;

        public float damageMultiplier = 1;
        public int targetIndex = 1;
        /// <summary>
        /// Two entries are required, because binary_write writes zoom[0] and zoom[1].
        /// </summary>
        public int[] zoom = { 150, 150 };

        public AnimationEvent(String name, float start, float end, EventType type, RelativeTo startPosRelativeTo, RelativeTo endPosRelativeTo, Vector3 startPos, Vector3 endPos, float startRot, float endRot, int animationIndex, float damageMultiplier, int targetIndex, int[] zoom)
        {
            this.name = name;
            this.startTime = start;
            this.endTime = end;
            this.type = type;
            this.startPosRelativeTo = startPosRelativeTo;
            this.endPosRelativeTo = endPosRelativeTo;
            this.startPos = startPos;
            this.endPos = endPos;
            this.startRot = startRot;
            this.endRot = endRot;
            this.animationIndex = animationIndex;
            this.damageMultiplier = damageMultiplier;
            this.targetIndex = targetIndex;
            this.zoom = zoom;
        }
        /// <summary>
        /// Copies every field except state, which starts as Idle; zoom is an array, so the copy and
        /// the source share it, and changing zoom[0] on one changes the other.
        /// </summary>
        public AnimationEvent(AnimationEvent eve)
        {
            this.name = eve.name;
            this.startTime = eve.startTime;
            this.endTime = eve.endTime;
            this.type = eve.type;
            this.startPosRelativeTo = eve.startPosRelativeTo;
            this.endPosRelativeTo = eve.endPosRelativeTo;
            this.startPos = eve.startPos;
            this.endPos = eve.endPos;
            this.startRot = eve.startRot;
            this.endRot = eve.endRot;
            this.animationIndex = eve.animationIndex;
            this.damageMultiplier = eve.damageMultiplier;
            this.targetIndex = eve.targetIndex;
            this.zoom = eve.zoom;
        }
		/// <summary>
		/// Leaves every field at its initializer so binary_read can fill it in.
		/// </summary>
		public AnimationEvent() { }
		/// <summary>
		/// Writes name, type, the two times, both RelativeTo values, start and end positions as
		/// three floats each, both rotations, animationIndex, damageMultiplier, targetIndex and the
		/// two zoom values; state is not written. name must be non-null, since
		/// BinaryWriter.Write(string) throws on null.
		/// </summary>
		public void binary_write(BinaryWriter bw)
		{
			bw.Write(name);
			bw.Write((int)type);
			bw.Write(startTime);
			bw.Write(endTime);
			bw.Write((int)startPosRelativeTo);
			bw.Write((int)endPosRelativeTo);
			bw.Write(startPos.X);
			bw.Write(startPos.Y);
			bw.Write(startPos.Z);
			bw.Write(endPos.X);
			bw.Write(endPos.Y);
			bw.Write(endPos.Z);
			bw.Write(startRot);
			bw.Write(endRot);
			bw.Write(animationIndex);
			bw.Write(damageMultiplier);
			bw.Write(targetIndex);
			bw.Write(zoom[0]);
			bw.Write(zoom[1]);
		}

		public void binary_read(BinaryReader br)
		{
			name = br.ReadString();

			// Type comes before startTime here and in binary_write; moving either field would
			// shift every later field in the record.
			type = (EventType) br.ReadInt32();
			startTime = br.ReadSingle();
			endTime = br.ReadSingle();
			startPosRelativeTo = (RelativeTo) br.ReadInt32();
			endPosRelativeTo = (RelativeTo) br.ReadInt32();
			startPos = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
			endPos = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
			startRot = br.ReadSingle();
			endRot = br.ReadSingle();
			animationIndex = br.ReadInt32();
			damageMultiplier = br.ReadSingle();
			targetIndex = br.ReadInt32();

			// A fresh array, so a loaded event never shares zoom with another event.
			zoom = new int[2];
			zoom[0] = br.ReadInt32();
			zoom[1] = br.ReadInt32();
		}
    }

    /// <summary>
    /// As in the other enums, ItemUsed, RangedAttack and LaunchBullet equal Throw, Ranged and
    /// Launch.
    /// </summary>
    public enum AnimationType
    {
        Spell, Attack, Throw, Ranged, Contact, Launch, Custom, Summon, Guard,
        None,
        ItemUsed = Throw, RangedAttack = Ranged, LaunchBullet = Launch
    }
}
