/*
 * Bundles the graphics device, its manager, a sprite batch and a content manager into one object.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RPG
{
    public class GameServices
    {
        public GraphicsDevice GraphicsDevice;
        public GraphicsDeviceManager graphics;
        public object spriteBatch;
        public Microsoft.Xna.Framework.Content.ContentManager contentManager;
    }
}
