/*
 * Seeded gradient noise in one, two and three dimensions, with a quintic fade. The same seed
 * always gives the same pattern. The lookup table holds 256 random bytes, duplicated into a second
 * half so that chained lookups and their +1 neighbours stay in range. Grad turns the low bits of a
 * hashed value into signs and axis choices, and SaveAsTexture writes a 256×256 grayscale bitmap of
 * the 2D noise.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace ZalteVan.DORVADEX.Noise
{
    /// <summary>
    /// Generates perlin noise
    /// </summary>
    public sealed class PerlinNoise
    {
        private readonly int[] values;
        // Perlin's Improved Noise function
        private int RANDOM_SIZE = 256;
        public PerlinNoise(int seed)
        {
            values = new int[RANDOM_SIZE * 2];
            Random random = new Random(seed);
            byte[] valueOfR = new byte[RANDOM_SIZE];
            random.NextBytes(valueOfR);

            for (int i = 0; i < RANDOM_SIZE; ++i)
            {
                // The copy matters because a hashed index plus an offset reaches at most 255 + 255
                // = 510, and the +1 neighbour then reads index 511.
                values[i + RANDOM_SIZE]
                    = values[i] = valueOfR[i];
            }
        }

        public float Noise(float x)
        {
            // Floor before masking, so negative inputs wrap correctly: x −0.5 floors to −1, masks
            // to cell 255 and leaves a fraction of 0.5.
            var offsetX = (int)Math.Floor((double)x) & 0xFF;
            x -= (float)Math.Floor((double)x);
            var fade = Fade(x);
            // At a whole-number x the fraction is 0, so both the fade and the first gradient are 0
            // and the result is 0.
            return Lerp(fade, Grad(values[offsetX], x), Grad(values[offsetX + 1], x - 1));
        }

        public float Noise(float x, float y)
        {
            var offsetX = (int)Math.Floor((double)x) & 0xFF;
            var offsetY = (int)Math.Floor((double)y) & 0xFF;
            x -= (float)Math.Floor((double)x);
            y -= (float)Math.Floor((double)y);
            var u = Fade(x);
            var v = Fade(y);
            // Hashes the x cell and adds the y cell; a + 1 and b + 1 select the next row up.
            int a = values[offsetX] + offsetY,
            b = values[offsetX + 1] + offsetY;
            return Lerp(v,
                Lerp(u, Grad(values[a], x, y), Grad(values[b], x - 1, y)),
                Lerp(u, Grad(values[a + 1], x, y - 1), Grad(values[b + 1], x - 1, y - 1)));
        }

        public float Noise(float x, float y, float z)
        {
            var offsetX = (int)Math.Floor((double)x) & 0xFF;
            var offsetY = (int)Math.Floor((double)y) & 0xFF;
            var offsetZ = (int)Math.Floor((double)z) & 0xFF;
            x -= (float)Math.Floor((double)x);
            y -= (float)Math.Floor((double)y);
            z -= (float)Math.Floor((double)z);
            var u = Fade(x);
            var v = Fade(y);
            var w = Fade(z);

            // The chain of lookups hashes x, then y, then adds z, giving one index per cube
            // corner.
            int a = values[offsetX] + offsetY,
            aa = values[a] + offsetZ,
            ab = values[a + 1] + offsetZ,
            b = values[offsetX + 1] + offsetY,
            ba = values[b] + offsetZ,
            bb = values[b + 1] + offsetZ;

            return Lerp(w,
                Lerp(v,
                    Lerp(u, Grad(values[aa], x, y, z),
                        Grad(values[ba], x - 1, y, z)),
                    Lerp(u, Grad(values[ab], x, y - 1, z),
                        Grad(values[bb], x - 1, y - 1, z))),
                Lerp(v,
                    Lerp(u, Grad(values[aa + 1], x, y, z - 1),
                    Grad(values[ba + 1], x - 1, y, z - 1)),
                Lerp(u, Grad(values[ab + 1], x, y - 1, z - 1),
                Grad(values[bb + 1], x - 1, y - 1, z - 1))));
        }

        public void SaveAsTexture(string filename, float scale, GraphicsDevice device) 
        {
            var colors = new Color[RANDOM_SIZE * RANDOM_SIZE];

            for (float x = 0; x < RANDOM_SIZE; x++)
            {
                for (float y = 0; y < RANDOM_SIZE; y++)
                {
                    // scale sets how many lattice cells span the image: scale 4 covers four cells
                    // across 256 pixels.
                    var noiseX = x / RANDOM_SIZE * scale;
                    var noiseY = y / RANDOM_SIZE * scale;
                    // Shifts and halves the noise so that −1 maps to black and 1 to white.
                    var noise = (1f + Noise(noiseX, noiseY)) / 2f;

                    // x picks the column and y the row, so pixel (3,2) lands at index 3 + 2·256.
                    colors[(int)(x + y * RANDOM_SIZE)] = new Color(noise, noise, noise);
                }
            }

            using (var t = new Texture2D(device, RANDOM_SIZE, RANDOM_SIZE))
            {
                t.SetData(colors);
                t.Save(filename, ImageFileFormat.Bmp);
            }
        }

        private static float Fade(float t)
        {
            // 6t⁵−15t⁴+10t³, which is 0 at 0, 1 at 1 and 0.5 at 0.5, with flat first and second
            // derivatives at both ends.
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        private static float Lerp(float t, float a, float b)
        {
            return a + t * (b - a);
        }

        private static float Grad(int hash, float x)
        {
            // The lowest bit of the hash flips the sign.
            return (hash & 1) != 0 ? -x : x;
        }

        private static float Grad(int hash, float x, float y)
        {
            // The two low bits pick the signs: hash 3 gives −x−y.
            var h = hash & 3;
            var u = (h & 2) == 0 ? x : -x;
            var v = (h & 1) == 0 ? y : -y;

            return u + v;
        }

        private static float Grad(int hash, float x, float y, float z)
        {
            // The low four bits pick two axes and their signs: hash 13 gives u = y and v = z, then
            // bit 0 negates u, for −y + z.
            var h = hash & 15;
            var u = h < 8 ? x : y;
            var v = h < 4 ? y : (h == 12 || h == 14 ? x : z);

            return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
        }
    }
}
