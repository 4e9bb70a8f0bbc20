/*
 * Base for a scene's world state: screen effects, scroll position, events and parallax settings,
 * with the map supplied by each subclass. It converts map coordinates into view-relative ones and
 * wraps them across the map edge when the map loops. Its size and loop flags come from that map.
 */
namespace ProjectOne
{
    public abstract class Game_Set
    {
        public Game_Screen screen;
        public int display_x;
        public int display_y;

        internal RPG.ShortTable passages;
        internal SDictionary<int, Game_Event> events;
        internal SDictionary<int, Game_Event> si_update_events;
        internal SDictionary<int, Game_Event> no_update_events;
        public string parallax_name;
        protected int margin_x;
        protected int margin_y;
        protected bool parallax_loop_x;
        protected bool parallax_loop_y;
        protected int parallax_sx;
        protected int parallax_sy;
        protected int parallax_x;
        protected int parallax_y;

        internal abstract RPG.Map map { get; }

        private const int default_width = 17;
        private const int default_height = 13;

        public int _map_id;

        /// <summary>
        /// Converts x into an offset from display_x. On a horizontally looping map, a point left of
        /// the view's margin moves one map width (width * 256) to the right; e.g. width 20,
        /// display_x 4000 and x 100 give 100 - 4000 + 5120 = 1220.
        /// </summary>
        public int adjust_x(int x)
        {
            if ( loop_horizontal && x < display_x - margin_x)
            {
                return x - display_x + map.width * 256;
            }
            else
            {
                return x - display_x;
            }
        }

        public int adjust_y(int y)
        {
            if ( loop_vertical && y < display_y - margin_y )
            {
                return y - display_y + map.height * 256;
            }
            else
            {
                return y - display_y;
            }
        }


        /// <summary>
        /// Falls back to 17 by 13 when there is no map.
        /// </summary>
        internal int width
        {
            get
            {
                if ( map != null ) return map.width;
                return default_width;
            }
        }

        internal int height
        {
            get
            {
                if ( map != null ) return map.height;
                return default_height;
            }
        }

        /// <summary>
        /// scroll_type 3 loops on both axes; 2 also counts for horizontal looping and 1 for
        /// vertical.
        /// </summary>
        internal bool loop_horizontal
        {
            get
            {
                return map.scroll_type == 2 || map.scroll_type == 3;
            }
        }

        internal bool loop_vertical
        {
            get
            {
                return map.scroll_type == 1 || map.scroll_type == 3;
            }
        }
    }
}
