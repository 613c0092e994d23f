using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.ModelSpace.Pieces
{
	[Serializable]
	public abstract class IPieceMover 
	{
		public delegate void PieceMoved(Piece piece, MapCoord from);
		public static event PieceMoved PieceMovedEvent;
		protected void InvokePieceMovedEvent(Piece piece, MapCoord from)
		{
			var handler = PieceMovedEvent;
			if (handler != null) handler(piece, from);
		}

		public abstract void InitMovesForTurn(Context context);
		public abstract void CalcMove(IHexMap map, int aPs, bool cautiously);
		public abstract void CalcMove(IHexMap map, int aPs, MapCoord from, int facing, bool cautiously);
		public abstract void CalcMoveForAStar(IHexMap map, int aPs, MapCoord from, int facing, bool cautiously);
		public abstract void Clear();
		public abstract void CalcRxnMove(IHexMap map);
		public abstract void HighlightMovementHexes(IHexMap map);
		public abstract IDictionary<MapCoord, int> GetMoveList();
		public abstract int CalcMoveCost(IHexMap map, MapCoord fromHex, MapCoord toHex, bool cautiously, bool ignoreElevationChangeCostOfOne);
		public abstract TerrainMoveType GetTerrainMoveType();
		public abstract int GetBaseMoveCost();
		public abstract int GetBaseMoveCostNotInfinite();
		public abstract void MovePiece(IHexMap map, MapCoord fromHex, MapCoord toHex, Directions? toDir, Context context, Random rand, bool cautiously);
		public abstract void PivotPiece(IHexMap map, Directions newFace);
		public abstract int GetAPs();
		public abstract bool IsMakingBonusMove();
		public abstract bool IsDoneMoving();
		public abstract bool IsStillMoving();
		public abstract void EndMove();
		public abstract int GetStartingAPs();
		public abstract void SetAPs(int newAps);
		public abstract int GetAPCostToCrossAWall();
		public abstract Route GetSelectedRoute(MapCoord dest);
		public abstract int GetNumberOfRoutesToDestination(MapCoord moveTo);
		public abstract void SelectNextRoute(MapCoord dest);
		public abstract void ResetBonusMoves();
		public abstract bool BonusMovesPossibleAfterThisMove();
		public abstract int BonusMovesRemaining();
		public abstract void ProhibitShortTermMotion(Directions dir);
		public abstract void OnStartOfTurn();
		public abstract void OnEndOfTurn();
		public abstract void FinishBonusMoves();
		/// <summary>
		/// Both changes the piece's APs and how much its CaP (APs cap) is bumped by.
		/// This is for when some in-game thing affects AP usage, but the player doesn't have any control over it.
		/// For instance lost Wheels.
		/// </summary>
		/// <param name="modf">Can be either positive or negative.</param>
		public abstract void ModfAPsAsExpense(int modf);

		/// <summary>
		/// The normal kind of cap bump bonus from in-game actions that the player has control over.
		/// This just increases AP.
		/// </summary>
		/// <param name="i"></param>
		public abstract void CapBumpToAps(int i);

		/// <summary>
		/// This goes back and reduces AP by the total amount of CapBumps.
		/// Used when retreating, 'cause it doesn't seem right to get bumps from that.
		/// </summary>
		public abstract void LoseCapBump();
	}
}
