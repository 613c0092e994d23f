/*
 * Applies a bloom effect to whatever has already been drawn to the back buffer. Draw copies the
 * back buffer and extracts the parts above a brightness threshold into the caller's render target.
 * It blurs them horizontally into an internal target and vertically back again. It then draws the
 * result, combined with the copy, onto the device's current target. LoadContent must run first: it
 * loads the three effects through the ContentManager service and sizes both internal targets to
 * the back buffer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ViewSpace.Bloom
{
    /// <summary>
    /// Makes bright parts of the drawn scene glow: the back buffer is copied, its bright parts are
    /// drawn into the given render target, blurred across and down, and drawn back over the
    /// scene. Does nothing while not Visible.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        /// <summary>
        /// One centre sample plus seven pairs placed symmetrically around it.
        /// </summary>
        private const int SampleCount = 15;

        private SpriteBatch SpriteBatch;
        private Effect BloomExtractEffect;
        private Effect BloomCombineEffect;
        private Effect GaussianBlurEffect;
        private ResolveTexture2D ResolveTarget;
        private RenderTarget2D BlurTarget;

        public BloomSettings Settings { get; set; }

        public BloomComponent(Game game) : base(game)
        {
            // Starts with the first preset; Draw reads Settings afresh each time.
            Settings = BloomSettings.PresetSettings[0];
        }

        public void LoadContent(Game game, GraphicsDevice device)
        {
            var content = (ContentManager)game.Services.GetService(typeof(ContentManager));
            SpriteBatch = new SpriteBatch(device);
            BloomExtractEffect = content.Load<Effect>(@"Effects\BloomExtract");
            BloomCombineEffect = content.Load<Effect>(@"Effects\BloomCombine");
            GaussianBlurEffect = content.Load<Effect>(@"Effects\GaussianBlur");

            PresentationParameters pp = device.PresentationParameters;
            ResolveTarget = new ResolveTexture2D(device, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat);
            BlurTarget = new RenderTarget2D(device, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat);
        }

        public void Draw(GameTime gameTime, GraphicsDevice device, RenderTarget2D renderTarget)
        {
            if (!Visible)
                return;

            // A copy of the finished scene. It is the source for extraction and, as texture 1, the
            // base image in the combine pass.
            device.ResolveBackBuffer(ResolveTarget);

            BloomExtractEffect.Parameters["BloomThreshold"].SetValue(Settings.BloomThreshold);
            DrawFullscreenQuad(device, ResolveTarget, renderTarget, BloomExtractEffect);

            // A separable blur: the first pass steps one texel across the width, the second one
            // texel down the height, ending back in renderTarget.
            SetBlurEffectParameters(1.0f / renderTarget.Width, 0);
            DrawFullscreenQuad(device, renderTarget.GetTexture(), BlurTarget, GaussianBlurEffect);
            SetBlurEffectParameters(0, 1.0f / renderTarget.Height);
            DrawFullscreenQuad(device, BlurTarget.GetTexture(), renderTarget, GaussianBlurEffect);

            EffectParameterCollection parameters = BloomCombineEffect.Parameters;
            parameters["BloomIntensity"].SetValue(Settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(Settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(Settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(Settings.BaseSaturation);
            // The combine effect reads the scene from sampler 1, while SpriteBatch supplies the
            // blurred bloom as texture 0.
            device.Textures[1] = ResolveTarget;
            // No target is set for this pass, so it writes to the current one at viewport size.
            DrawFullscreenQuad(device, renderTarget.GetTexture(), device.Viewport.Width, device.Viewport.Height, BloomCombineEffect);
        }

        private void DrawFullscreenQuad(GraphicsDevice device, Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            device.SetRenderTarget(0, renderTarget);
            DrawFullscreenQuad(device, texture, renderTarget.Width, renderTarget.Height, effect);
            device.SetRenderTarget(0, (RenderTarget2D)null);
        }

        private void DrawFullscreenQuad(GraphicsDevice device, Texture2D texture, int width, int height, Effect effect)
        {
            // Blending is off, so the output replaces the target. Immediate mode makes the sprite
            // draw happen while the effect pass is active, so its shader processes the quad.
            SpriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
            SpriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);
            SpriteBatch.End();
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }

        /// <summary>
        /// Gaussian weights for a blur along (dx, dy): the centre sample and pairs of samples on
        /// both sides, weights summing to one.
        /// </summary>
        private void SetBlurEffectParameters(float dx, float dy)
        {
            var sampleWeights = new float[SampleCount];
            var sampleOffsets = new Vector2[SampleCount];
            sampleWeights[0] = ComputeGaussian(0);
            float totalWeights = sampleWeights[0];
            // Pair i gets weight G(i+1) at offsets ±(2i+1.5) texels: 1.5, 3.5 and so on up to 13.5
            // for i = 6.
            for (int i = 0; i < SampleCount / 2; i++)
            {
                float weight = ComputeGaussian(i + 1);
                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;
                totalWeights += weight * 2;
                Vector2 delta = new Vector2(dx, dy) * (i * 2 + 1.5f);
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }
            // Dividing by the total makes the weights sum to one, so the blur keeps overall
            // brightness.
            for (int i = 0; i < SampleCount; i++)
                sampleWeights[i] /= totalWeights;

            GaussianBlurEffect.Parameters["SampleWeights"].SetValue(sampleWeights);
            GaussianBlurEffect.Parameters["SampleOffsets"].SetValue(sampleOffsets);
        }

        private float ComputeGaussian(float n)
        {
            float theta = Settings.BlurAmount;
            // BlurAmount acts as the spread, and n is the pair index, not the texel offset. The
            // leading factor cancels in the normalisation, so only the exponential shape matters.
            // E.g. with BlurAmount 4, n = 1 weighs exp(-1/32) ≈ 0.97 of the centre.
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) * Math.Exp(-(n * n) / (2 * theta * theta)));
        }
    }
}
