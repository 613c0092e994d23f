/*
 * Moves an AI piece toward a best coordinate chosen from enemy gun positions by the inherited
 * nearest-enemy logic. A piece that already has cover and a good target stays put.
 */
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
   {

   public class MoveTowardNearestEnemyGun_Script : MoveTowardNearestEnemy_Script
      {

      // execute
      public override void Execute( Piece piece , ref bool isDone , ref bool happyHere )
         {
         // Already behind cover and happy here? Done...
         if ( HasCover( piece ) && HasGoodTarget( piece ) )
            {
            return;
            }

         EnemyCoordList = GetEnemyGunCoordList(Context.PieceManager, piece.TeamName);
         CalcBestFromEnemyCoordList(piece);
         MoveTowardBest(piece, ref isDone);
         }

      }

   }
