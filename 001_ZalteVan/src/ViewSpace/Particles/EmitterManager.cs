/*
 * Keeps the live particle emitters and drives their lifetime. AddParticle first drops expired
 * emitters, then initializes the new emitter with the graphics device, the ContentManager from
 * game services, its position and the current total game time in milliseconds, and appends it.
 * Draw prunes again, then draws a snapshot of the list with the sprite batch and camera from game
 * services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.Application;
using ZalteVan.ViewSpace.Cameras;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace ZalteVan.ViewSpace.Particles
{
    [Serializable]
    public class EmitterManager
    {
        /// <summary>
        /// NonSerialized means this is null after deserialization, and AddParticle and Draw both
        /// use Game.Services.
        /// </summary>
        [NonSerialized]
        private ZalteVan.Application.ZalteVan Game;
        readonly GraphicsDevice Device;
        readonly List<Emitter> m_EmitterList;

        public List<Emitter> EmitterList
        {
            get { return m_EmitterList; }
        }

        public EmitterManager(ZalteVan.Application.ZalteVan _game, GraphicsDevice _device)
        {
            m_EmitterList = new List<Emitter>();
            Game = _game;
            Device = _device;
        }
        public void Clear()
        {
            EmitterList.Clear();
        }
        public System.Collections.Generic.IEnumerator<Emitter> GetEnumerator()
        {
            return EmitterList.GetEnumerator();
        }

        public IEnumerable<Emitter> GetEnumerable()
        {
            return EmitterList;
        }

        // Add a new particle to the set.
        static Object lockingObject = new Object();
        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool AddParticle(GameTime gameTime, Vector3 position, Emitter emitter)
        {
            ExpireEmitters(gameTime);

            // Make sure the emitter has ContentManager and Device
            var content = Game.Services.GetService(typeof(ContentManager)) as ContentManager;
            emitter.Initialize( Device, content, position, (float)gameTime.TotalGameTime.TotalMilliseconds );
            
            EmitterList.Add(emitter);
            return true;
        }

        public void ExpireEmitters(GameTime gameTime)
        {
            // Walks backward so that RemoveAt does not shift an unvisited emitter into the index
            // just checked.
            for (int i = EmitterList.Count - 1; i >= 0; i--)
            {
                if ( EmitterList[i].IsExpired( gameTime) )
                {
                    EmitterList.RemoveAt(i);
                }
            }
        }

        public void Remove(Predicate<Emitter> criteria)
        {
            m_EmitterList.RemoveAll(criteria);
        }

        public bool HasEmitter(Predicate<Emitter> criteria)
        {
            return EmitterList.Any(e => criteria.Invoke(e));
        }
        
        public void Draw(GameTime gameTime)
        {
            ExpireEmitters(gameTime);
            var renderBatch = Game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;
            var fpsCamera = Game.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
            Emitter[] lst;
            lock (lockingObject)
                lst = EmitterList.ToArray();

            foreach (var emitter in lst)
                emitter.Draw(gameTime, Device, renderBatch, fpsCamera);
        }
    }
}
