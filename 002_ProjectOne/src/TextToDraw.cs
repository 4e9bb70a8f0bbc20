using Microsoft.Xna.Framework;

namespace ProjectOne
{
    internal class TextToDraw : MessageItem
    {
        public string text;
        public Color color;
        /// <summary>Measured with the main font, the one Window_Base.DrawText draws it with.</summary>
        public override Vector2 size { get { return text == null ? Vector2.Zero : Globals.Fonts[0].MeasureString(text); } }
    }
}
