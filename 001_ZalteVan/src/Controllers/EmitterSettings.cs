/*
 * Holds tunable defaults for particle effects and tracer bursts as plain public fields. Most
 * effect groups share one prefix for a string that looks like a content path and add a count, a
 * maximum age, a size and, for some, a blend setting. The class has no methods, so every value is
 * read directly by whatever code builds the emitters. Changing a default here changes every effect
 * that reads that field, unless a serialized copy supplies its own value.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.Controllers
{
    /// <summary>
    /// Being [Serializable] with only public fields and no constructor logic, the initializers
    /// below are the values any new instance starts with; a deserialized instance may overwrite any
    /// of them.
    /// </summary>
    [Serializable]
    public class EmitterSettings
    {
        /// <summary>
        /// Smoke1 and Smoke2 share the same string, size, maximum age and blend factor and differ
        /// only in their counts (20 against 40).
        /// </summary>
        public String Smoke1Name = "Particles/Smoke07";
        public Int32 Smoke1Number = 20;
        public Single Smoke1MaxAge = -1;
        public Single Smoke1Size = 5.0f;
        /// <summary>
        /// Blend is the XNA graphics blend-factor enum; Blend.One uses the colour at full weight in
        /// whichever blend slot the emitter assigns it to.
        /// </summary>
        public Blend Smoke1BlendMode = Blend.One;

        public String Smoke2Name = "Particles/Smoke07";
        public Int32 Smoke2Number = 40;
        public Single Smoke2MaxAge = -1;
        public Single Smoke2Size = 5.0f;
        public Blend Smoke2BlendMode = Blend.One;

        public String SmokeColumnName = "Particles/darkSmokeParticle";
        public Int32 SmokeColumnNumber = 200;
        public float SmokeColumnMaxAge = 6000;
        public float SmokeColumnSize = 1.25f;
        /// <summary>
        /// BlendFunction.ReverseSubtract makes the blend compute destination minus source, so
        /// particles drawn with it take colour away from what is behind them instead of adding to
        /// it.
        /// </summary>
        public BlendFunction SmokeColumnBlendFunction = BlendFunction.ReverseSubtract;
        public float SmokeColumnXZVariance = 0.0175f;
        public float SmokeColumnHeight = 15;

        public string FireName = "Particles/fireParticle"; 
        public int FireNumber = 50;
        public float FireMaxAge = 1850;
        public float FireSize = 0.75f; 
        public float FireXZVariance = 0.013f;
        public float FireHeight = 1.65f;
        
        public string RallyName = "Particles/starParticle";
        public int RallyNumber = 150;
        public float RallyMaxAge = 1800; 
        public float RallySize = 1.5f;

        public string CardName = "Particles/CardParticle"; 
        public int CardNumber = 150; 
        public float CardMaxAge = 1800; 
        public float CardSize = 1.5f;

        public string CapsName = "Particles/CapsParticle"; 
        public int CapsNumber = 150; 
        public float CapsMaxAge = 1800; 
        public float CapsSize = 1.5f;

        public string MissDirtName = "Particles/dirtParticle"; 
        public int MissDirtNumber = 15; 
        public float MissDirtMaxAge = 1000; 
        public float MissDirtSize = 3.0f;

        public string MissSmoke = "Particles/darkSmokeParticle"; 
        public int MissSmokeNumber = 4; 
        public float MissSmokeMaxAge = 8000; 
        public float MissSmokeSize = 5.0f;

        public string HitDirtName = "Particles/dirtParticle"; 
        public int HitDirtNumber = 15; 
        public float HitDirtMaxAge = 1000; 
        public float HitDirtSize = 3.0f;

        public string HitExplosionName = "Particles/explosion"; 
        public int HitExplosionNumber = 6; 
        public float HitExplosionMaxAge = 8000; 
        public float HitExplosionSize = 5.0f;

        public string HitSmokeName = "Particles/darkSmokeParticle"; 
        public int HitSmokeNumber = 6; 
        public float HitSmokeMaxAge = 12000; 
        public float HitSmokeSize = 5.0f;
        
        /// <summary>
        /// Generic, SmallArms and LargeArms tracer settings each pair a NoExplosions count with a
        /// NoPuffs count; of the three, the LargeArms values are the largest.
        /// </summary>
        public int GenericTracerNoExplosions = 400;
        public int GenericTracerNoPuffs = 50;

        public int SmallArmsTracerNoExplosions = 100;
        public int SmallArmsTracerNoPuffs = 10;

        public int LargeArmsTracerNoExplosions = 600;
        public int LargeArmsTracerNoPuffs = 100;

        public string TracerFireName = "Particles/explosion";
        public int TracerFireNumber = 25;
        
        public string TracerDarkSmokeName = "Particles/darkSmokeParticle";
        public float TracerDarkSmokeSize = 1.0f;

        public string TracerLightSmokeName = "Particles/smokeParticleLight";
        public int TracerLightSmokeNumber = 12;
        public float TracerLightSmokeMaxAge = 4000;
        public float TracerLightSmokeSize = 1.5f;

        /// <summary>
        /// The mortar tracer groups repeat the general tracer groups with their own counts, ages
        /// and sizes; the mortar fire maximum age is an int, while the other maximum ages are
        /// floats.
        /// </summary>
        public string MortarTracerFireName = "Particles/explosion";
        public int MortarTracerFireNumber = 25;
        public int MortarTracerFireMaxAge = 1000;
        public float MortarTracerFireSize = 0.5f;

        public string MortarTracerDarkSmokeName = "Particles/darkSmokeParticle";
        public int MortarTracerDarkSmokeNumber = 1;
        public float MortarTracerDarkSmokeMaxAge = 2500;
        public float MortarTracerDarkSmokeSize = 1.0f;

        public string MortarTracerLightSmokeName = "Particles/smokeParticleLight";
        public int MortarTracerLightSmokeNumber = 12;
        public float MortarTracerLightSmokeMaxAge = 4000;
        public float MortarTracerLightSmokeSize = 1.5f;

        /// <summary>
        /// TracerSpread is a single float shared by every tracer kind rather than set per group.
        /// </summary>
        public float TracerSpread = 0.9f;
    }
}
