/*
 * Captures a whole running game in one serializable object and later puts it back into the live
 * game. The constructor takes the map tiles, properties and piece lists through their copy
 * methods. The managers, scenario, replay and stats are held by reference, so their state at
 * serialization time is what gets saved. Restore first rebuilds the context and reopens the map.
 * It then fills the piece managers, swaps the saved instances into the caller's ref variables and
 * reloads each side's officer portrait. It returns false only when the map fails to open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.AI.Scripts;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.History;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Replay;
using ZalteVan.ModelSpace.Scenarios;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Decals;
using ZalteVan.ViewSpace.Scenery;
using ZalteVan.DORVADEX.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using MapCoord = ZalteVan.ModelSpace.Map.Coordinates.MapCoord;

namespace ZalteVan.Application.SaveGame
{
	[Serializable]
	public class SaveGameData
	{
		private readonly Dictionary<MapCoord, IMapTile> MapTiles;
		private readonly Dictionary<MapCoord, HexProperty> MapProperties;
		private readonly HexMap.SaveData MapData;
		private readonly List<Piece> Pieces;
		private readonly List<Piece> DeadPieces;
		private readonly PlayerManager PlayerManager;
		private readonly BillboardManagerManager BillboardManagerManager;
		private readonly Scenario Scenario;
		private readonly CardManager CardManager;
		private readonly CohArtilleryStrikes CohArtilleryStrikes;
		private readonly IGameObserverManager GameObserverManager;
		private readonly PersistentDecals PersistentDecals;
		private readonly ReplayManager Replay;
		private readonly CombatStats CombatStats;
		private readonly Context Context;

		public SaveGameData(IHexMap hexMap, Context context, PlayerManager playerManager, PieceManager pieceManager, PieceManager deadPieceManager,
			BillboardManagerManager billboardManagerManager, Scenario scenario, CardManager cardManager,
			CohArtilleryStrikes cohArtilleryStrikes, IGameObserverManager gameObserverManager, PersistentDecals persistentDecals, ReplayManager replay, CombatStats combatStats)
		{
			this.Context = context;
			this.PlayerManager = playerManager;
			MapTiles = hexMap.GetMapTilesCopy();
			MapProperties = hexMap.GetMapPropertiesCopy();
			this.MapData = hexMap.Save;
			this.Pieces = pieceManager.GetPieceListCopy();
			this.DeadPieces = deadPieceManager.GetPieceListCopy();
			this.BillboardManagerManager = billboardManagerManager;
			this.Scenario = scenario;
			this.CardManager = cardManager;
			this.CohArtilleryStrikes = cohArtilleryStrikes;
			this.GameObserverManager = gameObserverManager;
			this.PersistentDecals = persistentDecals;
			this.Replay = replay;
			this.CombatStats = combatStats;
		}

		/// <summary>
		/// Order matters: the context and script context are restored first because the map is
		/// opened through context.GameScene. On a map failure this returns false after the context
		/// has been restored but before any pieces or players change.
		/// </summary>
		public bool Restore(ZalteVan zalteVan, ref Context context, ref HexMap hexMap, ref PlayerManager playerManager, ref PieceManager pieceManager,
			ref PieceManager deadPieceManager, ref BillboardManagerManager billboardManagerManager, ref Scenario scenario,
			ref CardManager cardManager, ref CohArtilleryStrikes cohArtilleryStrikes, ref IGameObserverManager gameObserverManager, ref PersistentDecals persistentDecals, DecalManager decalManager,
			ref ReplayManager replay, ref CombatStats combatStats)
		{
			context.Restore(this.Context);
			ScriptBase.InitializeContext(context);
			MapData.FixMapPath(Scenario.MapFilename);
			string filepath = MapData.MapPathName;			// Gotta do this after the fix call

			// An empty map filename skips opening, leaving the current map as it is.
			if (!string.IsNullOrEmpty(Scenario.MapFilename))
			{

				bool result = context.GameScene.MapController.OpenMap(Path.Combine(filepath, Scenario.MapFilename), MapTiles, MapProperties, MapData);
				if (!result)		// We had a problem opening the map, so we are bailing on restoring
				{
					return false;
				}
			}

			pieceManager.RestoreFrom(Pieces);
			deadPieceManager.RestoreFrom(DeadPieces);
			// The caller's manager is replaced by the saved instance; RestoreAfterOpening then
			// reloads content with the game's ContentManager.
			playerManager = PlayerManager;

			ContentManager contentManager = zalteVan.Services.GetService(typeof(ContentManager)) as ContentManager;

			PlayerManager.RestoreAfterOpening(contentManager);

			scenario = Scenario;
			cardManager = CardManager;
			cohArtilleryStrikes = CohArtilleryStrikes;
			// The observer manager is restored into the existing instance rather than replaced,
			// unlike the managers assigned above.
			gameObserverManager.Restore(GameObserverManager);

			// A missing decal set becomes an empty one, so Restore(decalManager) always has an
			// instance to run on.
			persistentDecals = PersistentDecals ?? new PersistentDecals();
			persistentDecals.Restore(decalManager);

			replay = Replay;
			combatStats = CombatStats;

			if (Scenario != null)
			{
				// Portraits are textures, so they need the GraphicsDevice from the game's
				// services.
				GraphicsDevice graphicsDevice = zalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
				PlayerManager[PlayerName.Germans].LoadOfficerMugshot(Scenario.GermanOfficerTextureName, graphicsDevice);
				PlayerManager[PlayerName.Russians].LoadOfficerMugshot(Scenario.RussianOfficerTextureName, graphicsDevice);
			}

			return true;
		}
	}
}
