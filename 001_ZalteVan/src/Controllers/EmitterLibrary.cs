/*
 * Spawns particle effects on the hex map for game events: rallies, card and caps notices, attack
 * hits and misses, artillery, and tracer lines between two points. Each public method builds one
 * or more Emitter objects from the shared EmitterSettings, works out a world position by shifting
 * the given coordinate within its tile, and hands each emitter to the shared EmitterManager.
 * Initialize must run before any other call, because every effect method reads the manager, map
 * measure and settings it stores. Velocity callbacks come from this class or from a TargetVelocity
 * aimed between two points, and mortar tracers take their heights from Parabola.
 */
using System;
using Microsoft.Xna.Framework;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.ModelSpace;
using ZalteVan.ViewSpace.Particles;

namespace ZalteVan.Controllers
{
    public static class EmitterLibrary
    {
        /// <summary>
        /// Shared random source for StarVelocityCalculator and RandomOffsetInHex;
        /// UpVelocityCalculator draws from FluffyRandGen instead.
        /// </summary>
        private static readonly Random _Rand = new Random();
        /// <summary>
        /// Set only by Initialize; every effect method adds its emitters here.
        /// </summary>
        public static EmitterManager EmitterManager { get; private set; }
        public static HexMapMeasure MapMeasure { get; private set; }
        /// <summary>
        /// Captured once from SceneEmitterRefresh.Settings in Initialize; if that property is later
        /// pointed at a different object, this field keeps the old one until Initialize runs again.
        /// </summary>
        private static EmitterSettings Settings;

        #region Initialize
        /// <summary>
        /// Must be called before any effect method, since until then the manager, map measure and
        /// settings hold their default values.
        /// </summary>
        public static void Initialize(EmitterManager emitterManager, HexMapMeasure mapMeasure)
        {
            EmitterManager = emitterManager;
            MapMeasure = mapMeasure;
            Settings = SceneEmitterRefresh.Settings;
        } 

        #endregion

        #region Rallied
        /// <summary>
        /// Places one star burst per rally; the emitter is keyed to the map coord, while its spawn
        /// point is shifted by half the tile width and height and then lowered by 0.5.
        /// </summary>
        public static void RallySucceeds(GameTime gameTime, MapCoord coord)
        {

            Emitter emitter = new Emitter("RallyStars", Settings.RallyName, coord, "Particles//starEffect", Settings.RallyNumber, Settings.RallyMaxAge, StarVelocityCalculator, Settings.RallySize);
            // Half-tile offset in texture terms converted to a world coordinate; for a 64 by 56
            // tile this is 32 and 28 before conversion.
            WorldCoord offset = new TexCoord(MapMeasure.HexTileWidth / 2, MapMeasure.HexTileHeight / 2);
            // Height is cleared so the offset only moves the effect sideways and the vertical
            // placement comes from the -0.5 term below.
            offset.y = 0;
            // coord is converted to a world coordinate for the addition; the -0.5 puts the spawn
            // point below that coordinate's height.
            WorldCoord place = coord + new WorldCoord(0, -0.5f, 0) + offset;
            EmitterManager.AddParticle(gameTime, place, emitter);
        }
        #endregion

        #region Shows Deal Cards
        public static void CardTarget(GameTime gameTime, WorldCoord worldCoord)
        {

            // Same placement as RallySucceeds, but the input is already a world coordinate: the
            // emitter gets it cast to a map coord, while the spawn point keeps the exact world
            // position plus the half-tile offset.
            Emitter emitter = new Emitter("CardTarget", Settings.CardName, (MapCoord)worldCoord, "Particles//starEffect", Settings.CardNumber, Settings.CardMaxAge, StarVelocityCalculator, Settings.CardSize);
            WorldCoord offset = new TexCoord(MapMeasure.HexTileWidth / 2, MapMeasure.HexTileHeight / 2);
            offset.y = 0;
            WorldCoord place = worldCoord + new WorldCoord(0, -0.5f, 0) + offset;
            EmitterManager.AddParticle(gameTime, place, emitter);
        } 
        #endregion

        #region Notifies Receiving Caps
        public static void CapsBonus(GameTime gameTime, WorldCoord worldCoord)
        {
            // Identical to CardTarget apart from the caps settings, so both effects land at the
            // same spot for the same input.
            Emitter emitter = new Emitter("CapsBonus", Settings.CapsName, (MapCoord)worldCoord, "Particles//starEffect", Settings.CapsNumber, Settings.CapsMaxAge, StarVelocityCalculator, Settings.CapsSize);
            WorldCoord offset = new TexCoord(MapMeasure.HexTileWidth / 2, MapMeasure.HexTileHeight / 2);
            offset.y = 0;
            WorldCoord place = worldCoord + new WorldCoord(0, -0.5f, 0) + offset;
            EmitterManager.AddParticle(gameTime, place, emitter);
        } 
        #endregion

