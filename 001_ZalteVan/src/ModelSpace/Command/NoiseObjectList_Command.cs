/*
 * Scatters scenery objects over the terrain texture in square cells, choosing for each cell a
 * placer from a list by comparing a Perlin noise value against each entry's level. Every placer is
 * locked before placement and unlocked and rebuilt afterwards. Cells are skipped when outside the
 * map, when a tile there lacks shrubbery, or when the shrub type does not match. Each placed item
 * also writes its placer's colour into an in-memory image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.Controllers;
using ZalteVan.Controllers.GameScene;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX.Noise;
using ZalteVan.DORVADEX.RandomNumbers;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Point = System.Drawing.Point;

namespace ZalteVan.ModelSpace.Command {
    public class NoiseObjectList_Command : ICommand {
        /// <summary>
        /// Pairs a placer with the noise level it needs to exceed. The constructor leaves
        /// VarianceChance at 0, so random substitution only happens when a caller sets it.
        /// </summary>
        public class PlacerAndLevel {
            public IPlacer Placer;
            public float Level;
            public int Selfishness;
            public float VarianceChance;
            public bool IsRare;

            public PlacerAndLevel(IPlacer placer, float level, int selfishness, bool isRare) {
                Placer = placer;
                Level = level;
                Selfishness = selfishness;
                IsRare = isRare;
            }
        }

        public NoiseObjectList_Command(GameScene scene, IEnumerable<PlacerAndLevel> aList,
            string shrubType, float maxDensity, float noiseScale) {
            Executor = new Invoker(() => {
				{
					// A null list returns before any placer is locked.
					if (aList == null) return;
					var placerAndLevelList = aList.ToList();
					foreach (var pal in placerAndLevelList) {
						pal.Placer.Lock();
					}
					var image = new Color[scene.Terrain.GetTextureWidth()*scene.Terrain.GetTextureHeight()];
					var colorList = new List<Color>
					                {
					                    Color.Red,
					                    Color.Orange,
					                    Color.Yellow,
					                    Color.Green,
					                    Color.Blue,
					                    Color.Indigo,
					                    Color.Violet,
					                    Color.Gray,
					                    Color.Cyan,
					                    Color.Pink
					                };

					// Shift convert from coordinates range 0..1 to the texture space
					const float step = 12;
					var random = new Random();
					var noise = new PerlinNoise(random.Next());

					// Texture z runs negative and is negated into TexCoord. With a 1536-wide
					// texture and a step of 12, columns are 0, 12, …, 1524: 128 cells per row.
					for (float timesz = 0; timesz > -scene.Terrain.GetTextureHeight(); timesz -= step) {
						for (float timesx = 0; timesx < scene.Terrain.GetTextureWidth(); timesx += step) {
							var texCoord = (WorldCoord) new TexCoord(timesx, -timesz);
							if (!scene.HexMap.IsWithinMapLimits((MapCoord) texCoord)) continue;

							var mapCoord = (MapCoord) texCoord;
							// The sum counts tiles without shrubbery, so the cell is skipped if
							// any tile lacks it; a hex with no tiles passes.
							if (scene.HexMap.GetIMapTiles(mapCoord).Sum(t => t.HasShrubbery() ? 0 : 1) != 0) continue;
							if (shrubType != null && IsRightTypeOfShrub(scene, shrubType, mapCoord) == false) {
								continue;
							}
							var noiseV = noise.Noise(noiseScale*timesx/scene.Terrain.GetTextureWidth(),
							                              -noiseScale*timesz/scene.Terrain.GetTextureHeight());


							IPlacer placer = null;
							var color = Color.White;
							var colorQueue = colorList.GetEnumerator();
							// List order matters: the first non-rare entry whose level is below
							// the noise wins. With levels 0.3 then 0.0 and noise 0.1, the second
							// entry is chosen.
							foreach (var pal in placerAndLevelList.Where(pal => pal.IsRare == false)) {
								colorQueue.MoveNext();
								if (pal.Level < noiseV) {
									placer = pal.Placer;
									color = colorQueue.Current;
									// The random substitute is redrawn up to five times while it
									// is rare, so a rare placer can still end up chosen.
									if (FluffyRandGen.NextFloat() < pal.VarianceChance) {
										var randomPal = placerAndLevelList.GetSingleRandom(FluffyRandGen.GetRandom());
										if (randomPal.IsRare) {
											randomPal = placerAndLevelList.GetSingleRandom(FluffyRandGen.GetRandom());
										}
										if (randomPal.IsRare) {
											randomPal = placerAndLevelList.GetSingleRandom(FluffyRandGen.GetRandom());
										}
										if (randomPal.IsRare) {
											randomPal = placerAndLevelList.GetSingleRandom(FluffyRandGen.GetRandom());
										}
										if (randomPal.IsRare) {
											randomPal = placerAndLevelList.GetSingleRandom(FluffyRandGen.GetRandom());
										}
										if (randomPal.IsRare) {
											randomPal = placerAndLevelList.GetSingleRandom(FluffyRandGen.GetRandom());
										}
										placer = randomPal.Placer;
									}
									break;
								}
							}
							if (placer == null) continue;
							// With noise 0.2 and maxDensity 5, 6 items are placed. A maxDensity
							// below 1 acts instead as the chance of placing exactly one.
							var howMany = (int) ((noiseV + 1)*maxDensity);
							if (maxDensity < 1) {
								if (FluffyRandGen.NextFloat() >= maxDensity) {
									continue;
								}
								howMany = 1;
							}
							for (int i = 0; i < howMany; ++i) {
								// Each item is jittered randomly within its 12-texel cell.
								var nudgeX = (float) (timesx + random.NextDouble()*step);
								var nudgeZ = (float) (timesz - random.NextDouble()*step);
								var distortedTexCoord = new TexCoord(nudgeX, -nudgeZ);
								var distortedWorldCoordGround = (WorldCoord) distortedTexCoord;
								var height = scene.Terrain.GetExactHeightAt(
									new WorldCoord(distortedWorldCoordGround.x, 0, distortedWorldCoordGround.z));
								// Water items need a height within 0.9 to 1.1 times the water
								// height. Other types, except Deeps and Swamp, need more than 1.15
								// times.
								if (shrubType == "Water") {
									if (height < scene.Scenario.WaterProperty.Height * 0.9f) continue;
									if (height > scene.Scenario.WaterProperty.Height * 1.1f) continue;
								}
								else {
									if (shrubType != "Deeps" && shrubType != "Swamp") {
										if (height < scene.Scenario.WaterProperty.Height * 1.15f) continue;
									}
								}
								height = scene.Terrain.GetExactHeightAtOrJustUnderWater(distortedWorldCoordGround.x,
									distortedWorldCoordGround.z);
								var distortedWorldCoord = new WorldCoord(distortedWorldCoordGround.x, height,
									distortedWorldCoordGround.z);

								placer.Place(distortedWorldCoord,
								             new MapViewAssociation(mapCoord, null, null));
								// Jitter can push a point past the texture edge, so the image
								// write is bounds-checked. The index is x plus row times width.
								if (nudgeZ <= 0
								    && nudgeZ > -scene.Terrain.GetTextureHeight()
								    && nudgeX >= 0
								    && nudgeX < scene.Terrain.GetTextureWidth()) {
									image[(int) nudgeX + -((int) nudgeZ)*scene.Terrain.GetTextureWidth()] = color;
								}
							}
						}
					}
					foreach (var pal in placerAndLevelList) {
						pal.Placer.Unlock();
						pal.Placer.Rebuild();
					}
				}
			});
        }

        /// <summary>
        /// Uses a substring test, so a shrubType such as "ForestSwamp" matches tiles of type
        /// "Swamp".
        /// </summary>
        static bool IsRightTypeOfShrub(GameScene scene, string shrubType, MapCoord mapCoord) {
            foreach (var hexProperty in scene.HexMap.GetIMapTiles(mapCoord)) {
                if (hexProperty.ShrubType() != null && shrubType.Contains(hexProperty.ShrubType())) {
                    return true;
                }
            }
            return false;
        }

        static bool HasAnyShrubTypes(GameScene scene, MapCoord mapCoord) {
            foreach (var hexProperty in scene.HexMap.GetIMapTiles(mapCoord)) {
                if (hexProperty.ShrubType() != null) {
                    return true;
                }
            }
            return false;
        }
    }
}
