/*
 * Saves and restores a map: tile and property copies, the map's save data, and references to the
 * scenery and persistent decal sets. Restore always writes the tile data back into the given
 * HexMap. Only when add3D is true does it re-create the saved scenery in the live scenery manager
 * and replay the decals. The second constructor keeps the scenery and decals of an existing save
 * but puts in new map data.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Decals;
using ZalteVan.ViewSpace.Scenery;

namespace ZalteVan.Application.SaveGame
{
	/// <summary>
	/// This class is intended to record the changes that
	/// were made to the scenario start parameters. Namely, the map, the billboards, scenerys
	/// and decals.
	/// </summary>
	[Serializable]
	public class SaveMapData
	{
		private readonly Dictionary<MapCoord, IMapTile> MapTiles;
		private readonly Dictionary<MapCoord, HexProperty> MapProperties;
		private readonly HexMap.SaveData MapData;
		private readonly SceneryManager SceneryManager;
		private readonly PersistentDecals PersistentDecals;
		private readonly List< InstancedSceneryManager.InstanceParameters> ParameterList;

		public SaveMapData(HexMap hexMap, BillboardManagerManager billboardManagerManager, SceneryManager sceneryManager, PersistentDecals persistentDecals)
		{
			MapTiles = hexMap.GetMapTilesCopy();
			MapProperties = hexMap.GetMapPropertiesCopy();
			MapData = hexMap.Save;
			SceneryManager = sceneryManager;
			PersistentDecals = persistentDecals;
		}

		/// <summary>
		/// Shares, rather than copies, the scenery manager and decals of data.
		/// </summary>
		public SaveMapData(SaveMapData data, Dictionary<MapCoord, IMapTile> mapTiles, Dictionary<MapCoord, HexProperty> mapProperties, HexMap.SaveData mapData)
		{
			MapTiles = mapTiles;
			MapProperties = mapProperties;
			MapData = mapData;
			SceneryManager = data.SceneryManager;
			PersistentDecals = data.PersistentDecals;
		}

		public void Restore(HexMap hexMap, BillboardManagerManager billboardManagerManager, SceneryManager sceneryManager, DecalManager decalManager, bool add3D)
		{
			hexMap.RestoreMapTiles(MapTiles);
			hexMap.RestoreMapProperties(MapProperties);
			hexMap.Save = MapData;
			// With add3D false only the tile data is restored, and scenery and decals are left
			// unchanged.
			if (add3D)
			{
				if (SceneryManager != null)
				{
					// Holds the saved list locked while its entries are copied into the live
					// manager, so the list cannot change during the loop.
					lock (SceneryManager.SceneryList)
					{
						foreach (Scenery s in SceneryManager.SceneryList)
						{
							lock(s)
								sceneryManager.AddScenery(s.ModelName, s.Position, s.MapViewAssociation, s.Rotation);
						}
					}
				}

				if (PersistentDecals != null)
				{
					lock (PersistentDecals)
					{
						PersistentDecals.Restore(decalManager);
					}
				}
			}
		}
	}
}
