/*
 * Moves an AI piece toward the nearest defensive hex from which at least one victory hex is in
 * line of sight, unless the piece already has cover and a good target.
 */
using System.Linq;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveToNearestDefensiveHexThatCanSeeNearestVictoryHex_Script : ScriptBase
    {
        const int NearbyRadius = 12;

        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            if (HasCover(piece) && HasGoodTarget(piece))
            {
                return;
            }

            var coordListOfOtherPieces = GetPieceCoordListExcept(Context.PieceManager, piece);
            var avoidList = GetAbsoluteAvoidList(piece);
            // Candidates are hexes not occupied by another piece, within 12 hexes, with a positive
            // defense modifier, enterable at less than infinite cost and not on the avoid list;
            // the query is lazy and runs when enumerated below.
            var coordList =
                Context.HexMap.GetAllCoordsInIndex()
                    .Except(coordListOfOtherPieces)
                    .Where(x =>
                           (MapCoord.Dist(x, piece.MapPos) <= NearbyRadius) &&
                           (Context.HexMap.GetTile(x).DefenseModf(Context.HexMap) > 0) &&
                           (Context.HexMap.GetTile(x).GetMoveCost(piece) < CohConstants.InfiniteCost))
                    .Except(avoidList);


            // Counts visible victory hexes per candidate, but only a count above zero matters: a
            // hex seeing 2 of 3 victory hexes qualifies just like one seeing 1.
            var countOfVictoryHexesICanSee1 =
                from c in coordList select new {c, count = GetVictoryHexList(Context.GameScene.Scenario).Sum(x => Context.GameScene.LineOfSight.CanSee(Context, c, x) ? 1 : 0)};

            var countOfVictoryHexesICanSee =
                from w in countOfVictoryHexesICanSee1
                where w.count > 0
                select w.c;

            FindClosestCoordToPiece(countOfVictoryHexesICanSee, piece);

            MoveTowardBest(piece, ref isDone);
        }

        public override bool IsMove()
        {
            return true;
        }
    }
}