        /// <summary>
        /// Velocity callback for the star effects that returns a unit-length, nearly flat
        /// direction: x and z are drawn from -1.75 to 1.75 and y only from -0.05 to 0.05 before
        /// normalizing, so draws 0.9, 0.5, 0.1 give (1.4, 0, -1.4), which normalizes to about
        /// (0.707, 0, -0.707).
        /// </summary>
        private static void StarVelocityCalculator(out float x, out float y, out float z)
        {
            Vector3 start = new Vector3((float)(_Rand.NextDouble() - 0.5) * 3.5f, (float)(_Rand.NextDouble() - 0.5) * 0.1f, (float)(_Rand.NextDouble() - 0.5) * 3.5f);
            start.Normalize();
            x = start.X;
            y = start.Y;
            z = start.Z;
        }

        #region Generic Attack Handlers
        /// <summary>
        /// Five passes, each adding a dirt and a smoke emitter; placement is the same on every
        /// pass, and both emitters are handed the random UpVelocityCalculator callback.
        /// </summary>
        public static void GenericAttackMiss(GameTime gameTime, MapCoord coord)
        {
            for (int i = 0; i < 5; ++i)
            {
                Emitter dirt = new Emitter("FlyingDirt", Settings.MissDirtName, coord, "Particles//dirtEffect", Settings.MissDirtNumber, Settings.MissDirtMaxAge, UpVelocityCalculator, Settings.MissDirtSize);
                // Half the hex size from WorldCoord.GetHexSizeInWorldCoord, with height cleared,
                // rather than the TexCoord conversion used by the other handlers.
                WorldCoord offset = WorldCoord.GetHexSizeInWorldCoord() * 0.5f;
                offset.y = 0;
                WorldCoord location = coord + offset;
                // Lifts the dirt spawn point by the configured dirt size.
                location += new WorldCoord(0, Settings.MissDirtSize, 0);
                EmitterManager.AddParticle(gameTime, location, dirt);

                // Particle count 90 and size 7.5 are fixed here rather than read from the
                // settings; the smoke starts 1.5 above the same horizontal point as the dirt.
                Emitter smoke = new Emitter("DarkSmoke", Settings.MissSmoke, coord, "Particles//darkSmokeEffect", 90, Settings.MissSmokeMaxAge, UpVelocityCalculator, 7.5f);
                offset = WorldCoord.GetHexSizeInWorldCoord() * 0.5f;
                offset.y = 0;
                WorldCoord place = coord + offset;
                place += new WorldCoord(0, 1.5f, 0);
                EmitterManager.AddParticle(gameTime, place, smoke);
            }
        }

        /// <summary>
        /// A hit is five pairs of low dirt and raised explosions, each at its own random spot in
        /// the tile, followed by five smoke emitters; all of these emitters get a null velocity
        /// callback.
        /// </summary>
        public static void GenericAttackHit(GameTime gameTime, MapCoord coord)
        {
            for (int i = 0; i < 5; ++i)
            {
                Emitter dirt = new Emitter("FlyingDirt", Settings.HitDirtName, coord, "Particles//dirtEffect", Settings.HitDirtNumber, Settings.HitDirtMaxAge, null, Settings.HitDirtSize);
                WorldCoord offset = RandomOffsetInHex;
                offset.y = 0;
                WorldCoord location = coord + new WorldCoord(0, -0.5f, 0) + offset;
                EmitterManager.AddParticle(gameTime, location, dirt);

                Emitter explosion = new Emitter("Explosion", Settings.HitExplosionName, coord, "Particles//explosionEffect", Settings.HitExplosionNumber, Settings.HitExplosionMaxAge, null, Settings.HitExplosionSize);
                offset = RandomOffsetInHex;
                offset.y = 0;
                WorldCoord place = coord + new WorldCoord(0, 0.5f, 0) + offset;
                // With destination blend One the explosion's colour is added on top of what is
                // already drawn, so overlapping bursts brighten rather than cover each other.
                explosion.DestinationBlendMode = Microsoft.Xna.Framework.Graphics.Blend.One;
                EmitterManager.AddParticle(gameTime, place, explosion);
            }
            // Smoke is added in a second loop, after all dirt and explosions.
            for (int i = 0; i < 5; ++i)
            {
                Emitter smoke = new Emitter("DarkSmoke", Settings.HitSmokeName, coord, "Particles//darkSmokeEffect", Settings.HitSmokeNumber, Settings.HitSmokeMaxAge, null, Settings.HitSmokeSize);
                WorldCoord offset = RandomOffsetInHex;
                offset.y = 0;
                // The zero vector leaves smoke at the coordinate's own height, between the dirt at
                // -0.5 and the explosions at +0.5.
                WorldCoord place = coord + new WorldCoord(0, 0, 0) + offset;
                EmitterManager.AddParticle(gameTime, place, smoke);
            }
        }

