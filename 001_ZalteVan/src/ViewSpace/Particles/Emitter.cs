/*
 * Builds and draws one particle explosion at a map position, with each particle stored as six
 * vertices sent to a shader effect in one draw call per pass. Initialize must run before Draw: it
 * seeds the random source, loads the texture and effect through static per-name caches shared by
 * all emitters, and builds the vertex array, and Draw does nothing until that array exists. Ageing
 * runs on game time: IsExpired compares the birth time passed to Initialize with total game
 * milliseconds, and Draw passes that same clock to the effect as xTime.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ModelSpace.Map.Coordinates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

namespace ZalteVan.ViewSpace.Particles
{
    [System.ComponentModel.Localizable(false)]
    public class Emitter
    {
        #region Effect parameters

        /// <summary>
        /// These defaults are always replaced, because the only constructor assigns every one of
        /// them.
        /// </summary>
        readonly string TextureName = "explosion";
        readonly string EffectName = "explosionEffect";
        readonly int NumberParticles = 20;
        readonly float MaximumAge = 1000;
        readonly float Size = 5;

        #endregion

        public string Name { get; private set; }
        public bool ForceExpire { get; set; }
        /// <summary>
        /// Supplied by a caller to give each particle's starting velocity; when none is given, a
        /// random unit vector is used.
        /// </summary>
        public delegate void VelocityCalculator(out float x, out float y, out float z);
        public Blend SourceBlendMode { get; set; }
        public Blend DestinationBlendMode { get; set; }
        public BlendFunction BlendFunction { get; set; }

        private VelocityCalculator VelocityCalculatorHandler;
        public MapCoord mapPos { get; private set; }
        private float BirthTime;

        /// <summary>
        /// When set, IsExpired returns false regardless of age unless ForceExpire is also set.
        /// </summary>
        public bool Unexpiring { get; set; }

        /// <summary>
        /// Static caches shared by every emitter and keyed only by asset name, so each texture or
        /// effect is loaded once and the first ContentManager to load a name supplies it to all
        /// later emitters.
        /// </summary>
        static Dictionary<string, Texture2D> _textureDictionary;
        static Dictionary<string, Effect> _effectDictionary;

        private Texture2D MyTexture;
        private VertexParticle[] ExplosionVertices;
        private VertexDeclaration MyVertexDeclaration;
        private Effect ExpEffect;
        private Random Rand;

        public Emitter(string name,
                                string texture, 
                                MapCoord mapCoord, 
                                string effect,
                                int numberParticles,
                                float maximumAge,
                                VelocityCalculator velocityCalculator,
                                float size)
        {
            Name = name;
            TextureName = texture;
            mapPos = mapCoord;
            // A null calculator falls back to the random default, which uses Rand and so works
            // only once Initialize has created it.
            VelocityCalculatorHandler = velocityCalculator ?? DefaultVelocityCalculator;
            EffectName = effect;
            NumberParticles = numberParticles;
            MaximumAge = maximumAge;
            Size = size;

            SourceBlendMode = Blend.SourceAlpha;
            DestinationBlendMode = Blend.InverseSourceAlpha;
            BlendFunction = BlendFunction.Add;

            if (_textureDictionary == null)
                _textureDictionary = new Dictionary<string, Texture2D>();

            if (_effectDictionary == null)
                _effectDictionary = new Dictionary<string, Effect>();
        }

        private void DefaultVelocityCalculator(out float x, out float y, out float z)
        {
            // Each component is drawn from [-0.5, 0.5) and the vector is then scaled to length 1,
            // giving a random direction at fixed speed.
            Vector3 velocity = new Vector3(
                (float)(Rand.NextDouble() - .5f),
                (float)(Rand.NextDouble() - .5f),
                (float)(Rand.NextDouble() - .5f));

            velocity.Normalize();

            x = velocity.X;
            y = velocity.Y;
            z = velocity.Z;
        }

        /// <summary>
        /// Returns true when the explosion is over.
        /// </summary>
        public bool IsExpired(GameTime gameTime)
        {
            // ForceExpire wins over everything; Unexpiring or a non-positive MaximumAge means the
            // emitter never expires by age.
            if (ForceExpire) return true;
            if(Unexpiring || MaximumAge <= 0)
                return false;
            // For example, a birth at 5000 ms with MaximumAge 1000 expires once total game time
            // passes 6000 ms.
            return BirthTime + MaximumAge < gameTime.TotalGameTime.TotalMilliseconds;
        }

        public void Initialize(GraphicsDevice device, ContentManager Content, Vector3 startingPos, float time)
        {
            // Rand must exist before CreateVertices, since the default velocity calculator and the
            // end-velocity roll both use it.
            Rand = new Random();
            LoadContent(device, Content);
            CreateVertices(startingPos, time);
        }

        private void LoadContent(GraphicsDevice device, ContentManager Content)
        {
            Texture2D t;
            if (_textureDictionary.TryGetValue(TextureName, out t))
            {
                MyTexture = t;
            }
            else
            {
                MyTexture = Content.Load<Texture2D>(TextureName);
                _textureDictionary[TextureName] = MyTexture;
            }

            Effect e;
            if (_effectDictionary.TryGetValue(EffectName, out e))
            {
                ExpEffect = e;
            }
            else
            {
                ExpEffect = Content.Load<Effect>(EffectName);
                _effectDictionary[EffectName] = ExpEffect;
            }

            // A new vertex declaration is made for each emitter even when the texture and effect
            // come from the cache.
            MyVertexDeclaration = new VertexDeclaration(device, VertexParticle.VertexElements);
        }

        private void CreateVertices(Vector3 startingPos, float time)
        {
            // Six vertices per particle form two triangles; for example 20 particles give 120
            // vertices and Draw renders 40 triangles.
            ExplosionVertices = new VertexParticle[NumberParticles * 6];

            BirthTime = time;
            int i = 0;
            for (int p = 0; p < NumberParticles; p++)
            {
                float x, y, z;
                VelocityCalculatorHandler(out x, out y, out z);
                Vector3 velocity = new Vector3(x, y, z);

                // endVelocity lies in (-1, 1] because NextDouble returns values in [0, 1).
                float endVelocity = 1.0f - 2.0f * (float)Rand.NextDouble();

                // All six vertices share the start position, velocity and end velocity; only the
                // corner values in the first two TexCoord components differ, (1,1),(0,0),(1,0) and
                // (1,1),(0,1),(0,0), while the last two carry birth time and maximum age.
                ExplosionVertices[i++] = new VertexParticle(
                    startingPos,
                    new Vector4(1, 1, BirthTime, MaximumAge),
                    new Vector4(velocity, endVelocity));

                ExplosionVertices[i++] = new VertexParticle(
                    startingPos,
                    new Vector4(0, 0, BirthTime, MaximumAge),
                    new Vector4(velocity, endVelocity));

                ExplosionVertices[i++] = new VertexParticle(
                    startingPos,
                    new Vector4(1, 0, BirthTime, MaximumAge),
                    new Vector4(velocity, endVelocity));

                ExplosionVertices[i++] = new VertexParticle(
                    startingPos,
                    new Vector4(1, 1, BirthTime, MaximumAge),
                    new Vector4(velocity, endVelocity));

                ExplosionVertices[i++] = new VertexParticle(
                    startingPos,
                    new Vector4(0, 1, BirthTime, MaximumAge),
                    new Vector4(velocity, endVelocity));

                ExplosionVertices[i++] = new VertexParticle(
                    startingPos,
                    new Vector4(0, 0, BirthTime, MaximumAge),
                    new Vector4(velocity, endVelocity));
            }
        }


        public void Draw(GameTime gameTime, GraphicsDevice device, SpriteBatch spriteBatch, QuakeCamera fpsCam)
        {
            if (ExplosionVertices != null)
            {
                ExpEffect.CurrentTechnique = ExpEffect.Techniques["Explosion"];

                ExpEffect.Parameters["xWorld"].SetValue(Matrix.Identity);
                ExpEffect.Parameters["xProjection"].SetValue(fpsCam.ProjectionMatrix);
                ExpEffect.Parameters["xView"].SetValue(fpsCam.ViewMatrix);
                ExpEffect.Parameters["xCamPos"].SetValue(fpsCam.Position);
                ExpEffect.Parameters["xExplosionTexture"].SetValue(MyTexture);
                ExpEffect.Parameters["xCamUp"].SetValue(fpsCam.UpVector);
                ExpEffect.Parameters["xTime"].SetValue((float)gameTime.TotalGameTime.TotalMilliseconds);
                ExpEffect.Parameters["xSize"].SetValue(Size);

                device.RenderState.AlphaBlendEnable = true;

                device.RenderState.SourceBlend = SourceBlendMode;
                device.RenderState.DestinationBlend = DestinationBlendMode;
                // Depth writes are turned off while drawing so transparent particles do not hide
                // one another through the depth buffer, and are switched back on afterwards.
                device.RenderState.DepthBufferWriteEnable = false;
                device.RenderState.BlendFunction = BlendFunction;

                ExpEffect.Begin();
                foreach (EffectPass pass in ExpEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    device.VertexDeclaration = MyVertexDeclaration;
                    device.DrawUserPrimitives<VertexParticle>(PrimitiveType.TriangleList, ExplosionVertices, 0, ExplosionVertices.Length / 3);

                    pass.End();
                }
                ExpEffect.End();

                
                // States are reset to fixed values, not to what they were before Draw, so later
                // drawing sees alpha blending off with SourceColor and One as blend factors.
                device.RenderState.DepthBufferWriteEnable = true;
                device.RenderState.BlendFunction = BlendFunction.Add;
                
                device.RenderState.AlphaBlendEnable = false;
                device.RenderState.SourceBlend = Blend.SourceColor;
                device.RenderState.DestinationBlend = Blend.One;
            }
        }

    }
}
