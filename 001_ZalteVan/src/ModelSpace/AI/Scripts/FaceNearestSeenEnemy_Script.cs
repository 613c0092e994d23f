/*
 * AI script that turns a piece toward the nearest enemy seen from its hex. It queues a pivot
 * command only when the piece does not already face that direction and the command can be done. It
 * never sets isDone or happyHere.
 */
using ZalteVan.ModelSpace.AI.Scripts;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class FaceNearestSeenEnemy_Script : ScriptBase
    {
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            var seenEnemies = GetEnemiesVisibleFromHex(piece.TeamName, piece.MapPos);
            BestCoord.Clear();
            // The fold keeps a candidate only if it is strictly closer than the current best and
            // at least 1 away; a clear result ends the script with no command.
            BestCoord = seenEnemies.SafeAggregate((agg, x) =>
                                                  Map.Coordinates.MapCoord.Dist(x, piece.MapPos) <
                                                  Map.Coordinates.MapCoord.Dist(agg, piece.MapPos) &&
                                                  Map.Coordinates.MapCoord.Dist(x, piece.MapPos) >= 1.0f ? x : agg);
            if (BestCoord.IsClear())
            {
                return;
            }

            Map.Coordinates.Directions directionToNearestEnemy = Map.Coordinates.HexDir.CalcDir(piece.MapPos, BestCoord);
            // The computed direction is compared with Face as an int.
            if ((int) directionToNearestEnemy != piece.Face)
            {
                var newCommand = new PivotPiece_Command(piece, directionToNearestEnemy, "FaceNearestSeenEnemy_Script");
                if (newCommand.CanDo())
                {
                    ICommand.AddAi(newCommand);
                }
            }
        }
    }
}
