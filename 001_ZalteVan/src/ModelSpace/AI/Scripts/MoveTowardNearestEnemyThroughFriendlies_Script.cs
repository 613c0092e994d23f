using System.Linq;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveTowardNearestEnemyThroughFriendlies_Script : MoveTowardNearestEnemy_Script
    {
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            // if there is a combat-good dude in a trench, we are quite happy there; don't move at all
            if (HasCover(piece) && HasGoodTarget( piece) )
            {
                return;
            }
            EnemyCoordList = GetEnemyCoordList(Context.PieceManager, piece.TeamName);
            if (EnemyCoordList.Any(x=>x==piece.MapPos))   // never abort if we are standing on the same tile as the enemy
            {
                return;
            }
            CalcBestFromEnemyCoordList(piece);
            MoveTowardBestThroughFriendlies(piece, ref isDone);
        }
    }
}
