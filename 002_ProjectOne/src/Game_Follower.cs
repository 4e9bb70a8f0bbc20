/*
 * A party follower that copies its graphic from a game actor and never starts events. Changing
 * actor refreshes its graphic through setup. Its draw depth and y position are derived from the
 * player and the base character.
 */
using Microsoft.Xna.Framework;
using RPG;
using System;
using System.IO;

namespace ProjectOne
{
    [Serializable]
    public class Game_Follower : Game_Character, IBinarizable
    {
        /// <summary>
        /// -1 means no actor, which gives a blank graphic.
        /// </summary>
        private int _actor = -1;

        public Game_Follower()
        {
            this.initialize();
            this.through = true;
        }

        /// <param name="actor"></param>
        public Game_Follower(int actor)
        {
            this.initialize();
            this.through = true;
            this.actor = actor;
        }

        public override void binary_read(BinaryReader br)
        {
            base.binary_read(br);
            // Assigns the backing field directly, so setup is not called during loading.
            _actor = br.ReadInt32();
        }
        /// <summary>
        /// Actor id that this follower takes graphics for and references
        /// </summary>
        public int actor { 
            get {
                return _actor;
            }
            set
            {
                _actor = value;
                // Every new actor id reloads the character name and index and resets opacity,
                // blend and priority.
                setup();
            }
        }

        /// <summary>
        /// Set the bush depth of this character
        /// </summary>
        public override void update_bush_depth()
        {
            // Objects and jumping followers never sink into a bush.
            if (this.object_ || this.jump_count > 0)
            {
                this.bush_depth = 0;
                return;
            }
            bool isbush = Globals.game_map.bush(this.x, this.y);

            // On a bush, depth 8 is applied only once the follower stops. While it is moving on a
            // bush, the previous depth is kept.
            if (isbush && !this.moving)
            {
                this.bush_depth = 8;
                return;
            }
            if (!isbush)
            {
                this.bush_depth = 0;
            }
        }

        /// <summary>
        /// Setup this follower
        /// </summary>
        internal void setup()
        {
            if (this.actor != -1)
            {
                this.character_name = Globals.game_actors[this.actor].character_name;
                this.character_index = Globals.game_actors[this.actor].character_index;
            }
            else
            {
                this.character_name = "";
                this.character_index = 0;
            }
            this.opacity = 255;
            this.blend_type = 0;
            this.priority_type = 0;
        }

        /// <summary>
        /// Draw depth follows the player's, offset by deltaZ.
        /// </summary>
        public override int screen_z { get { return Globals.game_player.screen_z + deltaZ; } }

        /// <summary>
        /// Sits one pixel above the base position.
        /// </summary>
        public override int screen_y { get { return base.screen_y - 1; } }

        public bool check_event_trigger_here(int[] triggers)
        {
            // Followers never start events. All three trigger checks return false.
            return false;
        }

        public bool check_event_trigger_there(int[] triggers)
        {
            return false;
        }

        public override bool check_event_trigger_touch(int x, int y)
        {
            return false;
        }

        public override void binary_write(BinaryWriter bw)
        {
            base.binary_write(bw);
            // Matches the single Int32 that binary_read reads after the base fields.
            bw.Write(_actor);
        }
    }
}
