/*
 * A full-width, single-row bar showing one actor's name, level and cp.
 */
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
    //----------------------------------------------------------------------------
    // * Window_SkillEquipStatus
    //----------------------------------------------------------------------------

    internal class Window_SkillEquipStatus : Window_Base
    {
        private Game_Actor actor;

        public Window_SkillEquipStatus(int x, int y, Game_Actor actor)
        {
            base.initialize(new Rectangle(x, y, 544, WLH + 32));
            this.actor = actor;
            refresh();
        }

        public void refresh()
        {
        }

        public override void Draw()
        {
            base.Draw();
            draw_actor_name(actor, 4 + WLH / 2, WLH / 2);
            // Level and cp sit 140 and 240 pixels right of the name, all offset by WLH/2 inside
            // the WLH + 32 height.
            draw_actor_level(actor, 140 + WLH / 2, WLH / 2);
            draw_actor_cp(actor, 240 + WLH / 2, WLH / 2);
        }
    }
}
