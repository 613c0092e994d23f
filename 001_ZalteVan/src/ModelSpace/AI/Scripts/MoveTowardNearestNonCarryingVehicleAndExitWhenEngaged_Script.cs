/*
 * Gets a piece into an empty friendly vehicle and out again once an enemy comes near. A piece that
 * is not carried picks the closest team vehicle that carries nothing. It queues a load command if
 * it shares that vehicle's hex, and otherwise sets BestCoord to the vehicle and moves toward it. A
 * carried piece finds the nearest enemy visible from its hex and queues an unload when that enemy
 * is close. Commands are queued only when CanDo allows them, and happyHere is never changed.
 */
using System;
using System.Linq;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveTowardNearestNonCarryingVehicleAndExitWhenEngaged_Script : ScriptBase
    {
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            BestCoord.Clear();

            if (!piece.Carrier.IsCarried())
            {
                var vehiclesToLoad = ScriptBase.Context.PieceManager.GetPiecesOnTeam(piece.TeamName)
                    .Where(x => x.IsVehicle && x.Carrier.CountCarrying() == 0);

                // The strict less-than keeps the earlier candidate on a tie, so vehicles at
                // distances 3, 2 and 2 yield the first one at 2.
                var theBestOneToLoad = vehiclesToLoad.SafeAggregate(
                    (agg, x) => MapCoord.Dist(x.MapPos, piece.MapPos) < MapCoord.Dist(agg.MapPos, piece.MapPos) ? x : agg);

                if (theBestOneToLoad != null)
                {
                    // Distance 0 means the piece is on the vehicle's hex. If loading is refused
                    // there, the method falls through and leaves isDone unchanged.
                    if (MapCoord.Dist(piece.MapPos, theBestOneToLoad.MapPos) == 0)
                    {
                        var commandLoadEm = new Load_Command(piece, theBestOneToLoad);
                        if (commandLoadEm.CanDo())
                        {
                            ICommand.AddAi(commandLoadEm);
                            isDone = true;
                            return;
                        }
                    }
                    else
                    {
                        BestCoord = theBestOneToLoad.MapPos;
                        MoveTowardBest(piece, ref isDone);
                        return;
                    }
                }
            }
            else
            {
                var enemyCoordList = GetEnemiesVisibleFromHex(piece.TeamName, piece.MapPos);

                MapCoord closestEnemy;

                try
                {
                    closestEnemy =
                        enemyCoordList.SafeAggregate((agg, x) =>
                            MapCoord.Dist(x, piece.MapPos) < MapCoord.Dist(agg, piece.MapPos) ? x : agg);
                }
                catch (InvalidOperationException)
                {
                    // If the aggregation throws, nothing is queued and the piece stays carried.
                    return;
                }

                if (!closestEnemy.IsClear())
                {
                    var arrivalDist = MapCoord.Dist(closestEnemy, piece.MapPos);

                    // The inclusive limit means an enemy at distance 10 triggers the unload, while
                    // one at distance 11 does not.
                    if (arrivalDist <= 10)
                    {
                        var commandUnloadEm = new Unload_Command(piece);
                        if (commandUnloadEm.CanDo())
                        {
                            ICommand.AddAi(commandUnloadEm);
                            isDone = true;
                        }
                    }
                }
            }
        }

        public override bool IsMove()
        {
            return true;
        }
    }
}
