/*
 * A battle help bar that shows either a line of text or one battler's status, never both. set_text
 * and set_battler each clear the other's state. Draw adds the battler's name, states, HP and MP on
 * top of the base window only when a battler is set. set_battler moves the bar to viewport_x,
 * while set_text moves it back to x 0 at full width.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
    internal class Window_BattleHelp : Window_Help
    {
        private Game_Battler battler;
        private Game_Battler user;
        private RPG.Skill skill;

        private System.Collections.Generic.KeyValuePair<int, int>[] plus;
        private System.Collections.Generic.KeyValuePair<int, int>[] minus;

        public int viewport_x;
        private float damage;
        public int right_reminder;
        private int f_hp;
        private int f_mp;
        private int w_st;
        private int n_st;

        public int viewport_width = 544;
        private Rectangle utility_rect = new Rectangle(0, 0, 260, WLH);

        public Window_BattleHelp()
        {
            initialize();
        }

        public override void set_text(string text)
        {
            set_text(text, 0);
        }

        public override void set_text(string text, int align)
        {
            // Returning early when the text and alignment are unchanged keeps repeated per-frame
            // calls from resetting the color, battler and bounds.
            if (this.text == text && this.align == align)
                return;
            fontColor = normal_color;
            this.text = text;
            this.align = align;
            // Clearing the battler here switches Draw back to text-only mode.
            battler = null;
            skill = null;
            // Restores x 0 and a 544-pixel width, undoing the offset that set_battler applies.
            rectangle = new Rectangle(0, rectangle.Y, 544, rectangle.Height);
        }

        public void set_battler(Game_Battler battler)
        {
            if (battler == this.battler)
                return;
            this.battler = battler;
            text = null;
            skill = null;
            // Battler mode shifts the bar to the caller-set viewport_x and keeps the current
            // width.
            rectangle.X = viewport_x;
        }

        public override void Draw()
        {
            if (!visible)
                return;
            base.Draw();
            if (battler != null)
            {
                drawBattlerInfo();
            }
        }

        private void drawBattlerInfo()
        {
            if (battler == null)
                return;

            // Columns sit at WLH/2 plus 0, 200, 302 and 438 pixels for the name, states, HP and
            // MP.
            draw_actor_name(battler, WLH / 2, WLH / 2, 200);
            draw_actor_state(battler, WLH / 2 + 200, WLH / 2, 96);
            draw_actor_hp(battler, WLH/2 + 174 + 128, WLH / 2, 120);
            draw_actor_mp(battler, WLH/2 + 310+ 128, WLH / 2, 70);
        }
    }
}
