/*
 * Generates pseudo-random numbers with the Mersenne Twister and serves them through
 * System.Random's overrides as well as through extra unsigned methods. The seed fills a 624-word
 * state vector. Every public method then draws from GenerateUInt, which rebuilds the whole vector
 * once every 624 draws and tempers one word per call. Two instances built from the same seed
 * therefore return the same values for the same sequence of calls.
 */
namespace ZalteVan.DORVADEX.RandomNumbers
{
    #region System Usings

    using System;

    #endregion

    public class MersenneTwister : System.Random
    {
        private uint[] mt = new uint[N];  // the array for the state vector 

        // Period parameters constants
        private const int N = 624;
        private const int M = 397;

        // constant vector a and constants used for when mag01[y & 0x1] is evaluated
        private const uint MATRIX_A = 0x9908B0DF;   // constant vector a
        /// <summary>
        /// Indexed by y's low bit, so an odd y XORs in MATRIX_A and an even y XORs in zero, with no
        /// branch needed.
        /// </summary>
        private static uint[] mag01 = new uint[] { 0x0, MATRIX_A };

        // Most significant w-r bits
        private const uint UPPER_MASK = 0x80000000;  // most significant w-r bits 

        // Least significant r bits
        private const uint LOWER_MASK = 0x7fffffff;  // least significant r bits 

        // Tempering paramter constants
        private const uint TEMPERING_MASK_B = 0x9d2c5680;
        private const uint TEMPERING_MASK_C = 0xefc60000;

        // helper functions that use the bit-shifting required when
        // tempering was performed
        private static uint TEMPERING_SHIFT_U(uint y) { return (y >> 11); }
        private static uint TEMPERING_SHIFT_S(uint y) { return (y << 7); }
        private static uint TEMPERING_SHIFT_T(uint y) { return (y << 15); }
        private static uint TEMPERING_SHIFT_L(uint y) { return (y >> 18); }

        // state variables that control how many numbers have been 
        // generated, as well as the internal state of the MersenneTwister
        private int NumberGenerated;
        /// <summary>
        /// Index of the next state word to return. When it reaches N, GenerateUInt twists the whole
        /// vector and resets it to 0. It never exceeds 624, so Int16 holds it.
        /// </summary>
        private Int16 mti;

        /// <summary>
        /// When constructed with no parameter, use system tick count as the seed value
        /// </summary>
        public MersenneTwister()
            : this((uint)Environment.TickCount)
        {
        }

        /// <summary>
        /// Initializes the internal state vector with the specified seed
        /// </summary>
        public MersenneTwister(uint seed)
        {
            this.mt[0] = (seed == 0 ? ~seed : seed) & uint.MaxValue;      // set initial seed for mt[0]; zero would keep the vector all zero
            this.mti = 1;                           // set number of bytes written in mt vector
            // Each word is the previous word times 69069, wrapping modulo 2^32, so the seed alone
            // fixes the whole vector.
            while (this.mti < N)                    // fill rest of state vector with data
            {
                this.mt[this.mti] = (69069 * this.mt[this.mti - 1]) & uint.MaxValue; // get value of mt[mti]
                this.mti++;
            }

            // The loop leaves mti at N, so the first draw twists the entire vector before
            // returning anything.
            this.NumberGenerated = 0;
        }

        /// <summary>
        /// Returns the current internal state of the value generator
        /// </summary>
        public string GetCurrentState()
        {
            // Every twist rewrites mt[0], so after the first draw the first part is no longer the
            // seed. The second part counts GenerateUInt calls since construction.
            return string.Format("{0}.{1}", this.mt[0].ToString(), this.NumberGenerated);
        }

