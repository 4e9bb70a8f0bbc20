/*
 * Holds system-level game state: the timer, the save, menu and encounter locks, counters and
 * battle music, saved in a fixed binary order. update counts the timer down once per call. The
 * constructor that takes a reader first sets defaults and then overwrites them from the stream.
 */
using System.IO;

using RPG;

namespace ProjectOne
{
    public class Game_System
    {

        public int timer;
        public bool timer_working;
        public bool timer_paused;
        public bool save_disabled;
        public bool menu_disabled;
        public bool encounter_disabled;
        public int save_count;
        public int version_id;
       
        private BGM _battle_bgm = new BGM();
        public Game_System()
        {
            this.timer = 0;
            this.timer_working = false;
            this.save_disabled = false;
            this.menu_disabled = false;
            this.encounter_disabled = false;
            this.save_count = 0;
            this.version_id = 0;
        }

        public Game_System(BinaryReader br) : this() { binary_read(br); }

        public BGM battle_bgm
        {
            get { return _battle_bgm; }
            set { this._battle_bgm = value; }
        }

        /// <summary>
        /// Stored on Globals.data_system rather than on this object, so setting it changes that
        /// shared data; both branches of the getter return the same value.
        /// </summary>
        public ME battle_end_me
        {
            get
            {
                if ( Globals.data_system.battle_end_me != null )
                {
                    return Globals.data_system.battle_end_me;
                }
                else
                {
                    return null;
                }
            }
            set { Globals.data_system.battle_end_me = value; }
        }

        /// <summary>
        /// Counts down only while the timer is working and above 0, and skips the decrement while
        /// paused. On the call where it reaches 0 during a battle, the next scene is set to the
        /// map; e.g. a timer of 1 in battle drops to 0 and requests "map".
        /// </summary>
        public void update()
        {
            if (this.timer_working && this.timer > 0)
            {
                if (!this.timer_paused)
                {
                    this.timer--;
                }
                if (this.timer == 0 && Globals.game_temp.in_battle )
                {
                    Globals.game_temp.next_scene = "map";
                }
            }
        }       

        internal void binary_write(BinaryWriter bw)
        {
            bw.Write(timer);
            bw.Write(timer_working);
            bw.Write(timer_paused);
            bw.Write(save_disabled);
            bw.Write(menu_disabled);
            bw.Write(encounter_disabled);
            bw.Write(save_count);
            bw.Write(version_id);
            // Null audio is written as an empty entry so binary_read can always build BGM and ME
            // from the stream.
            if ( battle_bgm != null)
                battle_bgm.binary_write(bw);
            else
                AudioFile.WriteEmpty(bw);
            if ( battle_end_me != null )
                battle_end_me.binary_write(bw);
            else
                AudioFile.WriteEmpty(bw);
        }

        internal void binary_read(BinaryReader br)
        {
            timer = br.ReadInt32();
            timer_working = br.ReadBoolean();
            timer_paused = br.ReadBoolean();
            save_disabled = br.ReadBoolean();
            menu_disabled = br.ReadBoolean();
            encounter_disabled = br.ReadBoolean();
            save_count = br.ReadInt32();
            version_id = br.ReadInt32();
            battle_bgm = new BGM(br);
            // This assignment goes through the property into Globals.data_system.
            battle_end_me = new ME(br);
        }
    }
}
