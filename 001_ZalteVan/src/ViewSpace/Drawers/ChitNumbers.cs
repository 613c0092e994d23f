/*
 * Holds the numbers shown on a chit, as a plain data holder with no behaviour of its own. There
 * are seven nullable number slots (upper left, upper right, two lower left, two lower right and
 * middle), each with its own PieceChit color, plus a background texture for each slot and one for
 * the whole chit.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ViewSpace.Billboards;

namespace ZalteVan.ViewSpace.Drawers
{
	public class ChitNumbers
	{
		public int? UpperLeft;
		public int? UpperRight;
		public int? LowerLeftA;
		public int? LowerLeftB;
		public int? LowerRightA;
		public int? LowerRightB;
		public int? Middle;
		public PieceChit.Colors UpperLeftColor;
		public PieceChit.Colors UpperRightColor;
		public PieceChit.Colors LowerLeftAColor;
		public PieceChit.Colors LowerLeftBColor;
		public PieceChit.Colors LowerRightAColor;
		public PieceChit.Colors LowerRightBColor;
		public PieceChit.Colors MiddleColor;
		/// <summary>
		/// The per-slot background textures are not set by the constructor, so each stays null
		/// until assigned directly.
		/// </summary>
		public Texture2D UpperLeftBkgTexture;
		public Texture2D UpperRightBkgTexture;
		public Texture2D LowerLeftABkgTexture;
		public Texture2D LowerLeftBBkgTexture;
		public Texture2D LowerRightABkgTexture;
		public Texture2D LowerRightBBkgTexture;
		public Texture2D MiddleBkgTexture;
		public Texture2D BackgroundTexture;
		/// <summary>
		/// The constructor copies each argument into its matching field. A null number leaves that
		/// slot without a value, and its color is stored all the same.
		/// </summary>
		public ChitNumbers
		(
			Texture2D backgroundTexture,
			int? upperLeft,
			int? upperRight,
			int? lowerLeftA,
			int? lowerLeftB,
			int? lowerRightA,
			int? lowerRightB,
			int? middle, 
			PieceChit.Colors upperLeftColor,
			PieceChit.Colors upperRightColor,
			PieceChit.Colors lowerLeftAColor,
			PieceChit.Colors lowerLeftBColor,
			PieceChit.Colors lowerRightAColor,
			PieceChit.Colors lowerRightBColor,
			PieceChit.Colors middleColor
		)
		{
			BackgroundTexture = backgroundTexture;
			UpperLeft = upperLeft;
			UpperRight = upperRight;
			LowerLeftA = lowerLeftA;
			LowerLeftB = lowerLeftB;
			LowerRightA = lowerRightA;
			LowerRightB = lowerRightB;
			Middle = middle;
			UpperLeftColor = upperLeftColor;
			UpperRightColor = upperRightColor;
			LowerLeftAColor = lowerLeftAColor;
			LowerLeftBColor = lowerLeftBColor;
			LowerRightAColor = lowerRightAColor;
			LowerRightBColor = lowerRightBColor;
			MiddleColor = middleColor;
		}
	}
}
