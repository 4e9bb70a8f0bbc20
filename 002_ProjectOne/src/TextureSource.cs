using Microsoft.Xna.Framework;

namespace ProjectOne
{
    /// <summary>Pixels cut from a texture, with the rectangle they were read from.</summary>
    public class TextureSource
    {
        public Color[] data;
        public Rectangle rectangle;
    }
}
