/*
 * Loads, once at construction, a chit model, digit textures in five colors, a double-dash texture
 * per color and four shared square and circle textures. GetNumber turns a color and number into
 * one of those textures by indexing NumbersList, whose order follows the Colors enum.
 */
#region

using System.Collections.Generic;
using ZalteVan.Properties;
using ZalteVan.ViewSpace.Models3d;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.Application;
using System.IO;

#endregion

namespace ZalteVan.ViewSpace.Drawers {
    public class PieceChit {
        public enum Colors {
            Red,
            Black,
            Blue,
            White,
            Yellow,
            Transparent
        }

        /// <summary>
        /// Numbers 0 to 39 have textures, and any number from 40 up is drawn as the double dash in
        /// slot 41. Slot 40 and slots 42 to 49 of each array stay null.
        /// </summary>
        public const int MaxNumberIndex = 40;
        public const int DoubleDashIndex = 41;

        public readonly SuperModel ChitModel;

        public readonly Texture2D[] RedNumbers = new Texture2D[50];
        public readonly Texture2D[] BlkNumbers = new Texture2D[50];
        public readonly Texture2D[] BluNumbers = new Texture2D[50];
        public readonly Texture2D[] WhiNumbers = new Texture2D[50];
        public readonly Texture2D[] YelNumbers = new Texture2D[50];

        public readonly List<Texture2D[]> NumbersList;

        /// <summary>
        /// Static, so every construction overwrites them for all instances.
        /// </summary>
        public static Texture2D RedSquare, BlueSquare, WhiteSquare, WhiteCircle;

        public PieceChit(ModelManager man, ContentManager content, GraphicsDevice device) {
            ChitModel = man.AddModel(content, @"Units\Chit\", "Chit.XNB");

            for (int i = 0; i < MaxNumberIndex; ++i) {
                LoadNumber("RED", RedNumbers, i, device);
                LoadNumber("BLK", BlkNumbers, i, device);
                LoadNumber("BLU", BluNumbers, i, device);
                LoadNumber("WHI", WhiNumbers, i, device);
                // Yellow digits come from the YEL-OTL folder, while the yellow double dash below
                // comes from YEL.
                LoadNumber("YEL-OTL", YelNumbers, i, device);
            }
            RedNumbers[DoubleDashIndex] = Texture2D.FromFile(device, AppPath.StandardPieceDecalPath + @"Numbers/RED/RED_dbldash.png");
            BlkNumbers[DoubleDashIndex] = Texture2D.FromFile(device, AppPath.StandardPieceDecalPath + @"Numbers/BLK/BLK_dbldash.png");
            BluNumbers[DoubleDashIndex] = Texture2D.FromFile(device, AppPath.StandardPieceDecalPath + @"Numbers/BLU/BLU_dbldash.png");
            WhiNumbers[DoubleDashIndex] = Texture2D.FromFile(device, AppPath.StandardPieceDecalPath + @"Numbers/WHI/WHI_dbldash.png");
            YelNumbers[DoubleDashIndex] = Texture2D.FromFile(device, AppPath.StandardPieceDecalPath + @"Numbers/YEL/YEL_dbldash.png");
            // The order must match Red, Black, Blue, White, Yellow in Colors, since GetNumber
            // casts the color to an index; Transparent has no array.
            NumbersList = new List<Texture2D[]>{RedNumbers, BlkNumbers, BluNumbers, WhiNumbers, YelNumbers};

            RedSquare = Texture2D.FromFile(device, AppPath.StandardPieceDecalPath + @"Numbers/RED/Red_Square.png");
            BlueSquare = Texture2D.FromFile(device, AppPath.StandardPieceDecalPath + @"Numbers/BLU/Blue_Square.png");
            WhiteSquare = Texture2D.FromFile(device, AppPath.StandardPieceDecalPath + @"Numbers/WHI/White_Square.png");

            WhiteCircle = Texture2D.FromFile(device, AppPath.StandardPieceDecalPath + @"Numbers/WHI/White_Circle.png");
        }

        /// <summary>
        /// Examples: 7 gives slot 7, 40 or 99 give the double dash, and −3 or any Transparent
        /// request give null.
        /// </summary>
        public Texture2D GetNumber(Colors color, int number) {
            int idx = number < MaxNumberIndex ? number : DoubleDashIndex;
            if (idx < 0 || color == Colors.Transparent) {
                return null;
            }
            return NumbersList[(int)color][idx];
        }

        /// <summary>
        /// Builds a name such as RED_07.png, padded to two digits, under Numbers/ plus the prefix
        /// folder, and stores the texture in the slot equal to the number.
        /// </summary>
        private void LoadNumber(string prefix, Texture2D[] numberArray, int number, GraphicsDevice device) {
            // explanation: load the target texture file.
            string numberString = string.Format(@"{0}_{1:00}.png", prefix, number);
            numberArray[number] = Texture2D.FromFile(device, 
                           Path.Combine(AppPath.StandardPieceDecalPath + @"Numbers/" + prefix + @"/", numberString)
                           );
        }
    }
}
