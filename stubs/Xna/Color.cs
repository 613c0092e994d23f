// Stand-in for XNA 3.1 written for this project: Color (in Microsoft.Xna.Framework.Graphics, packed ARGB as in 3.1).
using System;
using D = System.Drawing.Color;

namespace Microsoft.Xna.Framework.Graphics
{
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		private uint packedValue;
		public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255) { }
		public Color(byte r, byte g, byte b, byte a) { packedValue = (uint)(a << 24 | r << 16 | g << 8 | b); }
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }
		public Color(float r, float g, float b, float a) : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a)) { }
		public Color(Vector4 v) : this(v.X, v.Y, v.Z, v.W) { }
		public Color(Color rgb, byte a) : this(rgb.R, rgb.G, rgb.B, a) { }
		public Color(Color rgb, float a) : this(rgb.R, rgb.G, rgb.B, ToByte(a)) { }
		private static byte ToByte(float f) => (byte)Math.Round(MathHelper.Clamp(f, 0, 1) * 255);
		private void Set(int shift, byte v) => packedValue = packedValue & ~(0xFFu << shift) | (uint)v << shift;

		public byte A { get => (byte)(packedValue >> 24); set => Set(24, value); }
		public byte R { get => (byte)(packedValue >> 16); set => Set(16, value); }
		public byte G { get => (byte)(packedValue >> 8); set => Set(8, value); }
		public byte B { get => (byte)packedValue; set => Set(0, value); }

		private static Color K(D c) => new Color(c.R, c.G, c.B, c.A);
		public static Color AntiqueWhite => K(D.AntiqueWhite);
		public static Color Aqua => K(D.Aqua);
		public static Color Beige => K(D.Beige);
		public static Color Black => K(D.Black);
		public static Color Blue => K(D.Blue);
		public static Color CornflowerBlue => K(D.CornflowerBlue);
		public static Color Cyan => K(D.Cyan);
		public static Color DarkGray => K(D.DarkGray);
		public static Color DarkMagenta => K(D.DarkMagenta);
		public static Color DarkRed => K(D.DarkRed);
		public static Color DarkViolet => K(D.DarkViolet);
		public static Color ForestGreen => K(D.ForestGreen);
		public static Color Gold => K(D.Gold);
		public static Color Gray => K(D.Gray);
		public static Color Green => K(D.Green);
		public static Color GreenYellow => K(D.GreenYellow);
		public static Color IndianRed => K(D.IndianRed);
		public static Color Indigo => K(D.Indigo);
		public static Color Khaki => K(D.Khaki);
		public static Color LightBlue => K(D.LightBlue);
		public static Color LightGray => K(D.LightGray);
		public static Color LightGreen => K(D.LightGreen);
		public static Color LightYellow => K(D.LightYellow);
		public static Color Linen => K(D.Linen);
		public static Color MediumSlateBlue => K(D.MediumSlateBlue);
		public static Color Orange => K(D.Orange);
		public static Color Pink => K(D.Pink);
		public static Color Red => K(D.Red);
		public static Color Salmon => K(D.Salmon);
		public static Color SteelBlue => K(D.SteelBlue);
		public static Color Thistle => K(D.Thistle);
		public static Color Violet => K(D.Violet);
		public static Color White => K(D.White);
		public static Color Yellow => K(D.Yellow);
		public static Color YellowGreen => K(D.YellowGreen);

		public static bool operator ==(Color a, Color b) => a.packedValue == b.packedValue;
		public static bool operator !=(Color a, Color b) => a.packedValue != b.packedValue;
		public bool Equals(Color o) => packedValue == o.packedValue;
		public override bool Equals(object obj) => obj is Color c && Equals(c);
		public override int GetHashCode() => packedValue.GetHashCode();
		public override string ToString() => "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}";
	}
}
