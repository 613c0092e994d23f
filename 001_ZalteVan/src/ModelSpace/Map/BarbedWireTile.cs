/*
 * Barbed wire terrain for the hex map. It is stored as the BarbedWire hex property and negates
 * roads. Foot pieces pay 4 to enter, tracked pieces 2, and wheeled pieces get
 * CohConstants.InfiniteCost. Both sides get a defense value of 15. For rendering, it places one
 * wire model per hex side and skips any side whose neighboring hex has a trench.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Random = System.Random;

namespace ZalteVan.ModelSpace.Map
{
	[Serializable]
	public class BarbedWireTile : MapTile, IMapTile
	{
	    private const string Name = "Barbed Wire";
		public BarbedWireTile() { }
		public BarbedWireTile(ContentManager content)
		{
		    DesignTexture = content.Load<Texture2D>("MapDesign\\BarbedWireDesignTexture");
		}

        bool IMapTile.IsAlongEdge() { return false; }
	    string IMapTile.GetName() { return Name; }
	    int IMapTile.GetMoveCost(Piece piece)
	    {
	        // Any other move type costs 0.
	        var moveType = piece.Mover.GetTerrainMoveType();
	        switch (moveType)
	        {
	            case TerrainMoveType.InfantryTerrain:
	                return 4;
	            case TerrainMoveType.WheelTerrain:
	                return CohConstants.InfiniteCost;
	            case TerrainMoveType.TankTerrain:
	                return 2;
	            default:
	                return 0;
	        }
	    }

	    bool IMapTile.NegatesRoads() { return true; }

        Color IMapTile.GetColor() { return Color.Gold; }

        void IMapTile.SetTile(IHexMap map, MapCoord c)
        {
            
		}

	    void IMapTile.SetProperty(IHexMap map, MapCoord c, int number)
	    {
	        map.SetProp(c, HexProperty.Types.BarbedWire, default(HexDir), number);
	    }
	    void IMapTile.SetProperty(IHexMap map, MapCoord c, TeamName? teamName, PlayerName? playerName)
	    {
	        // Team and player are ignored, so placing the tile this way always stores a count of
	        // 1.
	        map.SetProp(c, HexProperty.Types.BarbedWire, default(HexDir), 1);
	    }
	    void IMapTile.ClearProperty(IHexMap map, MapCoord c)
	    {
	        map.ClearProp(c, HexProperty.Types.BarbedWire);
	    }
        void IMapTile.GetTileDefenseValues(out int redDefense, out int blueDefense)
        {
            redDefense = 15;
            blueDefense = 15;
        }
	    List<string> IMapTile.GetModelAndBillboardPrefixList()
        {
	        return new List<string>() {"BarbedWire"};
	    }
	    string IMapTile.GetTooltip()
	    {
	        return Resources.BarbedWireTile_GetTooltip_Barbed_Wire___Foot__4_AP__Wheeled_N_A__Tracked__2_AP;
	    }

	    void IMapTile.WhenPieceEntersThis(Piece pc, IHexMap map, MapCoord inHex, MapCoord fromHex, GameTime gameTime, Context context, Random rand, HexProperty.OneProperty oneProperty)
	    {
	        if (pc.Mover.GetTerrainMoveType() == TerrainMoveType.TankTerrain)
	        {
	            // Tracked pieces flatten the wire: the property is removed from the entered hex,
	            // while other move types leave it in place.
	            map.ClearProp(inHex, HexProperty.Types.BarbedWire);
	        }
	    }
	    IEnumerable<WorldCoordAndName> IMapTile.GetModelCoordinatesAndName(IHexMap map, WorldCoord center, MapCoord? coord)
	    {
	        var wccans = new List<WorldCoordAndName>();
	        WorldCoord offset = WorldCoord.GetHexSizeInWorldCoord();
	        // The depth is made positive so the sine term places points on the same side, whatever
	        // sign GetHexSizeInWorldCoord returns.
	        offset.z = Math.Abs(offset.z);
	        double dens = GameOptions.OptionManager.Instance.SceneryDensity;
	        float scale = 0.85f;
	        for (int i = 0; i < 6; i++)
	        {
	            float theta = i*MathHelper.TwoPi/6;
	            if (coord.HasValue)
	            {
	                // Slot i is matched with Directions value (i+5)%6, so slot 0 pairs with value
	                // 5 and slot 1 with value 0; when no coordinate is given, all six slots are
	                // used.
	                var dir = (Directions)((i + 5)%6);
	                var d = coord.Value.AddDir(dir);
	                var prop = map.GetProp(d);
	                if (prop != null && prop[HexProperty.Types.Trench].Number > 0)
	                {
	                    continue;
	                }
	            }

	            // The slot angle is shifted by 30° and the radius is half the hex size times 0.85,
	            // so for i=0 the point is center.x + cos30°·0.425·offset.x and center.z +
	            // sin30°·0.425·offset.z.
	            float xx = (float) (center.x + Math.Cos(theta + 0.5f*MathHelper.Pi/3)*offset.x*scale/2);
	            float zz = (float) (center.z + Math.Sin(theta + 0.5f*MathHelper.Pi/3)*offset.z*scale/2);

	            float yy = map.GetExactTerrainHeight(new WorldCoord(xx, 0, zz));
	            // The rotation -theta - 30° + 180° turns each model with its slot; slot 0 gets
	            // 150°.
	            wccans.Add(new WorldCoordAndName(new WorldCoord(xx, yy, zz), null, "BarbedWire", -theta - 0.5f*MathHelper.Pi/3 + MathHelper.Pi));
	        }

	        return wccans;
	    }
	    bool IMapTile.HasShrubbery() { return true; }
        bool IMapTile.IgnoreGraphicsOnPaperMap() { return false; }
    }
}
