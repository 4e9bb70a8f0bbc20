/*
 * Draws a one-row header for an actor: name, level, HP and MP at fixed horizontal offsets, each
 * shifted by half a WLH. refresh does nothing, so Draw reads the actor afresh each time.
 */
using Microsoft.Xna.Framework;
using RPG;
namespace ProjectOne
{
    class Window_SkillStatus : Window_Base
    {
        Game_Actor actor;
        public Window_SkillStatus(int x, int y, Game_Actor actor) : base()
        {
            initialize(new Rectangle(x, y, 544, WLH+32));
            this.actor = actor;
            refresh();
        }
        public void refresh()
        {
        }

        public override void Draw()
        {
            base.Draw();
            draw_actor_name(actor, 4+WLH/2, WLH/2);
            draw_actor_level(actor, 140+WLH/2, WLH/2);
            draw_actor_hp(actor, 240+WLH/2, WLH/2);
            draw_actor_mp(actor, 392+WLH/2, WLH/2);
        }
    }
}
