using System.Linq;

using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.AI.Scripts
   {

   public class MoveToFlankNearestPiece_Script : ScriptBase
      {
      // constant
      private const int NearbyRadius = 12;

      private bool FlanksPiece( MapCoord c , Piece piece )
         {
         return !piece.InForwardArc( c );
         }

      private bool FlankedByEnemies( MapCoord c , TeamName teamName )
         {
         var dirsSeen = new bool[6];

         var enemyList = GetVisibleEnemyPieceList(teamName);
         foreach ( Piece enemy in enemyList )
            {
            Directions dir = HexDir.CalcDir( c , enemy.MapPos );
            dirsSeen[(int)dir] = true;
            }

         // If we have neighbors to both sides we have been flanked
         // Note Modulo Hack for negative problems in c#.

         for ( int i = 0 ; i < 6 ; i++ )
            {
            if ( dirsSeen[i] && dirsSeen[ ( i + 3 ) % 6 ] )
               {
               return true;
               }
            }
         return false;
         }

      // execute
      public override void Execute( Piece piece , ref bool isDone , ref bool happyHere )
         {
         // Already behind cover and happy here? Done...
         if ( HasCover( piece ) && HasGoodTarget( piece ) )
            {
            return;
            }

         // Get Coord List for all pieces except for the calling pieces
         var pieceCoordList = GetPieceCoordListExcept(Context.PieceManager, piece);

         // Get Avoid List
         var avoidList = GetAbsoluteAvoidList(piece);

         // Get Coordinate list for where we can move. Ignore ones where avoid 
         // or a piece exists - and exclude those outside of nearby range from piece.
         var coordList = Context.HexMap.GetAllCoordsInIndex();
         var exludingPieceCoords = coordList.Except(pieceCoordList).Where(
                 c => MapCoord.Dist(c, piece.MapPos) <= NearbyRadius 
                 && Context.HexMap.GetTile(c).GetMoveCost(piece) < CohConstants.InfiniteCost).Except(avoidList);

         // Get enemy list
         var enemyList = GetVisibleEnemyPieceList( piece.TeamName );

         // Get list of Coords whose forward direction points at any enemy (including an 'avoid' coord) - and whose opposite 
         // side is not flanked.
         var possibleCoords = exludingPieceCoords.Where( c => enemyList.Any( x => FlanksPiece( c , x ) ) && !FlankedByEnemies( c , piece.TeamName ) );

         FindClosestCoordToPiece( possibleCoords , piece );

         MoveTowardBest( piece , ref isDone );
         }

      // is move
      public override bool IsMove()
         {
         return true;
         }

      }

   }
