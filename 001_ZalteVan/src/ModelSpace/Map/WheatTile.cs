/*
 * Wheat field tile that costs nothing to enter, provides cover for hiding, has no shrubbery and
 * draws billboards under the prefix "Wheat". Its billboard layout reseeds the shared random
 * generator from the hex position. It then lays two passes of ten rows by ten points on a randomly
 * rotated grid around the centre. Each point is kept by chance against sceneryDensity and moved by
 * a small random offset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Map
{
	[Serializable]
    public class WheatTile : MapTile, IMapTile
    {
		private const string Name = "Wheat";

		string IMapTile.GetName()
		{
			return Name;
		}

		int IMapTile.GetMoveCost(Piece piece)
		{
			return 0;
		}

		Color IMapTile.GetColor()
		{
			return new Color(210, 210, 0);
		}

		void IMapTile.SetProperty(Directions d, HexDir dir, IHexMap map, MapCoord c)
		{
		}

        bool IMapTile.HasShrubbery()
        {
            return false;
        }

        int IMapTile.GetDiffuseAtlasIndex()
        {
            return 6;
        }

        IEnumerable<WorldCoord> IMapTile.GetBillboardCoordinates(IHexMap map, WorldCoord wcCenter)
        {
            double sceneryDensity = OptionManager.Instance.SceneryDensity;
			List<WorldCoord> coords = new List<WorldCoord>();
            WorldCoord hexsize = WorldCoord.GetHexSizeInWorldCoord();
            MapCoord mcCenter = (MapCoord)wcCenter;
            hexsize.z = Math.Abs(hexsize.z);
            // Every hex in the same 4 × 4 block of map coordinates gets the same seed, so its
            // rotation and keep decisions repeat across calls. For U = 5 and V = 13 the seed is 1
            // + 3 × 10000 = 30001.
            FluffyRandGen.Seed((int)(mcCenter.U / 4) + (int)(mcCenter.V / 4) * 10000);

            double angle1 = (FluffyRandGen.NextFloat() * ((float)Math.PI * 2));
            double angle2 = angle1 + ((float)Math.PI / 2);
            // dx steps 0.4 along a row and dz, at right angles to it, spaces rows 0.85 apart.
            // Starting at −5 dz places the ten rows from −5 dz to +4 dz of the centre.
            Vector2 dx = new Vector2((float)Math.Cos(angle1), (float)Math.Sin(angle1)) * 0.4f;
            Vector2 dz = new Vector2((float)Math.Cos(angle2), (float)Math.Sin(angle2)) * 0.85f;
            Vector2 startPos1 = new Vector2((float)wcCenter.x - dz.X * 5f, (float)wcCenter.z - dz.Y * 5f);
            Vector2 p1 = startPos1;
            for (int i = 0; i < 10; i++)
            {
                p1 = startPos1;
                for (int j = 0; j < 10; j++)
                {
                    if (FluffyRandGen.NextDouble() < sceneryDensity)
                    {
                        // The jitter is RandomHexBox scaled by 0.05, and only its x and z are
                        // applied, which breaks up the regular grid.
                        WorldCoord randomPos1 = WorldCoord.RandomHexBox() * 0.05f;
                        Vector2 p2 = p1 + new Vector2(randomPos1.x, randomPos1.z);
                        AddIfInHex(map, p2, mcCenter, coords);
                    }
                    p1 += dx;
                }
                startPos1 += dz;
            }
            // Resetting startPos1 lets the second pass cover the same rows while walking −dx, the
            // other side of each row start.
            startPos1 = new Vector2((float)wcCenter.x - dz.X * 5f, (float)wcCenter.z - dz.Y * 5f); ;
            for (int i = 0; i < 10; i++)
            {
                p1 = startPos1;
                for (int j = 0; j < 10; j++)
                {
                    if (FluffyRandGen.NextDouble() < sceneryDensity)
                    {
                        WorldCoord randomPos = WorldCoord.RandomHexBox() * 0.05f;
                        Vector2 p2 = p1 + new Vector2(randomPos.x, randomPos.z);
                        AddIfInHex(map, p2, mcCenter, coords);
                    }
                    p1 -= dx;
                }

                startPos1 += dz;
            }

            return coords;
        }

	    List<string> IMapTile.GetModelAndBillboardPrefixList()
	    {
            return new List<string>() { Name };
	    }

        bool IMapTile.DoesProvideCoverForHiding()
        {
            return true;
        }

        bool IMapTile.SetInParser()
        {
            return true;
        }

        string IMapTile.GetTooltip()
        {
            return Resources.WheatTile_GetTooltip_Wheat___Provides_Cover;
        }
    }
}
