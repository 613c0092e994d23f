/*
 * Heavy-woods terrain: it sets movement costs by mover type, blocks sight at height 2, and gives a
 * defense bonus against direct fire except from mortars. It also supplies instanced tree and
 * ground-cover scenery. The scenery is placed and varied through FluffyRandGen without reseeding
 * here, so the results follow whatever state the generator was left in. The billboard and tree
 * coordinate methods return null, so this tile gives positions only through
 * GetInstancedSceneryCoordinates, and names come from a weighted prefix list.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX.RandomNumbers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color=Microsoft.Xna.Framework.Graphics.Color;
namespace ZalteVan.ModelSpace.Map
{
  [Serializable]
  public class ForestTile : MapTile, IMapTile
  {
    const string Name = "Woods";

    string IMapTile.GetName() { return Name; }

    int IMapTile.GetMoveCost(Piece piece)
    {
      // Wheeled movers get CohConstants.InfiniteCost, tracked movers 2, and infantry or any other
      // type 1.
      switch (piece.Mover.GetTerrainMoveType())
      {
        case TerrainMoveType.InfantryTerrain: return 1;
        case TerrainMoveType.WheelTerrain: return Conflict_of_Heroes.CohConstants.InfiniteCost;
        case TerrainMoveType.TankTerrain: return 2;
        default: return 1;
      }
    }

    Color IMapTile.GetColor() { return Color.ForestGreen; }

    float IMapTile.GetHeight() { return 2; }
    /// <summary>
    /// Ignores the height argument and blocks sight at every height.
    /// </summary>
    bool IMapTile.DoesBlockSight(float height) { return true; }
    bool IMapTile.DoesProvideCoverForHiding() { return true; }

    /// <summary>
    /// Overrides the base modifier: 2 for any attacker that is not a mortar, including a null
    /// attacker, and 0 when the attacker is a mortar.
    /// </summary>
    protected override int DefenseModf(IHexMap map, Piece attacker, Piece target)
    {
      return (attacker != null && attacker.IsMortar) ? 0 : 2;
    }

    /// <summary>
    /// Returns 0 against artillery whatever the map or target.
    /// </summary>
    int IMapTile.DefenseModfVsArtillery(IHexMap map, Piece target)
    {
      return 0;
    }
    
    bool IMapTile.SetInParser() { return true; }

    int IMapTile.GetDiffuseAtlasIndex() { return 2; }

    string IMapTile.GetTreePrefix() {return "Trees/Pine";}

    /// <summary>
    /// Returns null, not an empty sequence.
    /// </summary>
    IEnumerable<WorldCoord> IMapTile.GetTreeCoordinates(IHexMap map, WorldCoord center) { return null; }

    void IMapTile.InstancedSceneryInfo(out int number, out float scale, out Color tint)
    {
      number = 30;
      // Scale adds 0.5 and three draws each scaled by 0.16, then multiplies the sum by 0.05. With
      // draws between 0 and 1 it lies between 0.025 and 0.049, and because three draws are added
      // it tends toward the middle.
      scale = (.5f + FluffyRandGen.NextFloat() * .16f + FluffyRandGen.NextFloat() * .16f + FluffyRandGen.NextFloat() * .16f) * .05f;
      // Red and green add 100 to Next(155), and blue adds 230 to Next(25). If Next(n) yields 0 to
      // n-1, red and green range from 100 to 254 and blue from 230 to 254, so blue stays near full
      // while red and green vary.
      tint = new Color((byte)(FluffyRandGen.Next(155) + 100), (byte)(FluffyRandGen.Next(155) + 100), (byte)(FluffyRandGen.Next(25) + 230));
    }

    IEnumerable<WorldCoord> IMapTile.GetInstancedSceneryCoordinates(IHexMap map, WorldCoord center)
    {
      List<WorldCoord> list = new List<WorldCoord>();
      WorldCoord hexSize = WorldCoord.GetHexSizeInWorldCoord();
      // The z size is made positive so the range below runs from low to high whatever its sign in
      // world space.
      hexSize.z = Math.Abs(hexSize.z);
      
      double sceneryDensity = OptionManager.Instance.SceneryDensity;
      // The count is truncated, e.g. density 0.75 gives 7 trees, and any density under 0.1 gives
      // none.
      int count = (int)(10 * sceneryDensity);
      for (int i = 0; i < count; i++)
      {
        // Each point lies within 0.34 of the hex size on either side of the center on x and z,
        // e.g. a hex width of 10 gives x from center-3.4 to center+3.4.
        float x = center.x - hexSize.x * .34f + hexSize.x * FluffyRandGen.NextFloat() * .34f * 2;
        float z = center.z - hexSize.z * .34f + hexSize.z * FluffyRandGen.NextFloat() * .34f * 2;
        // Height is sampled from the terrain at the chosen x and z, so each point sits on the
        // ground.
        float y = map.GetExactTerrainHeight(new WorldCoord(x, 0, z));
        list.Add(new WorldCoord(x, y, z));
      }

      return list;
    }
    IEnumerable<WorldCoord> IMapTile.GetBillboardCoordinates(IHexMap map, WorldCoord center) { return null; }
    
    List<string> IMapTile.GetModelAndBillboardPrefixList()
    {
      // Names repeat as weights. Each HvWoods pine variant appears 12 times, each ground-cover
      // variant 6 times, and each bare or dead pine once, across the 82 entries. A uniform pick by
      // index therefore favours living pines and ground cover.
      return new List<string>()
      { "HvWoods_pine01_Resize_NoCull", "HvWoods_pine02_Resize_NoCull", "HvWoods_pine01var_Resize_NoCull", "HvWoods_pine02var_Resize_NoCull",
        "HvWoods_pine01_Resize_NoCull", "HvWoods_pine02_Resize_NoCull", "HvWoods_pine01var_Resize_NoCull", "HvWoods_pine02var_Resize_NoCull",
        "HvWoods_pine01_Resize_NoCull", "HvWoods_pine02_Resize_NoCull", "HvWoods_pine01var_Resize_NoCull", "HvWoods_pine02var_Resize_NoCull",
        "HvWoods_pine01_Resize_NoCull", "HvWoods_pine02_Resize_NoCull", "HvWoods_pine01var_Resize_NoCull", "HvWoods_pine02var_Resize_NoCull",
        "HvWoods_pine01_Resize_NoCull", "HvWoods_pine02_Resize_NoCull", "HvWoods_pine01var_Resize_NoCull", "HvWoods_pine02var_Resize_NoCull",
        "HvWoods_pine01_Resize_NoCull", "HvWoods_pine02_Resize_NoCull", "HvWoods_pine01var_Resize_NoCull", "HvWoods_pine02var_Resize_NoCull",
        "HvWoods_pine01_Resize_NoCull", "HvWoods_pine02_Resize_NoCull", "HvWoods_pine01var_Resize_NoCull", "HvWoods_pine02var_Resize_NoCull",
        "HvWoods_pine01_Resize_NoCull", "HvWoods_pine02_Resize_NoCull", "HvWoods_pine01var_Resize_NoCull", "HvWoods_pine02var_Resize_NoCull",
        "HvWoods_pine01_Resize_NoCull", "HvWoods_pine02_Resize_NoCull", "HvWoods_pine01var_Resize_NoCull", "HvWoods_pine02var_Resize_NoCull",
        "HvWoods_pine01_Resize_NoCull", "HvWoods_pine02_Resize_NoCull", "HvWoods_pine01var_Resize_NoCull", "HvWoods_pine02var_Resize_NoCull",
        "HvWoods_pine01_Resize_NoCull", "HvWoods_pine02_Resize_NoCull", "HvWoods_pine01var_Resize_NoCull", "HvWoods_pine02var_Resize_NoCull",
        "HvWoods_pine01_Resize_NoCull", "HvWoods_pine02_Resize_NoCull", "HvWoods_pine01var_Resize_NoCull", "HvWoods_pine02var_Resize_NoCull",
        "GroundCover_Pine01_NoCull_Resize", "GroundCover_Pine02_NoCull_Resize", "GroundCover_Pine03_NoCull_Resize", "GroundCover_Pine04_NoCull_Resize", "GroundCover_Pine05_NoCull_Resize",
        "GroundCover_Pine01_NoCull_Resize", "GroundCover_Pine02_NoCull_Resize", "GroundCover_Pine03_NoCull_Resize", "GroundCover_Pine04_NoCull_Resize", "GroundCover_Pine05_NoCull_Resize",
        "GroundCover_Pine01_NoCull_Resize", "GroundCover_Pine02_NoCull_Resize", "GroundCover_Pine03_NoCull_Resize", "GroundCover_Pine04_NoCull_Resize", "GroundCover_Pine05_NoCull_Resize",
        "GroundCover_Pine01_NoCull_Resize", "GroundCover_Pine02_NoCull_Resize", "GroundCover_Pine03_NoCull_Resize", "GroundCover_Pine04_NoCull_Resize", "GroundCover_Pine05_NoCull_Resize",
        "GroundCover_Pine01_NoCull_Resize", "GroundCover_Pine02_NoCull_Resize", "GroundCover_Pine03_NoCull_Resize", "GroundCover_Pine04_NoCull_Resize", "GroundCover_Pine05_NoCull_Resize",
        "GroundCover_Pine01_NoCull_Resize", "GroundCover_Pine02_NoCull_Resize", "GroundCover_Pine03_NoCull_Resize", "GroundCover_Pine04_NoCull_Resize", "GroundCover_Pine05_NoCull_Resize",
        "HvWoods_pine01bare_Resize_NoCull", "HvWoods_pine01dead_Resize_NoCull", "HvWoods_pine02bare_Resize_NoCull", "HvWoods_pine02dead_Resize_NoCull" };
    }

    string IMapTile.GetTooltip()
    {
      return Properties.Resources.ForestTile_GetTooltip_Woods__Heavy_____2_Defense__Foot__1_AP__Wheeled_N_A__Tracked__2_AP;
    }
  }
}
