/*
 * Computes and applies movement for infantry pieces on a hex map. CalcMove fills CostList with the
 * AP cost of each adjacent hex the piece can afford, using CalcMoveCost for each hex plus a facing
 * surcharge. CalcRxnMove, GetMoveList and HighlightMovementHexes all read that same list, so a
 * CalcMove must run first for them to reflect the piece's current position. Two map event handlers
 * keep the piece's bunker, gun pit and trench flags in step with the features still present in its
 * hex.
 */
using System;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using System.Collections.Generic;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    [Serializable]
    class CohInfantryMover : CohMover
    {
        /// <summary>
        /// Unlike the other constructor, this one subscribes to no map events, so its piece's
        /// fortification flags are not reset by these handlers when its hex changes.
        /// </summary>
        public CohInfantryMover() {}

        public CohInfantryMover(CohPiece cohPiece) :
            base(cohPiece)
        {
            // Both handlers filter by coordinate and act only on changes to the hex the piece
            // currently occupies.
            HexMap.ClearingPropertyHandler +=
                HexMapClearingPropertyHandler;
            HexMap.ModifyingPropertyHandler +=
                 HexMapModifyingPropertyHandler;
        }

        /// <summary>
        /// Uses the property passed with the event rather than reading it from the map, then clears
        /// each fortification flag whose feature is gone. The bunker flag survives if any one of
        /// the three bunker kinds remains.
        /// </summary>
        void HexMapModifyingPropertyHandler(MapCoord coord, HexProperty prop, 
            HexProperty.Types type, Players.PlayerName? playerViewLimitation, 
                          Players.TeamName? teamViewLimitation) {
            if (!coord.Equals(ThisPiece.MapPos)) {
                return;
            }
            if (ThisPiece.InBunker && !prop[HexProperty.Types.Bunker].Exists() &&
                                     !prop[HexProperty.Types.HvBunker].Exists() &&
                                     !prop[HexProperty.Types.WoodBunker].Exists()) {
                ThisPiece.InBunker = false;
            }
            if (ThisPiece.InGunPit && !prop[HexProperty.Types.GunPit].Exists()) {
                ThisPiece.InGunPit = false;
            }
            if (ThisPiece.InTrench && !prop[HexProperty.Types.Trench].Exists()) {
                ThisPiece.InTrench = false;
            }
            
        }

        /// <summary>
        /// Makes the same checks as the modifying handler, but reads the hex's property back from
        /// the map after the clear.
        /// </summary>
        void HexMapClearingPropertyHandler(MapCoord coord, IHexMap map) {
            if (!coord.Equals(ThisPiece.MapPos)) {
                return;
            }
            HexProperty prop = map.GetProp(coord);
            if (ThisPiece.InBunker && !prop[HexProperty.Types.Bunker].Exists() &&
                                     !prop[HexProperty.Types.HvBunker].Exists() &&
                                     !prop[HexProperty.Types.WoodBunker].Exists()) {
                ThisPiece.InBunker = false;
            }
            if (ThisPiece.InGunPit && !prop[HexProperty.Types.GunPit].Exists()) {
                ThisPiece.InGunPit = false;
            }
            if (ThisPiece.InTrench && !prop[HexProperty.Types.Trench].Exists()) {
                ThisPiece.InTrench = false;
            }
        }

        public override void Clear() {
            CostList.Clear();
        }

        public override void CalcMove(IHexMap map, int aPs, bool cautiously) {
            CalcMove(map, aPs, ThisPiece.MapPos, ThisPiece.Face, cautiously);
        }

        /// <summary>
        /// A carried piece gets an empty list. A neighbour is stored only if its total fits within
        /// aPs, so an unaffordable hex is absent from the list rather than stored with a high cost.
        /// </summary>
        public override void CalcMove(IHexMap map, int aPs, MapCoord from, int facing, bool cautiously) {
            CostList.Clear();
            if (ThisPiece.Carrier.IsCarried()) {
                return;
            }
            // this works okay for infantry and vehicles/ordnance that start a game by entering a 
            // hex from off map - it's not complicated or important
            MapCoord fromHex = from; 
            for (Directions dir = Directions.n; (int)dir < 6; dir++) {
                MapCoord toHex = fromHex + HexDir.GetMapCoordForDir(dir);
                int cost = CalcMoveCost(map, fromHex, toHex, cautiously, false);
                // Turns the step direction into a count of sides away from facing. For example,
                // facing 0 with dir 3 gives (0-3+6)%6 = 3 and costs one more AP, while dir 1 gives
                // 5 and dir 5 gives 1, which cost nothing extra. Only results of 2, 3 and 4 are
                // charged.
                int facingCost = (facing - (int)dir + 6) % 6;
                if (facingCost < 5 && facingCost > 1) {
                    cost++;
                }
                if (cost <= aPs) {
                    CostList[toHex] = cost;
                }
            }
        }


        public override void MovePiece(IHexMap map, MapCoord fromHex, MapCoord toHex, Directions? toDir,
            Context context, System.Random rand, bool cautiously) {

            // The flag is set after the base move. It starts as the inverse of cautiously and is
            // cleared whenever the destination has any positive defense modifier, so an uncautious
            // move into a hex worth 2 still leaves it false.
            base.MovePiece(map, fromHex, toHex, toDir, context, rand, cautiously);
            ThisPiece.MovedUncautiously = !cautiously;
            if (CohAttacker.GetTotalDefenseModf(map, toHex) > 0) {
                ThisPiece.MovedUncautiously = false; // you only get back a corner if 
                // you move into the open and before you fire either at the max bonus 
                // target or caution
            }
            
        }

        /// <summary>
        /// Uses a flat 12 AP budget and no caution, then drops any listed hex that is more than one
        /// hex from the piece's current position.
        /// </summary>
        public override void CalcRxnMove(IHexMap map) {
            this.CostList.Clear();
            CalcMove(map, 12, false);
            foreach (MapCoord hex in CostList.Keys) {
                if (hex.Dist(ThisPiece.MapPos) > 1) {
                    CostList.Remove(hex);
                }
            }
        }

        public override IDictionary<MapCoord, int> GetMoveList() {
            return CostList;
        }

        /// <summary>
        /// Replaces the map's whole move selection with the keys of CostList, so it shows whatever
        /// the last calculation left there.
        /// </summary>
        public override void HighlightMovementHexes(IHexMap map) {
            map.MoveSelection.Clear();
            foreach (MapCoord hex in this.CostList.Keys) {
                map.MoveSelection.Select(hex);
            }
        }

        /// <summary>
        /// Returns 0 if the piece isn't a CohPiece and the infinite cost if a direction prohibition
        /// is violated. Otherwise it builds the cost in this order: terrain, road reset, elevation,
        /// hiding, caution, and then the overrides.
        /// </summary>
        public override int CalcMoveCost(IHexMap map, MapCoord fromHex, MapCoord toHex,
            bool cautiously, bool ignoreElevationChangeCostOfOne) {
            CohPiece casted = ThisPiece as CohPiece;
            if (casted == null) {
                return 0;
            }
            if (this.DirectionProhibitionViolated(fromHex, toHex)) {
                return CohConstants.InfiniteCost;
            }
            int basicMoveCost = casted.MoveCost;
            int cost = basicMoveCost;

            // Starts from the piece's basic cost, then adds the destination tile and each property
            // tile in it. A wall on the side being left adds the cost of crossing a wall.
            cost += map.GetTile(toHex).GetMoveCost(casted);
            HexProperty prop = map.GetProp(toHex);
            if (prop != null) {
                foreach (IMapTile tile in prop.ToIMapTiles()) {
                    cost += tile.GetMoveCost(casted);
                }
            }
            HexDir sides = map.GetWall(fromHex);
            Directions dir = HexDir.CalcDir(fromHex, toHex);;
            if (sides.HasDir(dir)) {
                cost += this.GetAPCostToCrossAWall();
            }

            // Let's say we're on G02, and moving to F02.
            // Roads: PavedPath is facing SW, Trail is on F01/F02 side.  
            // the reverse of the vector F02 - G02 is NE.  The trail is facing SW,
            // so it's in the opposite direction.  The PavedPath is still discounted
            // because it's in the other direction than the vector, and 
            // we use the reverse vector (F02 - G02 = SW) to evaluate (we assume 
            // we are moving from, for example, a trail on F02/F03 to a trail on both 
            // sides of G02.  

            // when Trail is on no sides (and so on both sides) of F02, you still can't 
            // negate an elevation change.
            bool preventElevationCancellation = false;
            if (prop != null) {
                foreach (IMapTile propView in prop.ToIMapTiles()) {
                    preventElevationCancellation |= propView.NegatesRoads();
                }
            }
            Directions backTrackDir; 
            // A road or paved road entering the destination from the side the piece came from
            // resets the cost to the basic move cost. This discards the terrain, property and wall
            // costs added above. Any property tile that negates roads blocks the reset.
            if (!preventElevationCancellation) {
                HexDir road = map.GetRoad(toHex);
                HexDir pavedRoad = map.GetPavedRoad(toHex);
                backTrackDir = HexDir.GetReverse(dir);
                if (road.HasDir(backTrackDir)) {
                    cost = basicMoveCost;
                }
                else if (pavedRoad.HasDir(backTrackDir)) {
                    cost = basicMoveCost;
                }
            }


            // With ignoreElevationChangeCostOfOne set, a tax of exactly 1 is skipped while a tax
            // of 2 is still added in full. Because the tax is added after the road reset, a road
            // discount never removes it.
            int elevationChangeTax = this.AddMoveCostUphills(map, fromHex, toHex);
            if (!ignoreElevationChangeCostOfOne || elevationChangeTax != 1) {
                cost += elevationChangeTax;
            }

            // Hidden pieces pay extra, and the amount depends on whether the destination tile
            // offers cover.
            if (casted.Hider.Hidden) {
                if (map.GetTile(toHex).DoesProvideCoverForHiding()) {
                    cost += CohConstants.HidingCostToMoveIntoCover;
                }
                else {
                    cost += CohConstants.HidingCostToMoveIntoOpen;
                }
            }

            // A cautious move costs one more AP only when it enters a hex with no defense
            // modifier.
            if (cautiously && CohAttacker.GetTotalDefenseModf(map, toHex) == 0) {
                cost++;
            }
            // Immobilization and a coordinate off the map both override every earlier cost,
            // including the road reset.
            if (casted.ImmobilizedTurns > 0) {
                cost = CohConstants.InfiniteCost;
            }
            int index = map.GetIndexForCoord(toHex);
            if (index == -1) {
                cost = CohConstants.InfiniteCost;
            }
            return cost;
        }

        /// <summary>
        /// A piece in a bunker keeps its facing, and the pivot is ignored.
        /// </summary>
        public override void PivotPiece(IHexMap map, Directions newFace) {
            if (ThisPiece.InBunker) {
                return;
            }
            
            base.PivotPiece(map, newFace);
        }

        public override TerrainMoveType GetTerrainMoveType() {
            return TerrainMoveType.InfantryTerrain;
        }
    }
}