        /// <summary>
        /// Generates the next 32-bit integer
        /// </summary>
        protected uint GenerateUInt()
        {
            uint y;
            Int16 kk;

            // The first loop twists words 0 to 226, whose partner kk+M still lies ahead. The
            // second twists words 227 to 622, where kk+(M-N) wraps back to words already rewritten
            // in this pass. The last word pairs with mt[0] and mt[M-1]. Each y joins the top bit
            // of one word with the low 31 bits of the next.
            if (this.mti >= N)
            {
                for (kk = 0; kk < (N - M); kk++)
                {
                    y = (this.mt[kk] & UPPER_MASK) | (this.mt[kk + 1] & LOWER_MASK);
                    this.mt[kk] = (uint)(this.mt[(kk + M)] ^ (y >> 1) ^ mag01[y & 0x1]);
                }

                for (; kk < (N - 1); kk++)
                {
                    y = (this.mt[kk] & UPPER_MASK) | (this.mt[kk + 1] & LOWER_MASK);
                    this.mt[kk] = (uint)(this.mt[(kk + (M - N))] ^ (y >> 1) ^ mag01[y & 0x1]);
                }

                y = (this.mt[N - 1] & UPPER_MASK) | (this.mt[0] & LOWER_MASK);
                this.mt[N - 1] = (uint)(this.mt[M - 1] ^ (y >> 1) ^ mag01[y & 0x1]);
                this.mti = 0;
            }

            // 1st
            y = mt[this.mti++];
            // Tempering mixes the bits of the returned copy only; the stored word stays as it is
            // for the next twist.
            y ^= TEMPERING_SHIFT_U(y);

            // 2nd
            y ^= TEMPERING_SHIFT_S(y) & TEMPERING_MASK_B;

            // 3rd
            y ^= TEMPERING_SHIFT_T(y) & TEMPERING_MASK_C;

            // 4th
            y ^= TEMPERING_SHIFT_L(y);

            NumberGenerated++;

            // Return the result to the caller. If we take this number
            // modulo 2^32, we're just returning the same value, since
            // we're shifting around a 32-bit number, so we always modulo
            // this down by 2^32 if necessary.
            return y;
        }

        /// <summary>
        /// Returns the next 32-bit random unsigned integer
        /// </summary>
        public virtual uint NextUInt()
        {
            return this.GenerateUInt();
        }

        /// <summary>
        /// Returns a 32-bit random unsigned integer between 
        /// 0 and <paramref name="maxValue"/>.
        /// </summary>
        public virtual uint NextUInt(uint maxValue)
        {
            // Scales by maxValue/uint.MaxValue and truncates, so results run from 0 to maxValue
            // inclusive, with maxValue only for a raw uint.MaxValue. For maxValue 10 and a raw
            // 2147483647, the divisor is 429496729.5 and the result is 4. A maxValue of 0 gives an
            // infinite divisor and a result of 0.
            return (uint)(GenerateUInt() / ((double)uint.MaxValue / maxValue));
        }

        /// <summary>
        /// Returns a 32-bit random unsigned integer between the two
        /// specified values.
        /// </summary>
        public virtual uint NextUInt(uint minValue, uint maxValue)
        {
            // Equal bounds are rejected. Otherwise the span is scaled as in NextUInt(maxValue) and
            // then shifted up by minValue.
            if (minValue >= maxValue)
            {
                throw new ArgumentOutOfRangeException();
            }

            return (uint)(GenerateUInt() / ((double)uint.MaxValue / (maxValue - minValue)) + minValue);
        }

        /// <summary>
        /// Returns the next 32-bit random signed integer.
        /// </summary>
        public override int Next()
        {
            // The bound is exclusive, so values run from 0 to int.MaxValue - 1.
            return this.Next(int.MaxValue);
        }

        /// <summary>
        /// Returns a 32-bit random integer between the values
        /// 0 and <paramref name="maxValue"/>.
        /// </summary>
        public override int Next(int maxValue)
        {
            // Bounds of 0 and 1 both give 0 without consuming a draw; only negative bounds throw.
            if (maxValue <= 1)
            {
                if (maxValue < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                return 0;
            }

            // NextDouble stays below 1, so results run from 0 to maxValue - 1. For example,
            // maxValue 6 with a draw of 0.999 gives 5.994, which truncates to 5.
            return (int)(NextDouble() * maxValue);
        }

        /// <summary>
        /// Returns a 32-bit random integer between the two
        /// specified values.
        /// </summary>
        public override int Next(int minValue, int maxValue)
        {
            if (maxValue < minValue)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (maxValue == minValue)
            {
                return minValue;
            }

            // For Next(3, 7) this adds 3 to Next(4), giving 3 to 6.
            long range = (long)maxValue - minValue;
            if (range > int.MaxValue)
            {
                return (int)((long)(NextDouble() * range) + minValue);
            }

            return Next((int)range) + minValue;
        }

        /// <summary>
        /// Fills <paramref name="buffer"/> with random bytes.
        /// </summary>
        public override void NextBytes(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException();
            }

            int len = buffer.Length;

            for (int idx = 0; idx < len; ++idx)
            {
                // Each byte costs one full draw; Next(256) keeps it within 0 to 255.
                buffer[idx] = (byte)Next(256);
            }
        }

        /// <summary>
        /// Returns a random floating point number between
        /// 0.0 and 1.0.
        /// </summary>
        public override double NextDouble()
        {
            // Dividing by 2^32 rather than uint.MaxValue keeps the result below 1.0; the largest
            // possible value is (2^32 - 1) / 2^32.
            return (this.GenerateUInt() / 4294967296.0);
        }
    } // class MersenneTwister
}
