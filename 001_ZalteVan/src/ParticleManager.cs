using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ZalteVan.Application;
using ZalteVan.ViewSpace.Cameras;


namespace ZalteVan
{
    /// <summary>
    /// The Particle manager is initialized with our game graphics device. We references it
    /// here, so we don't need to keep passing it to all the various methods which need to
    /// be able to load textures.
    /// </summary>
    /// <remarks>
    /// This version show a way to manage multiiple explosions on the screen at once.
    /// </remarks>
    [Serializable]
    public class ParticleManager
    {
        // This reference to the graphics device is initialized in the
        // ParticleManager's Initialize method.
        // The graphics device is used to do all the rendering for our
        // particles. 
        private GraphicsDevice device;

        // Create a reference array to hold all the desired instances of
        // the ExplosionParticle class.
        private ExplosionParticle[] explosionParticleList;

        // Some variables for incrementing the index in our reference array.
        private int explosionParticleIndex;

        // I added a reference to our game object so that we can access the
        // GameServices like the GraphicsDevice. This make it easier to
        // reference the various objects we need.
        [NonSerialized]
        private Application.ZalteVan Game;


        /// <summary>
        /// The Constructor for the ParticleManager instantiates the array for the desired
        /// explosions and keeps a reference to the game.
        /// </summary>
        public ParticleManager(Application.ZalteVan game)
        {
            this.explosionParticleList = new ExplosionParticle[100];
            this.explosionParticleIndex = 0;

            this.Game = game;
        }

         /// <summary>
        /// The ParticleManager Initialize method saves a reference
        /// to the graphics device.
        /// </summary>
        public void Initialize(GraphicsDevice _device)
        {
            this.device = _device;
        }

        /// <summary>
        /// This function adds a new particle to the particle array. First we
        /// check to see if we have run out of slots; if so, we start over at
        /// the beginning of the array. Next we make calls to initialize the
        /// instance, load its content and call any class methods with
        /// dependencies on our instance properties. Finally, we add the new
        /// instance to our array of particle instances.
        /// </summary>
        public bool AddParticle(GameTime gameTime, Vector3 position)
        {
            var content = Game.Services.GetService(typeof(ContentManager)) as ContentManager;

            position.Y += 1;

            if (explosionParticleIndex >= this.explosionParticleList.Length)
            {
                explosionParticleIndex = 0;
            }

            ExplosionParticle tempParticle = new ExplosionParticle();
            tempParticle.Initialize();
            tempParticle.LoadContent(this.device, content);
            tempParticle.CreateExplosionVertices(position, (float)gameTime.TotalGameTime.TotalMilliseconds);

            this.explosionParticleList[explosionParticleIndex] = tempParticle;
            explosionParticleIndex++;
            
            return true;
        }

        /// <summary>
        /// The ParticleManager Draw draws all the particles registered in the
        /// array of particle instances.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            var spriteBatch = Game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;
            var camera = Game.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;

            foreach (ExplosionParticle ep in this.explosionParticleList)
            {
                if (ep == null)
                {
                    return;
                }

                ep.Draw(gameTime, this.device, spriteBatch, camera);
            }
        }
    }
}