        /// <summary>
        /// Same layering as GenericAttackHit scaled up: 25 dirt and explosion pairs, then 50 smoke
        /// emitters.
        /// </summary>
        public static void ArtilleryStrike(GameTime gameTime, MapCoord coord)
        {
            for (int i = 0; i < 25; ++i)
            {
                Emitter dirt = new Emitter("FlyingDirt", Settings.HitDirtName, coord, "Particles//dirtEffect", Settings.HitDirtNumber, Settings.HitDirtMaxAge, null, Settings.HitDirtSize);
                WorldCoord offset = RandomOffsetInHex;
                offset.y = 0;
                WorldCoord location = coord + new WorldCoord(0, -0.5f, 0) + offset;
                EmitterManager.AddParticle(gameTime, location, dirt);

                Emitter explosion = new Emitter("Explosion", Settings.HitExplosionName, coord, "Particles//explosionEffect", Settings.HitExplosionNumber, Settings.HitExplosionMaxAge, null, Settings.HitExplosionSize);
                offset = RandomOffsetInHex;
                offset.y = 0;
                WorldCoord place = coord + new WorldCoord(0, 0.5f, 0) + offset;
                explosion.DestinationBlendMode = Microsoft.Xna.Framework.Graphics.Blend.One;
                EmitterManager.AddParticle(gameTime, place, explosion);
            }
            for (int i = 0; i < 50; ++i)
            {
                Emitter smoke = new Emitter("DarkSmoke", Settings.HitSmokeName, coord, "Particles//darkSmokeEffect", Settings.HitSmokeNumber, Settings.HitSmokeMaxAge, null, Settings.HitSmokeSize);
                WorldCoord offset = RandomOffsetInHex;
                offset.y = 0;
                WorldCoord place = coord + new WorldCoord(0, 0, 0) + offset;
                EmitterManager.AddParticle(gameTime, place, smoke);
            }

        }
        #endregion

        #region Small Arms Handlers
        /// <summary>
        /// Twelve dirt emitters with a fixed size of 0.5 scattered over the tile, with no smoke or
        /// explosion.
        /// </summary>
        public static void SmallArmsAttackMiss(GameTime gameTime, MapCoord coord)
        {
            for (int i = 0; i < 12; ++i)
            {
                Emitter dirt = new Emitter("FlyingDirt", Settings.MissDirtName, coord, "Particles//dirtEffect", Settings.MissDirtNumber, Settings.MissDirtMaxAge, null, 0.5f);
                WorldCoord offset = RandomOffsetInHex;
                offset.y = 0;
                WorldCoord location = coord + new WorldCoord(0, -0.5f, 0) + offset;
                EmitterManager.AddParticle(gameTime, location, dirt);
            }
        }

        /// <summary>
        /// Random point in the tile's bounding rectangle in texture units: (r*2-1)*(w/2)+w/2
        /// reduces to r*w, so with width 64 a draw of 0.25 gives 16. Each read draws fresh numbers,
        /// so every caller gets a new spot.
        /// </summary>
        private static WorldCoord RandomOffsetInHex
        {
            get
            {
                WorldCoord offset = new TexCoord(
                    (float)((_Rand.NextDouble() * 2 - 1) * (MapMeasure.HexTileWidth / 2) + MapMeasure.HexTileWidth / 2),
                    (float)((_Rand.NextDouble() * 2 - 1) * (MapMeasure.HexTileHeight / 2) + MapMeasure.HexTileHeight / 2));
                return offset;
            }
        }

