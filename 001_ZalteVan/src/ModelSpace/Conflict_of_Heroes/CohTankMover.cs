/*
 * Builds the set of hexes a tank can enter in one step and the AP each costs, storing it in
 * CostList. GetMoveList hands CostList out directly, and HighlightMovementHexes copies its keys
 * into the map's move selection. The CalcMove overloads and CalcMoveForAStar clear CostList, price
 * each of the six neighbours through CalcMoveCost, and add one AP for the three directions away
 * from the facing. CalcRxnMove reuses CalcMove with a 12 AP budget. CalcMoveCost combines the
 * tank's base cost, terrain, walls, roads, climbing, hiding, immobilisation and map bounds.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    /// <summary>
    /// Movement rules for tanks: tanks cannot reverse, so moving
    /// away from the facing costs extra.
    /// </summary>
    [Serializable()]
    class CohTankMover : CohMover
    {
        //----------------------------------------------------------//
        //----------------------------------------------------------//
        //----------------------------------------------------------//

        #region Constructors

        public CohTankMover()
        {
        }

        public CohTankMover(CohPiece cohPiece) : base(cohPiece)
        {
        }

        #endregion

        //----------------------------------------------------------//
        //----------------------------------------------------------//
        //----------------------------------------------------------//

        public override void MovePiece(IHexMap map, MapCoord fromHex, MapCoord toHex, Directions? toDir, Context context, Random rand, bool cautiously) 
        {
            base.MovePiece(map, fromHex, toHex, toDir, context, rand, cautiously);
        }

        public override void Clear()
        {
            CostList.Clear();
        }

        public override void CalcMove(IHexMap map, int aPs, bool cautiously) 
        {
            // Prices moves from the piece's own position and facing.
            CalcMove(map, aPs, ThisPiece.MapPos, ThisPiece.Face, cautiously);
        }

        public override void CalcMove(IHexMap map, int aPs, MapCoord from, int facing, bool cautiously)
        {
            CohPiece cohPiece = ThisPiece as CohPiece;
            if (cohPiece == null) {
                return;
            }

            CostList.Clear();

            // During a bonus move the budget is at least 1 AP, and further down only neighbours
            // costing exactly 1 are kept.
            if (MakingBonusMove)
            {
                aPs = Math.Max(aPs, 1);
            }
            
            // A carried piece is left with an empty CostList, so it has no moves.
            if (cohPiece.Carrier.IsCarried()) 
            {
                return;
            }

            // this much accounts for tanks that can reverse: 

            MapCoord center = from;

            for (Directions dc = Directions.n; (int)dc < 6; dc++)
            {
                MapCoord dest = center + HexDir.GetMapCoordForDir(dc);

                const bool ignoreElevationChangeCostOfOne = false;
                int moveCost = CalcMoveCost(map, center, dest, cautiously, ignoreElevationChangeCostOfOne);
                CalcMoveCost(map, center, dest, cautiously, !ignoreElevationChangeCostOfOne);

                // diff 0 is straight ahead and 1 and 5 are the front diagonals, while 2 to 4 are
                // the rear three. Example: facing 1 and direction 4 give (1-4+6)%6 = 3, so that
                // step costs one more.
                int diff = (facing - (int)dc + 6)%6;
                if (diff < 5 && diff > 1)
                {
                    // to adjust for the fact that tanks cannot reverse, increase move costs for blocked directions by 1:
                    moveCost++;
                }
           

                // Neighbours costing more than the budget, including InfiniteCost results, are
                // left out of CostList.
                if (moveCost <= aPs) 
                {
                    if(!MakingBonusMove || moveCost == 1)
                    {
                        CostList[dest] = moveCost;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same pricing as CalcMove but without the bonus-move rules, from any given hex
        /// and facing.
        /// </summary>
        public override void CalcMoveForAStar(IHexMap map, int aPs, MapCoord from, int facing, bool cautiously)
        {
            CohPiece cohPiece = ThisPiece as CohPiece;
            if (cohPiece == null) {
                return;
            }

            CostList.Clear();
            
            if (cohPiece.Carrier.IsCarried()) 
            {
                return;
            }

            // this much accounts for tanks that can reverse: 

            MapCoord center = from;

            for (Directions dc = Directions.n; (int)dc < 6; dc++)
            {
                MapCoord dest = center + HexDir.GetMapCoordForDir(dc);

                const bool ignoreElevationChangeCostOfOne = false;
                int moveCost = CalcMoveCost(map, center, dest, cautiously, ignoreElevationChangeCostOfOne);

                int diff = (facing - (int)dc + 6) % 6;
                if (diff < 5 && diff > 1)
                {
                    // to adjust for the fact that tanks cannot reverse, increase move costs for blocked directions by 1:
                    moveCost++;
                }


                if (moveCost <= aPs)
                {
                    CostList[dest] = moveCost;
                }
            }
        }
        public override void CalcRxnMove(IHexMap map) 
        {
            CostList.Clear();
            // Prices neighbours with a 12 AP budget, then keeps only hexes within distance 1 of
            // the piece's current position.
            CalcMove(map, 12, false);

            // you can only go 1 hex away, so remove all the others that are further away
            foreach (MapCoord mapCoord in CostList.Keys)
            {
                if (mapCoord.Dist(ThisPiece.MapPos) > 1.0f)
                {
                    CostList.Remove(mapCoord);
                }
            }
        }

        /// <summary>
        /// Returns CostList itself, so later Calc calls change what callers hold.
        /// </summary>
        public override IDictionary<MapCoord, int> GetMoveList() 
        {
            return CostList;
        }

        public override void HighlightMovementHexes(IHexMap map) 
        {
            // The previous selection is cleared so only hexes from the latest calculation stay
            // highlighted.
            map.MoveSelection.Clear();
            foreach (MapCoord mapCoord in CostList.Keys) 
            {
                map.MoveSelection.Select(mapCoord);
            }
        }

        #region Cost functions, etc.

        public override int CalcMoveCost(IHexMap map, MapCoord fromHex, MapCoord toHex, bool cautiously, bool ignoreElevationChangeCostOfOne)
        {
            CohPiece cohPiece = ThisPiece as CohPiece;
            if (cohPiece == null) {
                return 0;
            }

            // A prohibited step costs InfiniteCost and skips every other check.
            if (DirectionProhibitionViolated(fromHex, toHex))
            {
                return CohConstants.InfiniteCost;
            }

            int tankCost = cohPiece.MoveCost;
            int cost = tankCost;

            // get cost of terrain entry into target tile
            cost += map.GetTile(toHex).GetMoveCost(cohPiece);

            // addd cost of any walls
            // walls block movement both ways, so a tank leaving a wall hex must pay the price
            HexDir wall = map.GetWall(fromHex);
            Directions sideOut = HexDir.CalcDir(fromHex, toHex);
            if (wall.HasDir(sideOut))
            {
                cost += GetAPCostToCrossAWall();
            }

            //  two paved roads cost 0 AP.  Paved plus single road costs 0 AP.
            HexDir road = map.GetRoad(toHex);
            HexDir pavedRoad = map.GetPavedRoad(toHex);
            Directions enter = HexDir.GetReverse(HexDir.CalcDir(fromHex, toHex));

            // A road or paved road on toHex's side facing fromHex resets the cost to the bare base
            // cost, dropping terrain and wall costs and skipping the climb. Example: base 1,
            // terrain 2, wall 1 and a one-step climb give 5 without a road and 1 with one.
            bool pavedRoadCost = road.HasDir(enter) || pavedRoad.HasDir(enter);
            if (pavedRoadCost)
            {
                cost = tankCost;
            }
            

            if (!pavedRoadCost)
            {
                // add cost for Uphill maneuvering
                int diff = AddMoveCostUphills(map, fromHex, toHex);
                // With ignoreElevationChangeCostOfOne set, a one-step climb is free, but a
                // too-high climb still adds InfiniteCost.
                if (!ignoreElevationChangeCostOfOne || (diff != 1))
                {
                    cost += diff;
                }
            }

            // Hidden pieces get InfiniteCost added, while immobilised pieces and destinations
            // outside the map have their cost replaced by InfiniteCost; these checks come last so
            // they override every earlier cost.
            if (cohPiece.Hider.Hidden)
            {
                cost += CohConstants.InfiniteCost;
            }

            if (cohPiece.ImmobilizedTurns > 0)
            {
                cost = CohConstants.InfiniteCost;
            }

            if (map.GetIndexForCoord(toHex) == -1)
            {
                cost = CohConstants.InfiniteCost;
            }

            return cost;
        }

        protected override int AddMoveCostUphills(IHexMap map, MapCoord fromHex, MapCoord toHex)
        {
            int heightDiff = map.HeightStepDifference(toHex, fromHex);

            // 1 if stepped up, 0 if level, CohConstants.InfiniteCost if too high
            if (heightDiff == 1)
            {
                return heightDiff;
            }
            if (heightDiff > 1)
            {
                return CohConstants.InfiniteCost;
            }
            // Any zero or negative difference, level or downhill, adds nothing.
            return 0;
        }

        public override TerrainMoveType GetTerrainMoveType()
        {
            return TerrainMoveType.TankTerrain;
        }

        /// <summary>
        /// Added once in CalcMoveCost when fromHex has a wall on the side facing toHex.
        /// </summary>
        public override int GetAPCostToCrossAWall()
        {
            return 1;
        }
        #endregion
    }
}
