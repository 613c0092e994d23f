using System.Linq;

using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX;

namespace ZalteVan.ModelSpace.AI.Scripts
   {

   public class MoveTowardGreatestConcentrationOfEnemies_Script : MoveTowardNearestEnemy_Script
      {

      // execute
      public override void Execute( Piece piece , ref bool isDone , ref bool happyHere )
         {
         // Already behind cover and happy here? Done...
         if ( HasCover( piece ) && HasGoodTarget( piece ) )
            {
            return;
            }

         BestCoord.Clear();

         // For each visible enemy, get the concentration formed at its coord by summing all the others

         var enemies = GetVisibleEnemyPieceList(piece.TeamName);

         var coordMostEnemies = enemies.Select(enemy => new
            {
            enemy.MapPos,
            count = enemies.Sum(x => 1 / (1 + MapCoord.Dist(enemy.MapPos, x.MapPos)))
            });

         // Safe Aggregate returns the same type as the source (with never got to aggregate) or null 
         var best = coordMostEnemies.SafeAggregate( ( agg , next ) => next.count > agg.count ? next : agg );

         BestCoord = best != null ? best.MapPos : new MapCoord();

         MoveTowardBest( piece , ref isDone );
         }

      // is move
      public override bool IsMove()
         {
         return true;
         }

      }

   }
