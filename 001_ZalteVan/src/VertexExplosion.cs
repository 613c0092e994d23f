/*
 * Per-vertex data for drawing explosions, laid out sequentially so field memory matches the
 * declared element offsets.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace ZalteVan
{
	[StructLayout(LayoutKind.Sequential)]
	public struct VertexExplosion
	{
		public Vector3 Position;

		public Vector4 TexCoord;

		public Vector4 AdditionalInfo;

		public VertexExplosion(Vector3 Position, Vector4 TexCoord, Vector4 AdditionalInfo)
		{
			this.Position = Position;
			this.TexCoord = TexCoord;
			this.AdditionalInfo = AdditionalInfo;
		}

		/// <summary>
		/// Offsets follow field order: Position at 0, TexCoord at 12 after three floats,
		/// AdditionalInfo at 12 + 16 = 28 as texture channel 1.
		/// </summary>
		public static readonly VertexElement[] VertexElements = new VertexElement[3]
		{
			new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, 12, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
			new VertexElement(0, 12 + 4 * 4, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1)
		};

		/// <summary>
		/// 3 + 4 + 4 floats of 4 bytes each.
		/// </summary>
		public static readonly int SizeInBytes = 11 * 4;
	}
}
