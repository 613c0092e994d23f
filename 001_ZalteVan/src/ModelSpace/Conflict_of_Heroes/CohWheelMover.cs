/*
 * Computes one-hex movement options for a wheeled piece. CalcMove fills the shared CostList with
 * each adjacent hex it can afford, using CalcMoveCost plus a facing surcharge. GetMoveList and
 * HighlightMovementHexes read whatever the most recent calculation left in that list. Blocked
 * moves are priced at CohConstants.InfiniteCost, not dropped, so the budget check filters them
 * out.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes {
	[Serializable]
	class CohWheelMover : CohMover {
		public CohWheelMover( CohPiece thisPiece ) : base( thisPiece ) { }

		public override void MovePiece( IHexMap map, 
							MapCoord fromHex, MapCoord toHex,
							Directions? toDir, Context context, Random rand, bool cautiously ) {
			base.MovePiece( map, fromHex, toHex, toDir, context, rand, cautiously );
		}
		public override void Clear() {
			CostList.Clear();
		}
		public override void CalcMove( IHexMap map, int aPs, bool cautiously ) {
			CalcMove( map, aPs, ThisPiece.MapPos, ThisPiece.Face, cautiously );
		}
		public override void CalcMove( IHexMap map, int aPs, MapCoord from, int facing, bool cautiously ) {
			CohPiece thisPiece = ThisPiece as CohPiece;
			if( thisPiece == null ) {
				return;
			}
			CostList.Clear();
			if( thisPiece.Carrier.IsCarried() ) {
				return;
			}
			// During a bonus move at least 1 AP is assumed, so a single road step stays affordable
			// with nothing left.
			if( MakingBonusMove ) {
				aPs = Math.Max( aPs, 1 );
			}

			if( thisPiece.Carrier.IsCarried() ) {
				return;
			}
			// If AlwaysMovedAlongRoadThisAction is false, a bonus move yields no destinations.
			if( MakingBonusMove && !AlwaysMovedAlongRoadThisAction ) {
				return;
			}

			MapCoord fromHex = from;
			for( Directions dir = Directions.n; dir < Directions.endOf; ++dir ) {
				MapCoord toHex = fromHex + HexDir.GetMapCoordForDir( dir );
				int moveCost = CalcMoveCost( map, fromHex, toHex, cautiously, false );
				// faceDiff is how many hex sides the direction lies from the facing, 0..5.
				// Example: facing 1, dir 4 gives (1-4+6)%6 = 3. Values 2, 3 and 4 count as not
				// forward and cost 1 more AP; 0, 1 and 5 stay forward.
				int faceDiff = ( facing - (int)dir + 6 ) % 6;
				bool isForward = true;
				if( faceDiff < 5 && faceDiff > 1 ) {
					isForward = false;
					moveCost++;
				}
				if( moveCost <= aPs ) {
					// && binds tighter than ||, so on a bonus move only forward road steps are
					// kept, while outside bonus moves every affordable hex is kept.
					if( !MakingBonusMove || IsAlongARoad( map, fromHex, toHex ) && isForward ) {
						CostList[ toHex ] = moveCost;
					}
				}
			}
		}
		/// <summary>
		/// Same neighbour scan as CalcMove but without bonus-move limits, so path searches see
		/// every affordable step with its facing surcharge.
		/// </summary>
		public override void CalcMoveForAStar( IHexMap map, int aPs, MapCoord from, int facing, bool cautiously ) {
			CohPiece thisPiece = ThisPiece as CohPiece;
			if( thisPiece == null ) {
				return;
			}
			CostList.Clear();

			if( thisPiece.Carrier.IsCarried() ) {
				return;
			}
			if( thisPiece.Carrier.IsCarried() ) {
				return;
			}

			MapCoord fromHex = from;
			for( Directions dir = Directions.n; dir < Directions.endOf; ++dir ) {
				MapCoord toHex = fromHex + HexDir.GetMapCoordForDir( dir );
				int moveCost = CalcMoveCost( map, fromHex, toHex, cautiously, false );
				int faceDiff = ( facing - (int)dir + 6 ) % 6;
				if( faceDiff < 5 && faceDiff > 1 ) {
					moveCost++;
				}
				if( moveCost <= aPs ) {
					CostList[ toHex ] = moveCost;
				}
			}
		}
		public override void CalcRxnMove( IHexMap map ) {
			CostList.Clear();
			// Evaluates with a fixed 12 APs and keeps only hexes one step from the piece's current
			// position.
			CalcMove( map, 12, false );

			foreach( MapCoord mc in CostList.Keys ) {
				if( mc.Dist( ThisPiece.MapPos ) > 1 ) {
					CostList.Remove( mc );
				}
			}
		}
		public override IDictionary<MapCoord, int> GetMoveList() {
			return CostList;
		}
		public override void HighlightMovementHexes( IHexMap map ) {
			map.MoveSelection.Clear();
			foreach( MapCoord hex in CostList.Keys ) {
				map.MoveSelection.Select( hex );
			}
		}

		public override int CalcMoveCost( IHexMap map,
							MapCoord fromHex, MapCoord toHex, bool cautiously, bool ignoreElevationChangeCostOfOne ) {
			CohPiece thisPiece = ThisPiece as CohPiece;
			if( thisPiece == null ) {
				return 0;
			}
			if( DirectionProhibitionViolated( fromHex, toHex ) ) {
				return CohConstants.InfiniteCost;
			}
			int basicMoveCost = thisPiece.MoveCost;
			int moveCost = basicMoveCost;

			// Cost starts as the piece's base MoveCost plus the destination tile's cost. Crossing
			// a wall adds GetAPCostToCrossAWall, which is InfiniteCost here.
			moveCost += map.GetTile( toHex ).GetMoveCost( thisPiece );
			HexDir leftEdgeWall = map.GetWall( fromHex );
			Directions dir = HexDir.CalcDir( fromHex, toHex );
			if( leftEdgeWall.HasDir( dir ) ) {
				moveCost += GetAPCostToCrossAWall();
			}

			HexDir leftEdgeRoad = map.GetRoad( fromHex );
			HexDir leftEdgePavedRoad = map.GetPavedRoad( fromHex );

			Directions dir2 = HexDir.CalcDir( fromHex, toHex );
			bool isAlongRoad = leftEdgeRoad.HasDir( dir2 ) || leftEdgePavedRoad.HasDir( dir2 );

			// A road or paved road leaving fromHex in this direction resets the cost to the base
			// MoveCost. This drops everything added above and skips the height cost.
			if( isAlongRoad ) {
				moveCost = basicMoveCost; // no cost.
			}
			else {
				int heightMoveCost = AddMoveCostUphills( map, fromHex, toHex );
				// With ignoreElevationChangeCostOfOne set, a one-step climb costs nothing, but an
				// impassable climb is still added.
				if( !ignoreElevationChangeCostOfOne || heightMoveCost != 1 ) {
					moveCost += heightMoveCost;
				}
			}
			// Hidden pieces get InfiniteCost added. Immobilization, or a destination outside the
			// map (index -1), replaces the whole cost with InfiniteCost.
			if( thisPiece.Hider.Hidden ) {
				moveCost += CohConstants.InfiniteCost;
			}
			if( thisPiece.ImmobilizedTurns > 0 ) {
				moveCost = CohConstants.InfiniteCost;
			}

			if( map.GetIndexForCoord( toHex ) == -1 ) {
				moveCost = CohConstants.InfiniteCost;
			}
			return moveCost;
		}

		/// <summary>
		/// A height difference of exactly 1 costs 1 AP, more than 1 is impassable, and 0 or less
		/// costs nothing.
		/// </summary>
		protected override int AddMoveCostUphills( IHexMap map, MapCoord fromHex, MapCoord toHex ) {
			int heightDiff = map.HeightStepDifference( toHex, fromHex );
			if( heightDiff == 1 ) { 
				return heightDiff;
			}
			if( heightDiff > 1 ) {
				return CohConstants.InfiniteCost;
			}
			return 0;
		}

		public override TerrainMoveType GetTerrainMoveType() {
			return TerrainMoveType.WheelTerrain;
		}

		public override int GetAPCostToCrossAWall() {
			return CohConstants.InfiniteCost;
		}
	}
}
