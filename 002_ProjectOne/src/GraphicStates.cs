/*
 * Shared sampler and blend states built by Initialize; every field stays null until it runs, so it
 * must be called before drawing with them. The six lightMap states use One for both factors, so
 * each result is just the chosen function of source and destination, color function named first
 * and alpha second, e.g. MaxMin keeps the larger color and the smaller alpha.
 */
using Microsoft.Xna.Framework.Graphics;

namespace ProjectOne
{
    static class GraphicStates
    {
        public static SamplerState wrappingSampler;

        public static BlendState lightMapMaxMax;
        public static BlendState lightMapMinMax;
        public static BlendState lightMapAddSub;
        public static BlendState lightMapAdd;
        public static BlendState lightMapMaxMin;
        public static BlendState lightMapMinMin;

        public static BlendState blendSubtract;
        public static BlendState blendMult;

        public static void Initialize() {
            // Wrap addressing repeats the texture outside 0..1, e.g. u = 1.25 samples as 0.25.
            wrappingSampler = new SamplerState () {
                AddressU = TextureAddressMode.Wrap,
                AddressV = TextureAddressMode.Wrap
            };

            // Per channel, the brighter of source and destination survives in both color and
            // alpha.
            lightMapMaxMax = new BlendState () {
                ColorDestinationBlend = Blend.One,
                ColorBlendFunction = BlendFunction.Max,
                ColorSourceBlend = Blend.One,
                AlphaBlendFunction = BlendFunction.Max,
                AlphaDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.One
            };

            lightMapMinMax = new BlendState () {
                ColorDestinationBlend = Blend.One,
                ColorBlendFunction = BlendFunction.Min,
                ColorSourceBlend = Blend.One,
                AlphaBlendFunction = BlendFunction.Max,
                AlphaDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.One
            };

            // Color adds while alpha uses ReverseSubtract, destination minus source, e.g.
            // destination alpha 0.8 under source alpha 0.3 leaves 0.5.
            lightMapAddSub = new BlendState () {
                ColorDestinationBlend = Blend.One,
                ColorBlendFunction = BlendFunction.Add,
                ColorSourceBlend = Blend.One,
                AlphaBlendFunction = BlendFunction.ReverseSubtract,
                AlphaDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.One
            };

            lightMapAdd = new BlendState () {
                ColorDestinationBlend = Blend.One,
                ColorBlendFunction = BlendFunction.Add,
                ColorSourceBlend = Blend.One,
                AlphaBlendFunction = BlendFunction.Add,
                AlphaDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.One
            };

            lightMapMaxMin = new BlendState () {
                ColorDestinationBlend = Blend.One,
                ColorBlendFunction = BlendFunction.Max,
                ColorSourceBlend = Blend.One,
                AlphaBlendFunction = BlendFunction.Min,
                AlphaDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.One
            };

            lightMapMinMin = new BlendState () {
                ColorDestinationBlend = Blend.One,
                ColorBlendFunction = BlendFunction.Min,
                ColorSourceBlend = Blend.One,
                AlphaBlendFunction = BlendFunction.Min,
                AlphaDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.One
            };

            // Both channels compute destination minus source, darkening what is already drawn by
            // the incoming color.
            blendSubtract = new BlendState () {
                ColorDestinationBlend = Blend.One,
                ColorBlendFunction = BlendFunction.ReverseSubtract,
                ColorSourceBlend = Blend.One,
                AlphaBlendFunction = BlendFunction.ReverseSubtract,
                AlphaDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.One
            };

            // Source factor Zero and destination factor SourceColor give destination times source,
            // e.g. 0.5 gray drawn over 0.5 gray yields 0.25; alpha is combined the same way.
            blendMult = new BlendState () {
                ColorDestinationBlend = Blend.SourceColor,
                ColorBlendFunction = BlendFunction.Add,
                ColorSourceBlend = Blend.Zero,
                AlphaDestinationBlend = Blend.SourceColor,
                AlphaBlendFunction = BlendFunction.Add,
                AlphaSourceBlend = Blend.Zero
            };
        }
    }
}
