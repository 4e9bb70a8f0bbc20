using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectOne
{
    /// <summary>
    /// SpriteBatch whose Begin takes the name of the caller, so a Begin without its End can be
    /// traced to the code that left the batch open.
    /// </summary>
    public class MySpriteBatch : SpriteBatch
    {
        string open_caller;

        public MySpriteBatch(GraphicsDevice graphicsDevice) : base(graphicsDevice) { }

        public void Begin(string caller)
        {
            Begin(caller, SpriteSortMode.Deferred, null, null, null, null, null, null);
        }

        public void Begin(string caller, SpriteSortMode sortMode, BlendState blendState)
        {
            Begin(caller, sortMode, blendState, null, null, null, null, null);
        }

        public void Begin(string caller, SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState, Effect effect, Matrix? transformMatrix)
        {
            try
            {
                base.Begin(sortMode, blendState, samplerState, depthStencilState, rasterizerState, effect, transformMatrix);
            }
            catch (InvalidOperationException e)
            {
                throw new InvalidOperationException(caller + " began a batch that " + open_caller + " left open.", e);
            }
            open_caller = caller;
        }
    }
}
