/*
 * Loads piece decal textures from disk into a dictionary keyed by file name and hands out names
 * from it. GetDecal and the random pickers see only what LoadContent and AddNumber have put into
 * that dictionary. AddNumber loads number decals on demand. GetRandomDecal and
 * GetRandomDecalNotSlogan pick names by filtering on substrings of the file names, and GetDecal
 * turns a name back into its texture.
 */
namespace ZalteVan.ModelSpace.Pieces
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using ZalteVan.Application;
    using ZalteVan.DORVADEX;
    using ZalteVan.DORVADEX.RandomNumbers;

    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    public class PieceDecalManager
    {
        private readonly Dictionary<string, Texture2D> DecalDict = new Dictionary<string, Texture2D>();

        private ContentManager Content;

        public void LoadContent(ContentManager content, GraphicsDevice device)
        {
            // Custom files load after the standard ones, so a custom file with the same name
            // replaces the standard texture in the dictionary.
            this.LoadContent(content, device, AppPath.StandardPieceDecalPath);  //must be first
            this.LoadContent(content, device, AppPath.CustomPieceDecalPath);
        }

        private void LoadContent(ContentManager content, GraphicsDevice device, string path)
        {
            var decalInfo = new DirectoryInfo(path);
            var decalFiles = decalInfo.GetFiles();
            this.Content = content;
            foreach (var file in decalFiles)
            {
                // Any file whose name contains ".ini" is skipped, and every other file is loaded
                // as a texture.
                if (!file.Name.Contains(".ini"))
                {

                    var texture = (Texture2D)Texture2D.FromFile(device, Path.Combine(path, file.Name));
                    if (texture != null)
                    {
                        this.DecalDict[file.Name] = texture;
                    }
                }
            }
        }

        /// <summary>
        /// For example, Germans with set "A" and number 7 gives "ger_A_07.png", and any other
        /// player name gives the "rus" prefix. The file is read from the Numbers subfolder only on
        /// the first call, and later calls find it in the dictionary. A file that is not found
        /// returns null.
        /// </summary>
        public string AddNumber(int number, string playerName, string set, GraphicsDevice device)
        {
            var suffix = playerName == "Germans" ? "ger" : "rus";
            var numberString = string.Format("{0}_{1}_{2:00}.png", suffix, set, number);

            if (this.DecalDict.ContainsKey(numberString) == false)
            {
                try
                {
                    var texture = (Texture2D)Texture2D.FromFile(device, Path.Combine(AppPath.StandardPieceDecalPath + "Numbers/", numberString));
                    if (texture != null)
                    {
                        this.DecalDict[numberString] = texture;
                        return numberString;
                    }
                }
                catch (FileNotFoundException)
                {
                    return null;
                }
            }

            return numberString;
        }

        public Texture2D GetDecal(string decalName)
        {
            Texture2D decal;
            // An unknown name leaves decal unset, so null is returned.
            this.DecalDict.TryGetValue(decalName, out decal);
            return decal;
        }

        public string GetRandomDecalNotSlogan(string playerName, bool side, bool top)
        {
            string result;
            // Checking first that at least one candidate without "Slogan" exists means the retry
            // loop below can end.
            if (!this.DecalDict.Keys.Any(d => (playerName == null || d.Contains(playerName))
                && (side == false || !d.Contains("Top"))
                && (top == false || !d.Contains("Side"))
                && !d.Contains("Slogan")))
            {
                return null;
            }

            do
            {
                result = this.GetRandomDecal(playerName, side, top);
                if (result == null)
                {
                    return null;
                }
            } 
            while (result.Contains("Slogan"));

            return result;
        }

        public string GetRandomDecal(string playerName, bool side, bool top)
        {
            // A null playerName allows every name. The side flag excludes names containing "Top",
            // and the top flag excludes names containing "Side".
            var query = this.DecalDict.Keys
                .Where(d => playerName == null || d.Contains(playerName))
                .Where(d => side == false || !d.Contains("Top"))
                .Where(d => top == false || !d.Contains("Side"));
            if (query.Count() == 0)
            {
                return null;
            }

            var result = query.GetSingleRandom<string>(FluffyRandGen.GetRandom());
            // A first pick containing "Uncommon" is drawn again once, so such decals come up less
            // often. The second draw is kept whatever it is.
            if (result.Contains("Uncommon"))
            {
                result = query.GetSingleRandom<string>(FluffyRandGen.GetRandom());
            }

            return result;
        }
    }
}
