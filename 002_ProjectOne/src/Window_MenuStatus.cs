/*
 * Shows each party member in a 96-pixel row with face, name, class, level, CP, HP, MP and states,
 * in a 384x416 window. The window starts inactive with no selection. item_rect lets the cursor
 * cover one row, the whole party, or a forced row. refresh only updates the row count, while Draw
 * reads the party members again every frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;
using System.Linq.Expressions;

namespace ProjectOne
{
    class Window_MenuStatus : Window_Selectable
    {
        public Window_MenuStatus(int x, int y)
        {
            initialize(x, y);
        }

        /// <summary>
        /// Runs only the base setup, without refresh and without setting the inactive, unselected
        /// start state.
        /// </summary>
        public void baseinitialize(Rectangle rect)
        {
            base.initialize(rect);
        }

        public virtual void initialize(int x, int y)
        {
            base.initialize(new Rectangle(x, y, 384, 416));
            refresh();
            active = false;
            index = -1;
        }

        public void refresh()
        {
            item_max = Globals.game_party.members().Count;
        }

        public override Rectangle item_rect(int index)
        {
            // For example, with four members, index 2 gives the row at y = 192 + WLH / 2, index 5
            // gives one rectangle 384 high spanning all four rows, and index 102 gives row 2
            // again.
            if (index < 0) return new Rectangle();
            if (index < item_max)
                return new Rectangle(WLH / 2, index * 96 + WLH / 2, contents.Width, 96);
            else if(index < 100) // any number over 100 is a force to draw cursor on top of a row.
                return new Rectangle(WLH / 2, WLH / 2, contents.Width, item_max * 96);
            else
                return new Rectangle(WLH / 2, (index - 100) * 96 + WLH / 2, contents.Width, 96);
        }

        

        public override void Draw()
        {
            base.Draw();
            if (visible)
            {
                foreach (Game_Actor actor in Globals.game_party.members())
                {
                    int x = 104 + WLH / 2;
                    // Rows are placed by each actor's own index, not by loop order.
                    int y = actor.index * 96 + WLH / 2;

                    draw_actor_face(actor.actor, 2 + WLH / 2, actor.index * 96 + 2 + WLH / 2, 92);
                    draw_actor_name(actor, x, y);
                    draw_actor_class(actor, x + 120, y);
                    draw_actor_level(actor, x, y + WLH);
                    draw_actor_cp_only(actor, x, y + WLH * 2, 56);

                    draw_actor_hp(actor, x + 120, y + WLH);
                    draw_actor_mp(actor, x + 120, y + WLH * 2);

                    draw_actor_state(actor, x, y + WLH * 3 - 2);
                }
            }
        }


        private void Draw_Equip()
        {
            base.Draw();
            if (visible)
            {
                foreach (Game_Actor actor in Globals.game_party.members())
                {
                    int x = 104 + WLH / 2;
                    int y = actor.index * 96 + WLH / 2;

                    draw_actor_face(actor.actor, x - 102, y + 2, 92);
                    draw_actor_name(actor, x, y);
                    y += WLH;

                    for (int i = 0; i < actor.weapons.Count; i++)
                    {
                        draw_item_bonus(actor.weapons[i], x, y);
                        y += WLH;
                    }

                    draw_item_bonus(actor.armors[0], x, y);

                    y = actor.index * 96 + WLH / 2;
                    x += WLH * 3;

                    draw_item_bonus(actor.armors[1], x, y);
                    y += WLH;
                    draw_item_bonus(actor.armors[2], x, y);
                    y += WLH;
                    draw_item_bonus(actor.armors[3], x, y);
                    y += WLH;
                }
            }
        }

        /// <summary>
        /// Runs the base drawing without the actor rows.
        /// </summary>
        internal void baseDraw()
        {
            base.Draw();
        }
    }
}
