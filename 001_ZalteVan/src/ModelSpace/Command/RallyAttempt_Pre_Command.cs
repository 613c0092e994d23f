/*
 * Prepares a rally attempt. CanDo and AIExecutor both scan the active team, building a trial
 * Rally_Command per piece and keeping the rallyable piece with the smallest required roll. CanDo
 * reports whether such a piece exists, and AIExecutor also hands it to the pick state. Executor
 * adds each piece that cannot rally to the card process's invalid list, then prompts the player to
 * choose a unit.
 */
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Players;
using ZalteVan.DORVADEX.RandomNumbers;
using System;

namespace ZalteVan.ModelSpace.Command
{
   [Serializable]
   internal class RallyAttempt_Pre_Command : ICommand
   {

      public RallyAttempt_Pre_Command()
      {
         CanDo = ( ) =>
         {
            // Get smallest roll req of all rallies
            int mostAdvantageous = CohConstants.InfiniteCost;
            Pieces.Piece toRallyPiece = null;

            foreach ( Pieces.Piece piece in Context.PieceManager.GetPiecesOnTeam( Context.ActiveTeam ) )
            {
               var command = new Rally_Command( RandGen.GetRandom() , piece , true , false );
               if ( command.CanDo() )
               {
                  int rollNeeded = command.GetRollReqd( piece );
                  if ( rollNeeded < mostAdvantageous )
                  {
                     mostAdvantageous = rollNeeded;
                     toRallyPiece = piece;
                  }
               }
            }

            // True when at least one piece on the active team can attempt a rally.
            return toRallyPiece != null;
         };

         AIExecutor = ( ) =>
         {
            // Get smallest roll req of all rallies
            int mostAdvantageous = CohConstants.InfiniteCost;
            Pieces.Piece toRallyPiece = null;

            foreach ( Pieces.Piece piece in Context.PieceManager.GetPiecesOnTeam( Context.ActiveTeam ) )
            {
               var command = new Rally_Command( RandGen.GetRandom() , piece , true , false );
               if ( command.CanDo() )
               {
                  int rollNeeded = command.GetRollReqd( piece );
                  if ( rollNeeded < mostAdvantageous )
                  {
                     mostAdvantageous = rollNeeded;
                     toRallyPiece = piece;
                  }
               }
            }

            if ( toRallyPiece != null )
            {
               // The chosen piece becomes the pick state's selection, so the AI skips manual
               // picking.
               Context.Machine.PickSomethingState.PickPiece = toRallyPiece;
               return true;
            }

            return false;
         };

         Executor = ( ) =>
         {
            if ( Context.ActivePlayer == null )
            {
               foreach ( Pieces.Piece piece in Context.PieceManager.GetPiecesOfPlayer( (PlayerName)Context.ActivePlayer ) )
               {
                  Context.GameScene.CardManager.Process.InvalidPieceList.Add( piece );
               }
            }
            else
            {
               foreach ( Pieces.Piece piece in Context.PieceManager.GetPiecesOfPlayer( (PlayerName)Context.ActivePlayer ) )
               {
                  // Only pieces that cannot rally are marked invalid, so the rallyable ones of the
                  // active player remain selectable.
                  if ( !new Rally_Command( RandGen.GetRandom() , piece , true , false ).CanDo() )
                  {
                     Context.GameScene.CardManager.Process.InvalidPieceList.Add( piece );
                  }
               }
            }
            HeadlineSubject.Report( Properties.Resources.RallyAttempt_Pre_Command_RallyAttempt_Pre_Command_Choose_a_Unit_for_a_Rally_Attempt);
         };
      }
   }
}
