using Microsoft.Xna.Framework;

namespace ProjectOne
{
    internal class IconToDraw : MessageItem
    {
        /// <summary>Null means the default IconSet.</summary>
        public string iconsetName;
        public int index;
        /// <summary>Icons are drawn 24 by 24 (Window_Base.draw_icon).</summary>
        public override Vector2 size { get { return new Vector2(24, 24); } }
    }
}
