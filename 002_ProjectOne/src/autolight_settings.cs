/*
 * Holds serializable lighting options, with pending enable and disable requests that Refresh
 * applies. binary_read and binary_write use the same field order: two booleans, the obstacle mode
 * as an int, two colours, then the effect as an int. The pending flags are not stored.
 */
using System.IO;
using Microsoft.Xna.Framework;


namespace ProjectOne {
    public class Autolight_Settings : IBinarizable {
        private bool _enabled;

        public bool character;

        public Color darknessColor;

        public bool enabled {
            get {
                return _enabled;
            }
            set {
                _enabled = value;
            }
        }

        public Color lightColor;

        public ObstacleGenMode obstacles;

        public SpecialEffect specialEffect;
        public bool waiting_to_disable;
        public bool waiting_to_enable;

        public Autolight_Settings() {
        }

        public Autolight_Settings(bool enabled, bool character, ObstacleGenMode obstacles)
        {
            _enabled = enabled;
            this.character = character;
            this.obstacles = obstacles;
            lightColor = new Color((int)Color.Black.R, (int)Color.Black.G, (int)Color.Black.B, 0);
            darknessColor = new Color(0, 0, 0, 256);
            specialEffect = SpecialEffect.NONE;
        }


        public void binary_read(BinaryReader br)
        {
            _enabled = br.ReadBoolean();
            character = br.ReadBoolean();
            obstacles = (ObstacleGenMode)br.ReadInt32();
            lightColor = br.ReadColor();
            darknessColor = br.ReadColor();
            specialEffect = (SpecialEffect)br.ReadInt32();
        }

        public void binary_write(BinaryWriter bw)
        {
            bw.Write(_enabled);
            bw.Write(character);
            bw.Write((int)obstacles);
            // Colours are written as their packed uint and read back with ReadColor.
            bw.Write(lightColor.PackedValue);
            bw.Write(darknessColor.PackedValue);
            bw.Write((int)specialEffect);
        }

        /// <summary>
        /// Applies one pending request per call, enable first: with both flags set, the first call
        /// enables and the second disables.
        /// </summary>
        internal void Refresh()
        {
            if (waiting_to_enable)
            {
                enabled = true;
                waiting_to_enable = false;
            }
            else if (waiting_to_disable)
            {
                enabled = false;
                waiting_to_disable = false;
            }
        }
    }
}
