/*
 * A one-row currency window whose mode picks the value shown: 0 for the party's gold, 1 for its
 * tokens.
 */
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
    internal class Window_Gold : Window_Base
    {
        public int mode;
        private int value;

        public Window_Gold(int x, int y)
        {
            initialize(x, y);
            mode = 0; // gold window
        }

        public void initialize(int x, int y)
        {
            base.initialize(new Rectangle(x, y, 160, WLH + 32));
        }

        public override void Draw()
        {
            // A fully closed window draws nothing.
            if (openness == 0)
                return;
            // The value is read on every Draw, so it follows the party without a refresh; any
            // other mode keeps the previous value.
            switch (mode)
            {
                case 0:
                    value = Globals.game_party.gold;
                    break;

                case 1:
                    value = Globals.game_party.tokens;
                    break;
            }
            base.Draw();
            draw_currency_value(value, 4 + WLH / 2, WLH / 2, 120, mode);
        }
    }
}