        /// <summary>
        /// Two dirt and explosion pairs with no smoke, the smallest of the hit effects.
        /// </summary>
        public static void SmallArmsAttackHit(GameTime gameTime, MapCoord coord)
        {
            for (int i = 0; i < 2; ++i)
            {
                Emitter dirt = new Emitter("FlyingDirt", Settings.HitDirtName, coord, "Particles//dirtEffect", Settings.HitDirtNumber, Settings.HitDirtMaxAge, null, Settings.HitDirtSize);
                WorldCoord offset = RandomOffsetInHex;
                offset.y = 0;
                WorldCoord location = coord + new WorldCoord(0, -0.5f, 0) + offset;
                EmitterManager.AddParticle(gameTime, location, dirt);

                Emitter explosion = new Emitter("Explosion", Settings.HitExplosionName, coord, "Particles//explosionEffect", Settings.HitExplosionNumber, Settings.HitExplosionMaxAge, null, Settings.HitExplosionSize);
                offset = RandomOffsetInHex;
                offset.y = 0;
                WorldCoord place = coord + new WorldCoord(0, 0.5f, 0) + offset;
                explosion.DestinationBlendMode = Microsoft.Xna.Framework.Graphics.Blend.One;
                EmitterManager.AddParticle(gameTime, place, explosion);
            }
        }
        #endregion

        #region Tracers
        /// <summary>
        /// The three public tracer variants differ only in how many fire and puff emitters they
        /// take from the settings.
        /// </summary>
        public static void GenericTracer(GameTime gameTime, WorldCoord fromWorld, WorldCoord toWorld)
        {
            GenericTracer(gameTime, fromWorld, toWorld, Settings.GenericTracerNoExplosions, Settings.GenericTracerNoPuffs);
        }

        public static void SmallArmsTracer(GameTime gameTime, WorldCoord fromWorld, WorldCoord toWorld)
        {
            GenericTracer(gameTime, fromWorld, toWorld, Settings.SmallArmsTracerNoExplosions, Settings.SmallArmsTracerNoPuffs);
        }

        public static void LargeArmsTracer(GameTime gameTime, WorldCoord fromWorld, WorldCoord toWorld)
        {
            GenericTracer(gameTime, fromWorld, toWorld, Settings.LargeArmsTracerNoExplosions, Settings.LargeArmsTracerNoPuffs);
        }

        /// <summary>
        /// Builds three groups aimed from fromWorld toward toWorld plus a half-tile offset: fire
        /// and dark smoke that start at fromWorld and get their velocity from a TargetVelocity,
        /// then light smoke placed at random points along the line. A count of zero skips its
        /// group.
        /// </summary>
        private static void GenericTracer(GameTime gameTime, WorldCoord fromWorld, WorldCoord toWorld, int noExplosions, int noPuffs)
        {
            WorldCoord offset = new TexCoord(MapMeasure.HexTileWidth / 2, MapMeasure.HexTileHeight / 2);
            offset.y = 0;
            for (int i = 0; i < noExplosions; ++i)
            {
                // A new TargetVelocity per emitter gives each its own jittered aim point and
                // lifetime; speed 1.5 with length factor 1 aims over the full distance.
                TargetVelocity targetVelocity = new TargetVelocity(MapMeasure, fromWorld, toWorld, 1.5f, 1.0f);
                // MaxAge is read once here, and each read of that property returns a freshly
                // randomized lifetime.
                Emitter fire = new Emitter("Explosion", Settings.TracerFireName, (MapCoord)fromWorld, "Particles//tracerEffect", Settings.TracerFireNumber, targetVelocity.MaxAge, targetVelocity.Calculator, 0.5f);
                WorldCoord place = fromWorld;
                fire.DestinationBlendMode = Microsoft.Xna.Framework.Graphics.Blend.One;
                EmitterManager.AddParticle(gameTime, place, fire);
            }
            for (int i = 0; i < noPuffs; ++i)
            {
                // A random length factor scales the velocity so puffs drift only part of the way,
                // at speed 0.75, slower than the fire.
                TargetVelocity targetVelocity = new TargetVelocity(MapMeasure, fromWorld, toWorld, 0.75f, FluffyRandGen.NextFloat());
                // Each dark smoke emitter carries a single particle.
                Emitter smoke = new Emitter("DarkSmoke", Settings.TracerDarkSmokeName, (MapCoord)fromWorld, "Particles//tracerSmokeEffect", 1, targetVelocity.MaxAge, targetVelocity.Calculator, Settings.TracerDarkSmokeSize);
                WorldCoord place = fromWorld;
                EmitterManager.AddParticle(gameTime, place, smoke);
            }
            for (int i = 0; i < noPuffs; ++i)
            {
                // Linear interpolation from fromWorld toward the offset target; the random factor
                // picks how far along, so 0.5 lands midway.
                WorldCoord place = ((toWorld + offset - fromWorld) * FluffyRandGen.NextFloat()) + fromWorld;
                Emitter smoke = new Emitter("Smoke", Settings.TracerLightSmokeName, (MapCoord)place, "Particles//explosionEffect", Settings.TracerLightSmokeNumber, Settings.TracerLightSmokeMaxAge, null, Settings.TracerLightSmokeSize);
                EmitterManager.AddParticle(gameTime, place, smoke);
            }
        }
        #endregion

