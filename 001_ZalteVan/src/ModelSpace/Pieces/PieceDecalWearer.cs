/*
 * Assigns a decal name to each named location on a piece and turns names into textures through a
 * shared static PieceDecalManager. Restore must set that manager before RandomInitialize or
 * GetDecal use it. RandomInitialize seeds the shared random generator with the given seed, then
 * draws one decal that is never a slogan and one that may be. It picks a side for the slogan and
 * reads a unit number from the text after the last '#' in the unit name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using ZalteVan.ModelSpace.Players;
using ZalteVan.DORVADEX.RandomNumbers;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.DORVADEX;

namespace ZalteVan.ModelSpace.Pieces
{
    [Serializable]
    [Localizable(false)]
    public class PieceDecalWearer : IPieceDecalWearer
    {
        [NonSerialized]
        static PieceDecalManager _decalManager;
        [NonSerialized]
        public static List<string> LocationList = new List<string>() { "BDecalFront", "BDecalBack", "BDecalTop", "BDecalLeft", "BDecalRight", "TDecalFront", "TDecalBack", "TDecalTop", "TDecalLeft", "TDecalRight" };
        public static List<string> SloganLocationList = new List<string>() { "TDecalLeft", "TDecalRight", "BDecalBack", "BDecalTop" };
        /// <summary>
        /// Maps a location name to a decal name; it is cleared and refilled on each
        /// RandomInitialize.
        /// </summary>
        readonly Dictionary<string, string> DecalDict = new Dictionary<string, string>();
        public PieceDecalWearer()
        {
        }
        public void AddDecal(string location, string decalName)
        {

        }
        public static void Restore(PieceDecalManager pieceDecalManager)
        {
            _decalManager = pieceDecalManager;
        }
        /// <summary>
        /// Returns null for a location with no entry; otherwise the manager turns the stored name
        /// into a texture.
        /// </summary>
        public Texture2D GetDecal(string location)
        {
            string decalStr;
            if (DecalDict.TryGetValue(location, out decalStr))
            {
                return _decalManager.GetDecal(decalStr);
            }
            return null;
        }
        public void RandomInitialize(string playerName, string unitName, int seed, GraphicsDevice device)
        {
            DecalDict.Clear();
            FluffyRandGen.Seed(seed);
            string bdecal = _decalManager.GetRandomDecalNotSlogan(playerName, false, false);
            string tdecal =  _decalManager.GetRandomDecal(playerName, false, false);
            // The second decal counts as a slogan only when its name contains "Slogan", and then
            // it is used only on the one side tSide.
            bool tIsSlogan = tdecal != null && tdecal.Contains("Slogan");
            string tSide =  SloganLocationList.GetSingleRandom<string>(FluffyRandGen.GetRandom());
            int num = 0;
            // create number
            string tempUnit = unitName.Trim();
            // Example: "A #12" gives the substring "#12", the regex matches "12", and num becomes
            // 12. With no '#', or no digits after it, num stays 0.
            int pound = tempUnit.LastIndexOfAny(new char[] { '#' });
            if (pound >= 0)
            {
                tempUnit = tempUnit.Substring(pound);
                Match match = Regex.Match(tempUnit, "[-+]?[0-9]*\\.?[0-9]+");
                if (!string.IsNullOrEmpty(match.Value))
                    num = Convert.ToInt32(match.Value);
            }

            // Precedence: the slogan side gets the slogan. TDecalLeft and TDecalRight otherwise
            // get the number texture, with the non-slogan decal used if AddNumber returns null, or
            // Blank.png when num is not positive. All other slots get the non-slogan decal, or
            // stay unset when it is null.
            foreach (string dec in LocationList)
            {
                if (tIsSlogan && dec == tSide)
                {
                    DecalDict[dec] = tdecal;
                }
                else if (dec == "TDecalLeft" || dec == "TDecalRight")
                {
                    if (num > 0)
                    {
                        string str = _decalManager.AddNumber(num, playerName, "whi1", device);
                        DecalDict[dec] = str ?? bdecal;
                    }
                    else
                    {
                        DecalDict[dec] = "Blank.png";
                    }
                }
                else if (bdecal != null)
                {
                    DecalDict[dec] = bdecal;
                }
            }
        }
    }
}
