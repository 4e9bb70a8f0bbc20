using Microsoft.Xna.Framework;

namespace ProjectOne
{
    /// <summary>
    /// One piece of a laid-out message: a run of text or an icon, placed at pos inside the
    /// window contents. right and bottom are its far edges, used to place the next piece.
    /// </summary>
    internal abstract class MessageItem
    {
        public Vector2 pos;
        public abstract Vector2 size { get; }
        public float right { get { return pos.X + size.X; } }
        public int bottom { get { return (int)(pos.Y + size.Y); } }
    }
}