        #region Mortar Tracers
        /// <summary>
        /// Mortar tracer with no velocity callbacks: fire, dark smoke and light smoke are each
        /// placed at a point on an arc whose height comes from Parabola. Callers pass the counts
        /// directly.
        /// </summary>
        public static void MortarTracer(GameTime gameTime, WorldCoord fromWorld, WorldCoord toWorld, int noExplosions, int noPuffs)
        {
            WorldCoord offset = new TexCoord(MapMeasure.HexTileWidth / 2, MapMeasure.HexTileHeight / 2);
            offset.y = 0;
            for (int i = 0; i < noExplosions; ++i)
            {
                var fire = new Emitter("Explosion", Settings.MortarTracerFireName, (MapCoord)fromWorld, "Particles//tracerEffect", Settings.MortarTracerFireNumber, Settings.MortarTracerFireMaxAge, null, Settings.MortarTracerFireSize);
                fire.DestinationBlendMode = Microsoft.Xna.Framework.Graphics.Blend.One;
                // Additive blending with source alpha: the fire's colour, weighted by its alpha,
                // is added to the scene.
                fire.BlendFunction = Microsoft.Xna.Framework.Graphics.BlendFunction.Add;
                fire.SourceBlendMode = Microsoft.Xna.Framework.Graphics.Blend.SourceAlpha;

                // Fire is biased toward the target end: the path fraction is 0.7 plus 0.3 times a
                // random draw, so a draw of 0.5 gives 0.85.
                float param = 0.7f + 0.3f * FluffyRandGen.NextFloat();
                WorldCoord randomDest = ((toWorld + offset - fromWorld) * param) + fromWorld;
                // Horizontal position comes from the interpolation, but the height is replaced by
                // the arc, which uses toWorld without the half-tile offset and a peak from
                // GetMaxHeight.
                randomDest.y = Parabola.HeightAt(fromWorld, toWorld, Parabola.GetMaxHeight(fromWorld, toWorld), param);
                EmitterManager.AddParticle(gameTime, randomDest, fire);
            }
            for (int i = 0; i < noPuffs; ++i)
            {
                Emitter smoke = new Emitter("DarkSmoke", Settings.MortarTracerDarkSmokeName, (MapCoord)fromWorld, "Particles//tracerSmokeEffect", Settings.MortarTracerDarkSmokeNumber, Settings.MortarTracerDarkSmokeMaxAge, null, Settings.MortarTracerDarkSmokeSize);
                // Smoke uses an unbiased random fraction, so it spreads along the whole arc rather
                // than near the target.
                float param = FluffyRandGen.NextFloat();
                WorldCoord place = ((toWorld + offset - fromWorld) * param) + fromWorld;
                place.y = Parabola.HeightAt(fromWorld, toWorld, Parabola.GetMaxHeight(fromWorld, toWorld), param);
                EmitterManager.AddParticle(gameTime, place, smoke);
            }
            for (int i = 0; i < noPuffs; ++i)
            {
                float param = FluffyRandGen.NextFloat();
                WorldCoord place = ((toWorld + offset - fromWorld) * param) + fromWorld;
                place.y = Parabola.HeightAt(fromWorld, toWorld, Parabola.GetMaxHeight(fromWorld, toWorld), param);
                Emitter smoke = new Emitter("Smoke", Settings.MortarTracerLightSmokeName, (MapCoord)place, "Particles//explosionEffect", Settings.MortarTracerLightSmokeNumber, Settings.MortarTracerLightSmokeMaxAge, null, Settings.MortarTracerLightSmokeSize);
                EmitterManager.AddParticle(gameTime, place, smoke);
            }
        }
        #endregion

        #region General Velocity Calculators
        /// <summary>
        /// Velocity callback for miss dirt and smoke: x and z from -0.5 to 0.5 and y from 0 to 0.5,
        /// normalized then doubled, giving length 2 and a direction that never points down. Draws
        /// 0.5, 0.5, 0.5 give (0, 0.25, 0), which becomes (0, 2, 0).
        /// </summary>
        internal static void UpVelocityCalculator(out float x, out float y, out float z)
        {
            Random rand = FluffyRandGen.GetRandom();
            Vector3 start = new Vector3((float)rand.NextDouble() - 0.5f, (float)rand.NextDouble() / 2, (float)rand.NextDouble() - 0.5f);
            start.Normalize();
            start = start * 2.0f;
            x = start.X;
            y = start.Y;
            z = start.Z;
        }
        #endregion
    }
}
