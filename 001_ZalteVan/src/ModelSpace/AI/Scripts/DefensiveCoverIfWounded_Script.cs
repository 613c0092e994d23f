/*
 * Moves a piece to defensive terrain farther from every enemy than its current enemy distance, but
 * only when a rally command could be carried out for it. It gathers defensive terrain tiles and
 * drops those held by other pieces or on the absolute avoid list, then heads for the cheapest
 * remaining tile.
 */
using System.Linq;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using TrianglePipeline;
using ZalteVan.ModelSpace.Command;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.DORVADEX;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class DefensiveCoverIfWounded_Script : ScriptBase
    {


        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            if (new Rally_Command(RandGen.GetRandom(), piece, false, false).CanDo() == false)
                return;

            var terrains = GetDefensiveTerrainList(Context.HexMap);
            var enemycoords = GetEnemyCoordList(Context.PieceManager, piece.TeamName);
            var ourcoords = GetPieceCoordListExcept(Context.PieceManager, piece);
            var avoidlist = GetAbsoluteAvoidList(piece);

            var unoccterrain = terrains.Except(ourcoords);
            float myDistToEnemy = GetPieceDistToEnemy(piece, Context.PieceManager);

            // With no enemies the Any check empties the set, because All on an empty list would
            // accept every tile.
            var awayfromenemy = from co in unoccterrain
                                where enemycoords.Any() && enemycoords.All(x => MapCoord.Dist(x, co) > myDistToEnemy)
                                select co;

            awayfromenemy = awayfromenemy.Except(avoidlist);

            if (awayfromenemy.Any() == false)
                return;


            // Tiles outside the forward arc cost one extra step; e.g. a tile 3 hexes behind scores
            // 4 and loses to a forward tile 3 hexes away.
            var bestDist = awayfromenemy.Min(x => MapCoord.Dist(x, piece.MapPos) + (piece.InForwardArc(x) ? 0 : 1));
            // Ties go to the first matching tile in sequence order.
            var best = awayfromenemy.FirstOrDefault(x => MapCoord.Dist(x, piece.MapPos) + (piece.InForwardArc(x) ? 0 : 1) == bestDist);

            // isDone is set only when MoveToward reports success.
            if (best.IsClear() == false)
            {
                if (MoveToward(piece, best))
                    isDone = true;
            }
        }
    }
}
