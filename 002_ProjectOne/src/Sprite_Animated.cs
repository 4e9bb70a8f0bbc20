/*
 * Steps a sprite through a sheet of rows × cols equal-sized frames at a fixed rate, with one
 * update call per game frame. The constructor fixes the grid and the rate. Each update first reads
 * the cell size again whenever the bitmap's name changes. It then advances a fractional tick
 * counter by fps over the graphics frame rate and moves src_rect onto the current cell before the
 * base Sprite update runs. With elastic set, the frames play forward and then backward.
 */
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
    class Sprite_Animated : Sprite
    {
        public int frames_in_picture { 
            get { return _frames_in_picture; } 
            set { 
                _frames_in_picture = value; 
                recalc_max_frames(); 
            } 
        }
        public bool paused;
        private string bitmap_name;
        public bool looping;
        private double fps;
        private bool elastic
        {
            get { return _elastic; }
            set
            {
                _elastic = value;
                recalc_max_frames();
            }
        }
        private int rows = 1;
        private int cols = 1;
        private int max_frames = 1;
        private int _frames_in_picture = 1;
        private bool _elastic;
        private double ticks_counter;
        private double remainder;
        private int last_frame_number;
        private int frame_number;

        /// <summary>
        /// Elastic playback counts forward through all pictures and back again without repeating
        /// either end, so 4 pictures give 4*2-2 = 6 steps: 0,1,2,3,2,1.
        /// </summary>
        private void recalc_max_frames()
        {
            if (elastic)
            {
                max_frames = _frames_in_picture * 2 - 2;
            }
            else
            {
                max_frames = _frames_in_picture;
            }
        }

        public Sprite_Animated(int rows, int cols, int fps, bool elastic) 
        {
            this.rows = rows;
            this.cols = cols;
            this.fps = fps;
            this.frames_in_picture = rows * cols;
            this.elastic = elastic;
            initialize();
        }
        public override void initialize()
        {
            base.initialize();
        }
        public override void dispose()
        {
            base.dispose();
        }
        public override void update()
        {
            last_frame_number = frame_number;
            // A new bitmap name means a new sheet, so the cell size is taken from its dimensions.
            // last_frame_number is set to -1 so src_rect is placed again even if the frame number
            // is unchanged.
            if (bitmap != null && bitmap_name != bitmap.Name)
            {
                bitmap_name = bitmap.Name;
                src_rect = new Rectangle(0, 0, bitmap.Width / cols, bitmap.Height / rows);
                last_frame_number = -1;
            }
            if (!paused)
            {
                double old_ticks = ticks_counter;
                // With fps 10 and a frame rate of 60 the counter grows by 1/6 per update, so each
                // step is held for six updates. The modulo keeps it inside 0..max_frames.
                ticks_counter = (ticks_counter + fps / Globals.Graphics.frame_rate) % max_frames;
                // A smaller value than before means the counter wrapped past the last step, and a
                // non-looping sprite pauses there.
                if (ticks_counter < old_ticks)
                    paused = !looping;
                frame_number = (int)ticks_counter;
                // Steps past the last picture are mirrored back: with 4 pictures, step 4 becomes
                // 3-(4-3) = 2 and step 5 becomes 1.
                if (elastic && frame_number > frames_in_picture - 1)
                    frame_number = (frames_in_picture - 1) - (frame_number - (frames_in_picture - 1));
            }
            if (frame_number != last_frame_number)
            {
                // Frames are laid out row by row, so with 3 columns frame 4 sits in column 1 of
                // row 1.
                src_rect.X = (frame_number % cols) * src_rect.Width;
                src_rect.Y = (frame_number / cols) * src_rect.Height;
            }
            base.update();
        }

        public void play()
        {
            paused = false;
            frame_number = 0;
        }
    }
}
