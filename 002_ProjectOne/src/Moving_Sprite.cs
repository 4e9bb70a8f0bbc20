using Microsoft.Xna.Framework;

namespace ProjectOne
{
    /// <summary>
    /// A sprite thrown or swung during a battle animation (weapon, projectile, effect). It
    /// appears at startTime (seconds of its parent's sequence) and then moves by speed (pixels
    /// per second) and turns by rotSpeed (degrees per second). A Relative sprite is placed from
    /// its parent battler's position, an Absolute one on the screen.
    /// </summary>
    internal class Moving_Sprite : Sprite_Base
    {
        public string name;
        public MovementType moveType;
        public PositionType posType;
        public Vector3 speed;
        public float rotSpeed;
        public Sprite_BattleCharacter parent;
        public StarTrailGenerator trail;
        float startTime, rotation_rem;
        Vector3 rem;

        public Moving_Sprite(string name, Vector3 startPos, float startRot, float startTime)
        {
            this.name = name;
            this.startTime = startTime;
            x = (int)startPos.X;
            y = (int)startPos.Y;
            z = (int)startPos.Z;
            angle = (int)startRot;
        }

        /// <summary>Advances one tick; time is the parent's sequence time in seconds.</summary>
        public void update(float time)
        {
            base.update();
            visible = time >= startTime;
            if (!visible) return;
            // Fractions of a pixel or a degree carry over to the next tick, as in the battler's own moves.
            float dTime = 1f / Globals.FPS;
            Vector3 move = speed * dTime + rem;
            x += (int)move.X; y += (int)move.Y; z += (int)move.Z;
            rem = new Vector3(move.X % 1, move.Y % 1, move.Z % 1);
            float turn = rotSpeed * dTime + rotation_rem;
            angle += (int)turn;
            rotation_rem = turn % 1;
            if (trail != null) trail.update(time, screen_position);
        }

        Vector2 screen_position
        {
            get { return posType == PositionType.Relative && parent != null ? new Vector2(parent.x + x, parent.y + y) : new Vector2(x, y); }
        }

        public override void Draw(int shake)
        {
            if (!visible) return;
            if (trail != null) trail.Draw();
            int ox = x, oy = y, oz = z;
            if (posType == PositionType.Relative && parent != null)
            {
                x += parent.x; y += parent.y; z += parent.z;
            }
            base.Draw(shake);
            x = ox; y = oy; z = oz;
        }
    }
}
