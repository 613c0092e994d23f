/*
 * Classic gradient noise in one, two and three dimensions, plus a turbulence sum and bias and gain
 * shaping curves. The constructor fills a permutation table and random unit gradient tables from a
 * shared unseeded Random, so each instance gives a different pattern. Every table has 2B+2
 * entries, and the upper part copies the lower, so chained lookups such as p[i + by0] stay in
 * range without wrapping. Each noise call shifts its input by N, finds the lattice cell and its
 * fractional offset, and blends the corner gradients' dot products with the S-curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalteVan.DORVADEX.Noise
{
    internal class Perlin
    {
        /// <summary>
        /// A shuffled ordering of 0 to 255, followed by a copy of its first B+2 entries.
        /// </summary>
        int[] p;
        List<float[]> g3;
        List<float[]> g2;
        float[] g1;
        const int B = 0x100;
        const int BM = 0xff;
        /// <summary>
        /// Added to every coordinate so that inputs down to −4096 stay non-negative; for those
        /// values the int cast truncates the same way a floor would.
        /// </summary>
        const int N = 0x1000;
        const int NP = 12; /* 2^N */
        const int NM = 0xfff;

        /// <summary>
        /// Shared by all instances and not seeded, so the noise differs between runs.
        /// </summary>
        static Random r = new Random();

        /// <summary>
        /// 3t²−2t³: 0 at 0, 1 at 1 and 0.5 at 0.5, with flat ends so cells join smoothly.
        /// </summary>
        static float s_curve(float t)
        {
            return (t * t * (3.0f - 2.0f * t));
        }
        /* linear interpolation macro, same as lerp in renderman */
        static float lerp(float t, float a, float b)
        {
            return (a + t * (b - a));
        }

        public Perlin()
        {
            p = new int[B + B + 2];

            g3 = new List<float[]>(B + B + 2);
            g2 = new List<float[]>(B + B + 2);
            g1 = new float[B + B + 2];

            int i, j, k;

            for (i = 0; i < B + B + 2; i++)
                g2.Add(new float[2]);

            for (i = 0; i < B + B + 2; i++)
                g3.Add(new float[3]);

            for (i = 0; i < B; i++)
            {
                p[i] = i;
                // r.Next() is non-negative, so the modulo gives 0 to 511 and the value falls in
                // [−1, 1).
                g1[i] = (float)((r.Next() % (B + B)) - B) / B;
                for (j = 0; j < 2; j++)
                    g2[i][j] = (float)((r.Next() % (B + B)) - B) / B;
                normalize2(g2[i]);

                for (j = 0; j < 3; j++)
                    g3[i][j] = (float)((r.Next() % (B + B)) - B) / B;
                normalize3(g3[i]);
            }

            // Walks i down from 255 to 1, swapping each entry with a random one from 0 to 255; j
            // is reused as the swap index.
            while ((--i) > 0)
            {
                k = p[i];
                p[i] = p[j = r.Next() % B];
                p[j] = k;
            }

            // Copies the first B+2 entries above index B. A hashed index plus a cell index reaches
            // at most 255 + 255 = 510, which is inside the 514-entry tables.
            for (i = 0; i < B + 2; i++)
            {
                p[B + i] = p[i];
                g1[B + i] = g1[i];
                for (j = 0; j < 2; j++)
                    g2[B + i][j] = g2[i][j];
                for (j = 0; j < 3; j++)
                    g3[B + i][j] = g3[i][j];
            }
        }

        //
        // Bias and Gain functions from Graphics Gems IV
        //
        public float bias(float a, float b)
        {
            // Raises a to log b / log 0.5, which sends 0.5 to b: with b 0.25, a 0.5 gives 0.25,
            // and with b 0.5 every a maps to itself.
            return (float)Math.Pow((double)a, (float)Math.Log(b) / (float)Math.Log(0.5));
        }

        public float gain(float a, float b)
        {
            // With b 0.5 the exponent is 1 and a is returned unchanged. Inputs within 0.001 of
            // either end snap to 0 or 1.
            float p = (float)(Math.Log((1.0 - b)) / Math.Log(0.5));

            if (a < .001)
                return 0.0f;
            else if (a > .999)
                return 1.0f;

            if (a < 0.5)
                return (float)Math.Pow(2 * a, p) / 2;

            return 1.0f - (float)Math.Pow(2 * (1.0f - a), p) / 2;
        }

        /* This routine is from Texturing and Modelling p.25.
         * freq gives lower hi.bound on frequency.
         * min levels of frequency was derived from example in jl's code.
         */
        public float turbulence(float[] v, float freq)
        {
            float t;
            float[] vec = new float[3];

            t = 0.0f;
            // Adds one octave per halving while freq is at least 1: freq 8 samples at 8, 4, 2 and
            // 1 with weights 1/8 to 1. A freq below 1 returns 0.
            while (freq >= 1.0)
            {
                vec[0] = freq * v[0];
                vec[1] = freq * v[1];
                vec[2] = freq * v[2];

                /* the divide (by freq) gives the discontinuity at 0. */
                t += Math.Abs(noise3(vec)) / freq;
                freq /= 2;
            }

            return t;
        }

        public float noise1(float arg) // x
        {
            int bx0, bx1;
            float rx0, rx1, sx, t, u, v;

            float[] vec = { arg };

            // Arg 1.25 gives t 4097.25, cell 4097 & 255 = 1, rx0 0.25 and rx1 −0.75.
            t = vec[0] + N;
            bx0 = ((int)t) & BM;
            bx1 = (bx0 + 1) & BM;
            rx0 = t - (int)t;
            rx1 = rx0 - 1.0f;

            sx = s_curve(rx0);

            u = rx0 * g1[p[bx0]];
            v = rx1 * g1[p[bx1]];

            // At a whole-number input rx0 is 0, so u and the blend weight are both 0 and the noise
            // is 0.
            return lerp(sx, u, v);
        }

        /* 2D Perlin Noise, classic Perlin function from course notes */
        public float noise2(float x, float y)
        {
            int bx0, bx1, by0, by1, b00, b10, b01, b11;
            float rx0, rx1, ry0, ry1, sx, sy, a, b, t, u, v;
            float[] q;

            t = x + N;
            bx0 = ((int)t) & BM;
            bx1 = (bx0 + 1) & BM;
            rx0 = t - (int)t;
            rx1 = rx0 - 1.0f;

            t = y + N;
            by0 = ((int)t) & BM;
            by1 = (by0 + 1) & BM;
            ry0 = t - (int)t;
            ry1 = ry0 - 1.0f;

            /* random values at the corners of the unit square */
            int i = p[bx0];
            int j = p[bx1];
            // Hashes the x corner and then adds the y cell, giving one table index per square
            // corner.
            b00 = p[i + by0];
            b10 = p[j + by0];
            b01 = p[i + by1];
            b11 = p[j + by1];

            sx = s_curve(rx0);
            sy = s_curve(ry0);

            // Each corner's value is the dot product of its gradient with the offset from that
            // corner to the point.
            q = g2[b00];
            u = rx0 * q[0] + ry0 * q[1];
            q = g2[b10];
            v = rx1 * q[0] + ry0 * q[1];
            a = lerp(sx, u, v);

            q = g2[b01];
            u = rx0 * q[0] + ry1 * q[1];
            q = g2[b11];
            v = rx1 * q[0] + ry1 * q[1];
            b = lerp(sx, u, v);

            return lerp(sy, a, b);
        }


        /* 3D Perlin Noise, classic Perlin function from course notes */
        public float noise3(float[] vec)
        {
            int bx0, bx1, by0, by1, bz0, bz1, b00, b10, b01, b11;
            float rx0, rx1, ry0, ry1, rz0, rz1, r, a, b;
            float sy, sz, t, u, v;
            float[] q;

            t = vec[0] + N;
            bx0 = ((int)t) & BM;
            bx1 = (bx0 + 1) & BM;
            rx0 = t - (int)t;
            rx1 = rx0 - 1.0f;
            t = vec[1] + N;
            by0 = ((int)t) & BM;
            by1 = (by0 + 1) & BM;
            ry0 = t - (int)t;
            ry1 = ry0 - 1.0f;
            t = vec[2] + N;
            bz0 = ((int)t) & BM;
            bz1 = (bz0 + 1) & BM;
            rz0 = t - (int)t;
            rz1 = rz0 - 1.0f;
            // The x and y corners are hashed here; the z cell is added when a gradient is fetched.
            int i = p[bx0];
            int ii = p[bx1];
            b00 = p[i + by0];
            b10 = p[ii + by0];
            b01 = p[i + by1];
            b11 = p[ii + by1];

            // t is reused as the x blend weight for all eight corner pairs.
            t = s_curve(rx0);
            sy = s_curve(ry0);
            sz = s_curve(rz0);

            q = g3[b00 + bz0];
            u = rx0 * q[0] + ry0 * q[1] + rz0 * q[2];
            q = g3[b10 + bz0];
            v = rx1 * q[0] + ry0 * q[1] + rz0 * q[2];
            a = lerp(t, u, v);
            q = g3[b01 + bz0];
            u = rx0 * q[0] + ry1 * q[1] + rz0 * q[2];
            q = g3[b11 + bz0];
            v = rx1 * q[0] + ry1 * q[1] + rz0 * q[2];
            b = lerp(t, u, v);
            r = lerp(sy, a, b);

            q = g3[b00 + bz1];
            u = rx0 * q[0] + ry0 * q[1] + rz1 * q[2];
            q = g3[b10 + bz1];
            v = rx1 * q[0] + ry0 * q[1] + rz1 * q[2];
            a = lerp(t, u, v);
            q = g3[b01 + bz1];
            u = rx0 * q[0] + ry1 * q[1] + rz1 * q[2];
            q = g3[b11 + bz1];
            v = rx1 * q[0] + ry1 * q[1] + rz1 * q[2];
            b = lerp(t, u, v);
            float c = lerp(sy, a, b);

            return lerp(sz, r, c);
        }

        /// <summary>
        /// Scales the pair in place to unit length.
        /// </summary>
        public void normalize2(float[] v)
        {
            float s;

            s = (float)Math.Sqrt(v[0] * v[0] + v[1] * v[1]);
            v[0] = v[0] / s;
            v[1] = v[1] / s;
        }

        public void normalize3(float[] v)
        {

            var s = (float)Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);

            v[0] = v[0] / s;
            v[1] = v[1] / s;
            v[2] = v[2] / s;
        }
    }
}
