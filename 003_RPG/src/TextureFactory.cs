/*
 * Creates textures and render targets, names each one after the from argument and passes it to
 * MC.register. The render-target overloads adjust the request before creating anything: the
 * simplest one caps each side at 2048, and the others replace Rgba1010102 with Color when a side
 * is not a power of two, which is_pow2 checks.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace RPG
{
    public static class TextureFactory
    {
        public static bool is_pow2(int width, int height)
        {
            // A power of two has a whole-number base-2 logarithm: 256 gives 8 and passes, while
            // 300 gives about 8.23 and fails; 0 gives NaN, which also fails.
            if (Math.Log(width, 2) % 1 != 0)
                return false;
            if (Math.Log(height, 2) % 1 != 0)
                return false;
            return true;
        }

        public static Microsoft.Xna.Framework.Graphics.Texture2D MakeTexture(GraphicsDevice graphicsDevice,
            int width, int height, string from)
        {
            MC.preRegister();
            var rv = new Microsoft.Xna.Framework.Graphics.Texture2D(graphicsDevice, width, height);
            rv.Name = from;
            RPG.MC.register(rv, from);
            return rv;
        }

        public static RenderTarget2D MakeRenderTarget(GraphicsDevice graphicsDevice,
            int width, int height, string from)
        {
            MC.preRegister();
            // Each side is capped separately: a 4096 x 1000 request becomes 2048 x 1000.
            var rv = new RenderTarget2D(graphicsDevice, Math.Min(width,2048), Math.Min(height,2048));
            rv.Name = from;
            RPG.MC.register(rv, from);
            return rv;
        }

        public static RenderTarget2D MakeRenderTarget(GraphicsDevice graphicsDevice,
            int width, int height, bool mipMap, SurfaceFormat preferredFormat,
            DepthFormat preferredDepthFormat, string from)
        {
            // For example, 512 x 300 in Rgba1010102 is created as Color, while 512 x 256 keeps the
            // requested format.
            if (preferredFormat == SurfaceFormat.Rgba1010102 && !is_pow2(width, height))
                preferredFormat = SurfaceFormat.Color;

            MC.preRegister();
            var rv = new RenderTarget2D(graphicsDevice, width, height, mipMap, preferredFormat, preferredDepthFormat);
            rv.Name = from;
            RPG.MC.register(rv, from);
            return rv;
        }

        public static RenderTarget2D MakeRenderTarget(GraphicsDevice graphicsDevice,
            int width, int height, bool mipMap, SurfaceFormat preferredFormat,
            DepthFormat preferredDepthFormat, int preferredMultiSampleCount,
            RenderTargetUsage usage, string from)
        {
            if (preferredFormat == SurfaceFormat.Rgba1010102 && !is_pow2(width, height))
                preferredFormat = SurfaceFormat.Color;

            MC.preRegister();
            // A count of 1 means no multisampling (as in XNA); MonoGame would make a one-sample
            // buffer whose drawing never reaches the texture.
            var rv = new RenderTarget2D(graphicsDevice, width, height,
                mipMap, preferredFormat, preferredDepthFormat,
                preferredMultiSampleCount > 1 ? preferredMultiSampleCount : 0, usage);
            rv.Name = from;
            RPG.MC.register(rv, from);
            return rv;
        }
    }
}
