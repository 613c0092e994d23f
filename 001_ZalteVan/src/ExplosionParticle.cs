/*
 * Runs one explosion through a particle Emitter that adds its colour onto the screen (destination
 * blend One). Initialize creates the Emitter, so it must run before CreateExplosionVertices or
 * Draw. LoadContent stores the device and content manager that CreateExplosionVertices passes on
 * when it starts a burst at a position and time. Draw just forwards to the emitter together with
 * the camera.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Particles;

namespace ZalteVan
{
    /// <summary>
    /// One explosion for the ParticleManager: 80 particles flying out from a point for a
    /// second, made and drawn by an Emitter.
    /// </summary>
    public class ExplosionParticle
    {
        private Emitter Emitter;
        private GraphicsDevice Device;
        private ContentManager Content;

        public void Initialize()
        {
            Emitter = new Emitter("Explosion", "Particles/explosion", new MapCoord(), "Particles/explosionEffect", 80, 1000, null, 0.5f)
                      {
                          DestinationBlendMode = Blend.One
                      };
        }

        public void LoadContent(GraphicsDevice device, ContentManager content)
        {
            Device = device;
            Content = content;
        }

        public void CreateExplosionVertices(Vector3 position, float time)
        {
            Emitter.Initialize(Device, Content, position, time);
        }

        public void Draw(GameTime gameTime, GraphicsDevice device, SpriteBatch spriteBatch, QuakeCamera camera)
        {
            Emitter.Draw(gameTime, device, spriteBatch, camera);
        }
    }
}
