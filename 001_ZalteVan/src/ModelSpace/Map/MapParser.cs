/*
 * Turns a painted input image into map data. Each pixel is mapped to a hex and its color is
 * matched against the parser-enabled tile colors and a fixed table of height colors. The match
 * either sets a tile, records a directional edge property or records a height for that hex, and
 * exact orange pixels also bound the map limits. A second pass writes the per-hex heights into the
 * terrain, which is blurred twice, rebuilt and saved beside the input as a bitmap. Progress goes
 * out through the static ParserSubject, and MapParsing fires at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.DORVADEX.Euclid;
using Color=Microsoft.Xna.Framework.Graphics.Color;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Map
{
    internal class MapParser
    {
        public delegate void MapParsingEventHandler(Subject subject);

        /// <summary>
        /// Static, so subscribers hear from every parser instance; it receives the shared
        /// ParserSubject when Parse finishes.
        /// </summary>
        public static event MapParsingEventHandler MapParsing;

        public static Subject ParserSubject = new Subject();

        public const float DefaultHeight = 50.0f;

        private readonly Dictionary<Color, float> HeightColorDict =
            new Dictionary<Color, float>();

        /// <summary>
        /// Height chosen per hex, filled in the first pixel pass and read in the second; hexes
        /// never written fall back to DefaultHeight.
        /// </summary>
        private readonly Dictionary<MapCoord, float> HeightDict =
            new Dictionary<MapCoord, float>();

        private readonly HexMap Map;
        private readonly Terrain Terrain;
        private readonly string InputTextureName;
        private Texture2D Input;
        private readonly GraphicsDevice Device;

        /// <summary>
        /// Only pixels of exactly this color feed growingRect; near matches do not count.
        /// </summary>
        private readonly Color EdgeColor = new Color(255, 156, 0);

        // constructor
        public MapParser(HexMap map, Terrain terrain, string inputTextureName, GraphicsDevice device)
        {
            // With no name given, the user is asked for a file. If the dialog is cancelled, every
            // field stays unset and ClearNames is skipped, so Parse later finds no texture and
            // returns without changing anything.
            if (inputTextureName == null)
            {
                inputTextureName = PickFilename();
            }
            if (inputTextureName == null)
            {
                return;
            }
            InputTextureName = inputTextureName;
            Map = map;
            Device = device;
            Terrain = terrain;
            Map.ClearNames();
            InitHeightDict();
        }

        /// <summary>
        /// Blue maps to 0, two colors map to 25, white maps to DefaultHeight, and four successively
        /// darker colors map to 100 through 250. Pure white never reaches this table because
        /// GetBestMapTile returns early for it, so the white entry only catches near-white pixels.
        /// </summary>
        private void InitHeightDict()
        {
            HeightColorDict.Add(Color.Blue, 0.0f);
            HeightColorDict.Add(new Color(220, 220, 220), 25);
            HeightColorDict.Add(new Color(0, 255, 255), 25);
            HeightColorDict.Add(new Color(255, 255, 255), DefaultHeight);
            HeightColorDict.Add(new Color(216, 173, 86), 100);
            HeightColorDict.Add(new Color(159, 127, 63), 150);
            HeightColorDict.Add(new Color(131, 105, 52), 200);
            HeightColorDict.Add(new Color(100, 80, 40), 250);
        }

        private static string PickFilename()
        {
            var openDialog = new OpenFileDialog();
            openDialog.Title = Resources.MapParser_PickFilename_Open_Input_Map;
            openDialog.InitialDirectory = Application.AppPath.CustomMapsPath;
            openDialog.Filter = Resources.MapParser_PickFilename_Input_Jpeg_files + " (*_input.JPG)|*_input.jpg";
            openDialog.FilterIndex = 2;
            openDialog.RestoreDirectory = true;

            string filePath = null;
            if (openDialog.ShowDialog() == DialogResult.OK)
            {
                filePath = openDialog.FileName;
            }
            return filePath;
        }

        private void LoadInputTexture()
        {
            if (InputTextureName == null)
            {
                return;
            }

            Input = (Texture2D)Texture.FromFile(Device, InputTextureName);
        }

        public void Parse()
        {
            LoadInputTexture();

            if (Input == null)
            {
                return;
            }

            ParserSubject.Report(Resources.MapParser_Parse_Texture_Loaded);

            var growingRect = new GrowingRectOnHexGrid();

            // The lock is held through the whole pixel pass, while tiles are set without
            // rebuilding. The caller's value is put back before the single rebuild at the end.
            bool tileLocked = Map.TextureLocked;
            Map.TextureLocked = true;

            var data = new Color[Input.Width * Input.Height];
            Input.GetData(data);
            for (int i = 0; i < data.Length; i++)
            {
                // For every pixel the previous message is cleared, then the phase and an i / total
                // counter are reported.
                ParserSubject.Report(Controllers.Reports.ObserverMsg.ClearMessage);
                ParserSubject.Report(Resources.MapParser_Parse_Iterating_Input_Data_for_Tile_Info);
                ParserSubject.Report(String.Format("{0} / {1}", i, data.Length));
                Color col = data[i];
                IMapTile bestMapTile = null;
                float? height;
                bestMapTile = GetBestMapTile(col, out height);

                MapCoord mapCoord = GetMapCoord(i);

                // A matched height color takes the pixel; tile handling runs only when no height
                // matched, and GetBestMapTile never returns both.
                if (height != null)
                {
                    float lookupHeight;
                    // When the hex already has a height, a stored default can be overwritten by
                    // anything, but a non-default value is never overwritten by DefaultHeight.
                    // Above the default the highest value wins; at or below it the latest pixel
                    // wins. Example: stored 100, then 150 gives 150, then 50 is skipped, then 25
                    // gives 25.
                    if (HeightDict.TryGetValue(mapCoord, out lookupHeight))
                    {
                        // found something
                        if (lookupHeight == DefaultHeight
                            || height.Value != DefaultHeight)
                        {
                            if (height.Value > DefaultHeight)
                            {
                                HeightDict[mapCoord] = Math.Max(HeightDict[mapCoord], height.Value);
                            }
                            else
                            {
                                HeightDict[mapCoord] = height.Value;
                            }
                        }
                    }
                    else
                    {
                        HeightDict[mapCoord] = height.Value;
                    }
                }
                else
                {
                    if (bestMapTile != null)
                    {
                        // Edge-type tiles are not painted onto the hex. The pixel one row further
                        // and the pixel one to the right are sampled, and an edge is recorded only
                        // where that neighbor lies in a different hex.
                        if (bestMapTile.IsCenterToEdge())
                        {
                            // choose a spot directly to the left and below
                            int nextIndex = i + Input.Width;
                            if (mapCoord != GetMapCoord(nextIndex)) // prevent setting ones own mapOr
                            {
                                SetEdgeProperty(mapCoord, data, bestMapTile, nextIndex);
                            }

                            nextIndex = i + 1;
                            if (mapCoord != GetMapCoord(nextIndex)) // prevent setting ones own mapOr
                            {
                                SetEdgeProperty(mapCoord, data, bestMapTile, nextIndex);
                            }
                        }
                        else
                        {
                            // Ordinary tiles overwrite the hex, so the last matching pixel in scan
                            // order decides its tile.
                            Map.SetTileWithoutRebuilding(mapCoord, bestMapTile);
                        }
                    }
                }

                if (col == EdgeColor)
                {
                    growingRect.Consider(mapCoord.U, mapCoord.V);
                }
            }

            ParserSubject.Report(Resources.MapParser_Parse_Building_Height_Map);

            // Every pixel takes its hex's height, so the heightmap is flat within each hex until
            // the two blurs soften the steps between hexes.
            for (int i = 0; i < data.Length; i++)
            {
                // Get height data
                float u = (float) (Input.Width - (i % Input.Width)) / (float) Input.Width;
                float v = (float) (i / Input.Width) / (float) Input.Height;

                MapCoord mapCoord = GetMapCoord(i);
                float height;
                if (!HeightDict.TryGetValue(mapCoord, out height))
                {
                    height = DefaultHeight;
                }

                Terrain.SetHeight(u, v, height);
            }

            Input.Dispose();

            Terrain.HeightBlur(1);
            Terrain.HeightBlur(1);

            Map.TextureLocked = tileLocked;

            ParserSubject.Report(Resources.MapParser_Parse_Rebuilding_Terrain_Mesh);
            Map.BuildTerrainTextureWithTiles();
            Terrain.RefreshTerrainMesh();

            ParserSubject.Report(Resources.MapParser_Parse_Saving_Output_Height_Map);

            // For example, map_input.jpg becomes map_height.bmp; the first replacement is
            // case-sensitive, the extension one is not.
            string heightMapName = InputTextureName.Replace("_input", "_height");
            heightMapName = Regex.Replace(heightMapName, @"\.jpg", ".bmp", RegexOptions.IgnoreCase);
            Terrain.SaveHeightMap(heightMapName);

            // Limits are set only if at least one edge pixel was seen. The smallest values give
            // the upper-right limit, and the largest, with X raised by one, give the bottom-left.
            if (growingRect.MinX != null && growingRect.MinY != null)
            {
                Map.Save.SetMapLimitUpperRight(new MapCoord(growingRect.MinX.Value, growingRect.MinY.Value), Map);
            }

            if (growingRect.MaxY != null && growingRect.MaxX != null)
            {
                Map.Save.SetMapLimitBottomLeft(new MapCoord(growingRect.MaxX.Value + 1, growingRect.MaxY.Value), Map);
            }

            MapParsing(ParserSubject);
        }

        private void SetEdgeProperty(MapCoord mapCoord, Color[] data, IMapTile bestMapTile, int textureIndex)
        {
            float? height;
            height = null;
            // The bounds check comes first, so an index past the last pixel is ignored. The
            // neighbor must resolve to the very same tile instance, compared by reference.
            if (textureIndex < data.Length && GetBestMapTile(data[textureIndex], out height) == bestMapTile
                && mapCoord != GetMapCoord(textureIndex))
            {
                // The expected case
                Directions fromWhatDir = HexDir.CalcDir(GetMapCoord(textureIndex), mapCoord);
                // The property is set on this hex for the direction that runs from the neighbor's
                // hex to this one.
                bestMapTile.SetProperty(fromWhatDir, new HexDir(fromWhatDir), Map, mapCoord);
            }
        }

        private MapCoord GetMapCoord(int i)
        {
            // u runs from 1 at the first column down to 1/Width at the last, so columns are read
            // mirrored: with Width 100, i 0 gives u 1.0 and i 99 gives 0.01. v is the row index
            // divided by the height.
            float u = (float)(Input.Width - (i % Input.Width)) / (float)Input.Width;
            float v = (float)(i / Input.Width) / (float)Input.Height;

            if (u < 0
                || u > 1
                || v < 0
                || v > 1)
            {
                System.Diagnostics.Debugger.Break();
            }

            // The fractions are scaled to the terrain texture size, with v negated, and the
            // texture coordinate is then converted to a hex coordinate.
            var tex = new TexCoord(Terrain.GetTextureWidth() * u, -Terrain.GetTextureHeight() * v);
            var mapOr = (MapCoord)tex;
            return mapOr;
        }

        private IMapTile GetBestMapTile(Color col, out float? height)
        {
            height = null;
            double? lowestDouble = null;
            IMapTile mapTile = null;

            // Pure white counts as blank: no tile and no height.
            if (col.R == 255
                && col.G == 255
                && col.B == 255)
            {
                return null;
            }

            // check the tiles first
            foreach (IMapTile testTile in AllTiles.List.Where(x => x.SetInParser()))
            {
                // Closeness is the squared RGB distance, accepted below 150. A pixel off by 5 in
                // each channel scores 75 and matches; one off by 8 in each scores 192 and does
                // not. Only tiles whose SetInParser is true take part.
                double colDist = Math.Pow(col.R - testTile.GetColor().R, 2)
                                     + Math.Pow(col.G - testTile.GetColor().G, 2)
                                     + Math.Pow(col.B - testTile.GetColor().B, 2);
                if (colDist < 150)
                {
                    if (lowestDouble == null || lowestDouble.Value > colDist)
                    {
                        lowestDouble = colDist;
                        mapTile = testTile;
                    }
                }
            }

            // check the heights second
            foreach (Color heightColorKey in HeightColorDict.Keys)
            {
                double colDist = Math.Pow(col.R - heightColorKey.R, 2)
                                     + Math.Pow(col.G - heightColorKey.G, 2)
                                     + Math.Pow(col.B - heightColorKey.B, 2);
                if (colDist < 150)
                {
                    // Height colors are checked after tiles and win only when strictly closer, so
                    // a tie keeps the tile. Winning clears mapTile, so the caller gets either a
                    // tile or a height, never both.
                    if (lowestDouble == null || lowestDouble.Value > colDist)
                    {
                        lowestDouble = colDist;
                        height = HeightColorDict[heightColorKey];
                        mapTile = null;
                    }
                }
            }

            return mapTile;
        }
    }
}
