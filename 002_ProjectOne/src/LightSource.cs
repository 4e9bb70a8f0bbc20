/*
 * Holds one light's position, radius, decay mode, color and owning Game_Character, with an
 * optional game-variable index that can resize the radius at run time.
 */
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ProjectOne
{
    struct LightSource
    {
        public Game_Character character;
        public Color color;
        public DecayMode decay;
        public Vector2 pos;
        public float radius;
        public int variable;
        public int id;

        /// <summary>
        /// The color comes from Globals.AutolightSettings.lightColor, and variable is set to -1 so
        /// that changed never reads a game variable.
        /// </summary>
        public LightSource(Vector2 pos, float r, DecayMode d, int id, Game_Character character)
        {
            this.character = character;

            this.pos = pos;
            this.radius = r;
            this.decay = d;
            this.color = Globals.AutolightSettings.lightColor;
            this.variable = -1;
            this.id = id;
        }

        public LightSource(Vector2 pos, float r, DecayMode d, Color c, int id, Game_Character character)
        {
            this.character = character;

            this.pos = pos;
            this.radius = r;
            this.decay = d;
            this.color = c;
            this.variable = -1;
            this.id = id;
        }

        /// <summary>
        /// Only a variable index above 0 links the radius to Globals.game_variables; 0 or negative
        /// values leave the radius fixed.
        /// </summary>
        public LightSource(Vector2 pos, float r, DecayMode d, Color c, int variable, int id, Game_Character character)
        {
            this.character = character;

            this.pos = pos;
            this.radius = r;
            this.decay = d;
            this.color = c;
            this.variable = variable;
            this.id = id;
        }

        /// <summary>
        /// Because this is a struct, the radius update only reaches the copy the getter runs on.
        /// </summary>
        public bool changed
        {
            get
            {
                if (variable > 0)
                {
                    // The stored value is divided by 32, so a value of 64 gives radius 2.
                    float r = Globals.game_variables[variable] / 32f;
                    if (radius != r)
                    {
                        radius = r;
                        // Returns true only when the radius actually differs, so repeated reads of
                        // an unchanged variable return false.
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Only clears the character reference; the other fields keep their values.
        /// </summary>
        public void Dispose()
        {
            character = null;
        }
    }
}
