/*
 * Draws a bar chart of integer or long values inside a window that runs from the given position to
 * the bottom of a 544x416 area. Assigning data or datal copies the array and finds its largest
 * value. An array of exactly four entries becomes horizontal bars labelled on the left. Any other
 * length becomes vertical bars read from index 11 onward, one per party level up to max_level,
 * with labels underneath. Every bar is the same 2x2 white texture, stretched and tinted with
 * colors[i]. Setting index highlights one vertical label and scrolls the columns to keep it in
 * view, using the column spacing from the previous Draw.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
    class Window_Isto : Window_Base
    {
        /// <summary>
        /// data and datal share max and data_count, and each setter recomputes both. Draw uses data
        /// whenever it is not null, so data must be set to null before datal can be shown.
        /// </summary>
        int[] _data;
        long max;
        private int data_count;
        long[] _datal;
        int max_horiz_bars = 4;
        public string[] data_name;
        Texture2D tex;
        public int[] data
        {
            get
            {
                return _data;
            }
            set
            {

                // In the vertical layout the first 11 entries are left out of the maximum and out
                // of the drawing, so the array needs at least 11 + max_level entries.
                if (value != null)
                {
                    _data = (int[])value.Clone();
                    max = 0;
                    data_count = 0; 
                    if (_data.Length == 4)
                    {
                        for (int i = 0; i < _data.Length; i++) 
                            max = Math.Max(_data[i], max);                                         
                        data_count = 4;
                    }
                    else
                    {
                        for (int i = 11; i < _data.Length; i++)
                            max = Math.Max(_data[i], max);
                        // episode_count is fixed at 0, so data_count equals the party's max_level.
                        episode_count = 0;
                        level_count = Globals.game_party.max_level;
                        data_count = episode_count + level_count;
                    }
                }
                else
                    _data = null;
            }
        }
        public long[] datal
        {
            get
            {
                return _datal;
            }
            set
            {

                if (value != null)
                {            
                    // Same rules as the data setter, with long values.
                    _datal = (long[])value.Clone();
                    max = 0;
                    data_count = 0;
                    if (_datal.Length == 4)
                    {
                        for (int i = 0; i < _datal.Length; i++)
                            max = Math.Max(_datal[i], max);
                        data_count = 4;
                    }
                    else
                    {
                        for (int i = 11; i < _datal.Length; i++)
                            max = Math.Max(_datal[i], max);
                        episode_count = 0;
                        level_count = Globals.game_party.max_level;
                        data_count = episode_count + level_count;
                    }
                }
                else
                    _datal = null;
            }
        }

        /// <summary>
        /// These four colours cover the horizontal layout. The vertical loop reads colors[i] with i
        /// starting at 11, so that layout works only after an array with at least data_count + 11
        /// entries has been assigned here.
        /// </summary>
        public Color[] colors = new Color[] { Color.Blue, Color.Yellow, Color.Red, Color.Green };
        public Window_Isto(int x, int y) 
        {
            initialize(x, y);
            // Labels other than the selected one use this grey with partial alpha.
            non_selected_color = new Color(156, 156, 156, 156);
        }
        public override void Dispose()
        {
            tex.Dispose();
            base.Dispose();
        }
        public void initialize(int x, int y) 
        {
            base.initialize(new Rectangle(x, y, 544, 416 - y));

            // A solid white texture, so tinting it while stretching it to target_rect gives a flat
            // bar of any colour and size.
            tex = TextureFactory.MakeTexture(Globals.Device, 2, 2, "Window_Isto.initialize");
            tex.SetData<Color>(new Color[] { Color.White, Color.White, Color.White, Color.White });
        }
        Rectangle target_rect;
        public int x_scroll;
        public int max_scroll;
        int episode_count;
        int level_count;
        int deltax;
        public override void Draw() 
        {
            int widthmax = 388;
            int heigthmax = 96;

            base.Draw();
            int delta_right = Globals.renderTargetViewport.Width - (rectangle.X + Globals.renderTargetViewport.X);
            int delta_bottom = Globals.renderTargetViewport.Height - (rectangle.Y + Globals.renderTargetViewport.Y);
            // Charts are drawn only when target.Y equals rectangle.Y and the window's top-left
            // corner lies inside the render viewport. Otherwise only the batch restart at the end
            // runs.
            if (target.Y == rectangle.Y && delta_right > 0 && delta_bottom > 0)
            {
                // The active sprite batch is ended and restarted in the Menu context before any
                // bars are drawn.
                Globals.SpriteBatch.End();
                Globals.SpriteBatchBegin("Window_Isto.Draw0", DrawContext.Menu);

                fontColor = Color.White;
                if (data != null)
                {
                    if (data.Length <= max_horiz_bars)
                    {
                        target_rect.X = rectangle.X + 96 + contents_x;
                        // Rows split the height into length + 1 equal slots, and the first row
                        // starts half a slot down. For example, a 400-pixel window gives slots of
                        // 80, so bars are 72 high and the first starts 40 pixels in.
                        int space = rectangle.Height / (_data.Length + 1);
                        target_rect.Y = rectangle.Y + space / 2 + contents_y;
                        target_rect.Height = space - 8;
                        x_scroll = 0;
                        max_scroll = 0; 
                        for (int i = 0; i < data_count; i++)
                        {
                            // Widths scale against the largest value up to 388 pixels. For
                            // example, a value of 50 with max 200 draws a 97-pixel bar.
                            target_rect.Width = (int)((float)_data[i] / (float)Math.Max(max, 1) * widthmax);
                            Globals.SpriteBatch.Draw(tex, target_rect, colors[i]);
                            draw_text_now(WLH / 2, target_rect.Y - rectangle.Y, 64, WLH, data_name[i]);
                            target_rect.Y += space;
                        }
                    }
                    else
                    {
                        // Columns share the window width less one text line height, divided into
                        // data_count + 1 slots. If a slot would be narrower than 24 pixels, each
                        // slot is forced to 24, the chart grows wider than the window, and the
                        // surplus becomes max_scroll. For example, with 520 usable pixels and 30
                        // levels, 520 / 31 = 16, so the width becomes 24 * 31 = 744 and max_scroll
                        // is 224.
                        int width = rectangle.Width - WLH;
                        deltax = width / (data_count + 1);
                        if (deltax < (24))
                        {
                            width = 24 * (data_count + 1);
                            deltax = 24;
                        }
                        max_scroll = Math.Max(0, width - (rectangle.Width - WLH));
                        // The first column starts half a slot in, and each bar leaves a 2-pixel
                        // gap before the next one.
                        target_rect.X = rectangle.X + contents_x + (deltax) / 2;
                        target_rect.Width = (deltax) - 2;
                        for (int i = 11; i < data_count + 11; i++)
                        {
                            // Heights scale to at most 96 pixels, and bars are bottom-aligned two
                            // text lines above the window bottom, where the labels go.
                            target_rect.Height = (int)((float)_data[i] / (float)Math.Max(max, 1) * heigthmax);
                            target_rect.Y = rectangle.Y + rectangle.Height - target_rect.Height - WLH * 2;
                            Globals.SpriteBatch.Draw(tex, new Rectangle(target_rect.X - x_scroll, target_rect.Y, target_rect.Width, target_rect.Height), colors[i]);
                            // Label colours change only while the index points into the vertical
                            // range (above 10); the label whose array index equals _index is drawn
                            // white.
                            if (_index > 10)
                            {
                                if (i == _index)
                                    fontColor = Color.White;
                                else
                                    fontColor = non_selected_color;
                            }
                            draw_text_now((target_rect.X - x_scroll), rectangle.Height - WLH * 2, target_rect.Width, WLH, data_name[i], 1);
                            target_rect.X += deltax;
                        }
                    }
                    
                }
                else if (datal != null)
                {
                    if (datal.Length <= max_horiz_bars)
                    {
                        // This branch places the long-valued bars with fixed offsets of 128 and 8
                        // instead of contents_x and contents_y.
                        target_rect.X = rectangle.X + 128;
                        int space = rectangle.Height / (_datal.Length + 1);
                        target_rect.Y = rectangle.Y + space / 2 + 8;
                        target_rect.Height = space - 8;
                        max_scroll = 0;
                        x_scroll = 0;
                        for (int i = 0; i < data_count; i++)
                        {
                            target_rect.Width = (int)(_datal[i] / (float)Math.Max(max, 1) * widthmax);
                            Globals.SpriteBatch.Draw(tex, target_rect, colors[i]);
                            draw_text_now(WLH / 2, target_rect.Y - rectangle.Y, 64, WLH, data_name[i]);
                            target_rect.Y += space;
                        }
                    }
                    else
                    {
                        int width = rectangle.Width - WLH;
                        deltax = width / (data_count + 1);
                        if (deltax < (24))
                        {
                            width = 24 * (data_count + 1);
                            deltax = 24;
                        }
                        target_rect.X = rectangle.X + contents_x + (deltax) / 2;
                        target_rect.Width = (deltax) - 2;
                        max_scroll = Math.Max(0, width - (rectangle.Width - WLH));
                        for (int i = 11; i < data_count + 11; i++)
                        {
                            target_rect.Height = (int)((float)_datal[i] / (float)Math.Max(max, 1) * heigthmax);
                            target_rect.Y = rectangle.Y + rectangle.Height - target_rect.Height - WLH * 2;
                            Globals.SpriteBatch.Draw(tex, new Rectangle(target_rect.X - x_scroll, target_rect.Y, target_rect.Width, target_rect.Height), colors[i]);
                            if (_index > 10)
                            {
                                if (i == _index)
                                    fontColor = Color.White;
                                else
                                    fontColor = non_selected_color;
                            }
                            draw_text_now((target_rect.X - x_scroll), rectangle.Height - WLH * 2, target_rect.Width, WLH, data_name[i], 1);
                            target_rect.X += deltax;
                        }
                    }
                }
            }

            // then go back to default mode
            Globals.SpriteBatch.End();
            // The batch is always restarted in the default mode, whether or not the chart was
            // drawn, so later drawing continues on an open batch.
            Globals.SpriteBatch.Begin("Window_Isto.Draw1");
        }

        private int _index;
        public int index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
                // Indices 11 through level_count + 9 scroll so the selected column sits near the
                // left edge. For example, with deltax 24 and max_scroll 224, index 15 gives (15 -
                // 10.5) * 24 = 108, and index 25 gives 348, which is clamped to 224. Any other
                // index resets the scroll to 0.
                if (value > 10 && value < level_count + 10)
                    x_scroll = Math.Max(0, Math.Min(max_scroll, (int)((value - (10.5f)) * deltax)));
                else
                    x_scroll = 0;
            }
        }
        Color non_selected_color;
    }
}
