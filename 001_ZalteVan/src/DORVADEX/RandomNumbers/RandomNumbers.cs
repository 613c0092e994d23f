using System;
using System.Diagnostics;

namespace ZalteVan.DORVADEX.RandomNumbers
{
	[System.ComponentModel.LocalizableAttribute(false)]
	public static class RandGen
	{
		private static MersenneTwister _random = new MersenneTwister();

		public static void Seed(int seed)
		{
			RandGen._random = new MersenneTwister((uint)seed);
		}

		public static int GetSeed()
		{
			StackTrace st = new StackTrace();
			Log(st.GetFrame(2).GetMethod().Name + "." + st.GetFrame(1).GetMethod().Name);
			int s = _random.Next(int.MaxValue);
			Seed(s);
			return s;
		}

		public static double NextDouble()
		{
			StackTrace st = new StackTrace();
			Log(st.GetFrame(2).GetMethod().Name + "." + st.GetFrame(1).GetMethod().Name);
			return _random.NextDouble();
		}

		public static float NextFloat()
		{
			StackTrace st = new StackTrace();
			Log(st.GetFrame(2).GetMethod().Name + "." + st.GetFrame(1).GetMethod().Name);
			return (float)_random.NextDouble();
		}
		public static int Next(int max)
		{
			StackTrace st = new StackTrace();
			Log(st.GetFrame(2).GetMethod().Name + "." + st.GetFrame(1).GetMethod().Name);
			return _random.Next(max);
		}

		public static Random GetRandom()
		{
			StackTrace st = new StackTrace();
			Log(st.GetFrame(2).GetMethod().Name + "." + st.GetFrame(1).GetMethod().Name);
			return _random;
		}

		private static void Log(string caller)
		{
			return;
		}
	}

	internal static class FluffyRandGen
	{
		static Random Random = new Random();
		public static double NextDouble()
		{
			// no logging here, as this is used by the editor random button
			return Random.NextDouble();
		}

		public static float NextFloat()
		{
			// no logging here, as this is used by the editor random button
			return (float)Random.NextDouble();
		}
		public static int Next(int max)
		{
			// no logging here, as this is used by the editor random button
			return Random.Next(max);
		}

		public static System.Random GetRandom()
		{
			// no logging here, as this is used by the editor random button
			return Random;
		}

		public static void Seed(int seed)
		{
			Random = new Random(seed);
		}
	}

}
