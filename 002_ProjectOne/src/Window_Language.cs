/*
 * Shows every supported locale as a flag tile in a grid of at most three columns and lets the
 * player choose one by keys or touch. initialize sizes the window from the locale count, loads
 * each flag through Cache.System, and stores in autodetect_language_id the entry that matches the
 * device culture. item_rect lays the tiles out centred in the window, and screen_rect turns them
 * into inset screen rectangles. Drawing and touch hit tests both use screen_rect, so they agree.
 * Update turns touches into selection changes or a confirmation before the base command handling
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;
using Microsoft.Xna.Framework.Input.Touch;

namespace ProjectOne
{
    class Window_Language : Window_Command
    {
        public bool confirmed_via_touch = false;
        public int autodetect_language_id = 0;
        private List<Texture2D> flags = new List<Texture2D>();
        private int flag_size = 96;

        public Window_Language()
        {
            initialize();
        }

        void initialize() 
        {
            commands = (string[])Preferences.all_locales.Clone();

            // For example, five locales give three columns and (5 + 2) / 3 = 2 rows, so the window
            // is 3 * (96 + spacing) + spacing wide and 2 * 96 + WLH * 2 high.
            int column_count = Math.Min(commands.Length, 3);
            spacing = WLH / 4;
            int width = column_count * (flag_size + spacing) + spacing;
            int height = 0; // vertical height not used at the moment
            if (height == 0) 
            {
                height = (commands.Length + column_count - 1) / column_count;
            }

            base.initialize(new Rectangle(0, 0, width, 
                (height != 0 
                    ? height 
                    : (commands.Length + column_count - 1) / column_count)
                    *
                        flag_size +
                    WLH*2), 
                spacing);

            string language = Preferences.CultureToSupportedCulture();
            // all_languages is read with the same index as all_locales, so it needs at least as
            // many entries. When several entries match, the last one wins; with no match, the
            // default 0 stays.
            for (int i = 0; i < commands.Length; i++) 
            {
                flags.Add(Cache.System(string.Format("Flags/{0}", commands[i])));
                if (Preferences.all_languages[i] == language) 
                {
                    autodetect_language_id = i;
                }
            }

            enabledChoices = new bool[commands.Length];
            for (int i = 0; i < enabledChoices.Length; i++) enabledChoices[i] = true;

            item_max = commands.Length;
            column_max = column_count;
            index = 0;
        }

        public override Rectangle item_rect(int index)
        {
            Rectangle rect = new Rectangle(0, 0, 0, 0);

            // Each column gets an equal share of the content width less one gap, and the grid is
            // offset by half the difference between the window size and the content size.
            rect.Width = (contents.Width + spacing)/ column_max - spacing;
            rect.Height = flag_size;

            rect.X = (index % column_max) * (rect.Width + spacing) + (rectangle.Width - contents.Width) / 2;
            rect.Y = (index / column_max) * (flag_size + spacing) + (rectangle.Height - contents.Height) / 2;

            return rect;
        }


        public override void draw_item(int index, bool enabled)
        {
            Rectangle rect = screen_rect(index);

            // The enabled flag is ignored; every flag is drawn untinted at the icon layer.
            Globals.SpriteBatch.Draw(flags[index], rect, null, Color.White, 0, Vector2.Zero, SpriteEffects.None, layer_icons);
        }

        private Rectangle screen_rect(int index)
        {
            Rectangle rect = item_rect(index);
            rect.X += (contents_x + rectangle.X) + spacing;
            rect.Y += (contents_y + rectangle.Y) + spacing;
            // Insetting by spacing on both sides leaves a margin around each flag, and this same
            // rectangle is used for touch hits.
            rect.Height -= spacing * 2;
            rect.Width -= spacing * 2;

            return rect;
        }

        public override void Update()
        {
            int toucheCount = 0;
            foreach (TouchLocation loc in Globals.Input.realTouches)
            {
                // Touch points are mapped back through the inverse menu matrix so they can be
                // compared with menu-space rectangles.
                Vector2 v = Vector2.Transform(loc.Position, Globals.inverseMenuTranslateScaleMatrix);

                if (loc.State != TouchLocationState.Invalid)
                {
                    for (int i = 0; i < commands.Length; i++)
                    {
                        Rectangle rect;
                        rect = screen_rect(i);

                        if (rect.Contains((int)v.X, (int)v.Y))
                        {
                            toucheCount++;
                            if (loc.State == TouchLocationState.Pressed)
                            {
                                // A press stores the selection that is current at that moment, not
                                // the flag that was touched.
                                touches_indexes[loc.Id] = this.index;
                            }

                            // Sliding onto another flag selects it, marks the window as changed
                            // and forgets the press for that touch.
                            if (loc.State == TouchLocationState.Moved && this.index != i)
                            {
                                touches_indexes.Remove(loc.Id);
                                Globals.Sound.play_cursor();
                                this.index = i;
                                changed = true;
                                break;
                            }

                            // A release confirms only when the index stored at press time equals
                            // this flag. For example, with flag 0 selected, a tap on flag 2 does
                            // nothing, while a tap on flag 0 sets confirmed_via_touch; nothing in
                            // this class clears that field.
                            if (loc.State == TouchLocationState.Released)
                            {
                                int lastSelectedItem = -1;
                                if (touches_indexes.TryGetValue(loc.Id, out lastSelectedItem))
                                {
                                    if (lastSelectedItem == i)
                                    {
                                        confirmed_via_touch = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // When no touch lies on any flag this frame, all stored presses are dropped.
            if (toucheCount == 0)
            {
                touches_indexes.Clear();
            }

            base.Update();
        }
        /// <summary>
        /// Maps each touch id to the selection index at the moment that touch was pressed.
        /// </summary>
        Dictionary<int, int> touches_indexes = new Dictionary<int, int>();
    }
}
