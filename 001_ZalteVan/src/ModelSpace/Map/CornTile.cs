/*
 * Corn terrain: infantry pay 1 to enter, wheeled and tracked movers pay 0, and it gives cover for
 * hiding. Its billboards are scattered on two grids from a seeded generator, so the layout comes
 * out the same on every call.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX.RandomNumbers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Map
{
  [Serializable]
  public class CornTile : MapTile, IMapTile
  {
    const string Name = "Corn";

    string IMapTile.GetName() { return Name; }

    int IMapTile.GetMoveCost(Piece piece)
    {
      switch (piece.Mover.GetTerrainMoveType())
      {
        case TerrainMoveType.InfantryTerrain: return 1;
        case TerrainMoveType.WheelTerrain: return 0;
        case TerrainMoveType.TankTerrain: return 0;
        default: return 1;
      }
    }
    
    Color IMapTile.GetColor() { return Color.Yellow; }

    void IMapTile.SetProperty(Directions d, HexDir dir, IHexMap map, MapCoord c)
    {
    }

    bool IMapTile.HasShrubbery() { return false; }
    int IMapTile.GetDiffuseAtlasIndex() { return 7; }
    
    IEnumerable<WorldCoord> IMapTile.GetBillboardCoordinates(IHexMap map, WorldCoord wcCenter)
    {
      double sceneryDensity = OptionManager.Instance.SceneryDensity;
      var list = new List<WorldCoord>();
      WorldCoord hexSize = WorldCoord.GetHexSizeInWorldCoord();
      MapCoord center = (MapCoord)wcCenter;
      hexSize.z = Math.Abs(hexSize.z);      
      // The seed comes from U and V each divided by 4 and truncated, e.g. U 9 and V 5 give 2 + 1 *
      // 10000 = 10002. Hexes in the same block of coordinates therefore share a seed, and with it
      // the same row angle and pick pattern.
      FluffyRandGen.Seed((int)(center.U / 4f) + (int)(center.V / 4f) * 10000);

      // This is the first draw after seeding; the order of all the draws below fixes the layout,
      // so adding or reordering a draw changes the corn in every hex.
      double angle = FluffyRandGen.NextFloat() * MathHelper.TwoPi;
      double perpAngle = angle + MathHelper.PiOver2;

      // Plants in a row sit 0.4 apart along the angle, and each new row steps 0.85 along the
      // perpendicular.
      Vector2 leftToRight = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * .4f;
      Vector2 downToUp = new Vector2((float)Math.Cos(perpAngle), (float)Math.Sin(perpAngle)) * .85f;

      // Starting five row steps back, the ten rows span from -4.25 to +3.4 along the
      // perpendicular.
      Vector2 cut = new Vector2(wcCenter.x - downToUp.X * 5, wcCenter.z - downToUp.Y * 5);
      Vector2 v1= cut;

      for (int row = 0; row < 10; row++)
      {
        v1 = cut;
        for (int col = 0; col < 10; col++)
        {
          // A draw is used for every grid point whether or not the point is kept, so changing the
          // density thins the corn without shifting the later draws.
          if (FluffyRandGen.NextDouble() < sceneryDensity)
          {
            AddIfInHex(map, v1, center, list);
          }
          v1 += leftToRight;
        }
        cut += downToUp;
      }

      // The second pass starts one step to the left of the first and walks leftward, covering
      // offsets -0.4 to -4.0 where the first pass covered 0 to 3.6.
      cut = new Vector2(wcCenter.x - downToUp.X * 5 - leftToRight.X, wcCenter.z - downToUp.Y * 5 - leftToRight.Y);
      for (int row = 0; row < 10; row++)
      {
        v1 = cut;
        for (int col = 0; col < 10; col++)
        {
          if (FluffyRandGen.NextDouble() < sceneryDensity)
          {
            AddIfInHex(map, v1, center, list);
          }
          v1 -= leftToRight;
        }
        cut += downToUp;
      }

      return list;
    }

    List<string> IMapTile.GetModelAndBillboardPrefixList()
    {
      return new List<string>(){Name};
    }
    
    bool IMapTile.DoesProvideCoverForHiding() { return true; }

    bool IMapTile.SetInParser() { return true; }

    string IMapTile.GetTooltip()
    {
      return Properties.Resources.CornTile_GetTooltip_Corn___Provides_Cover__Foot__1_AP;
    }
  }
}
