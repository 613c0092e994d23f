/*
 * Moves one piece as part of a group move. The map and starting hex are captured when the command
 * is built. Execution marks disconnected group members, moves the piece, reports it and refreshes
 * movement and line-of-sight data. It then flags the piece, records a replay state and notifies
 * static ExecutingHandler subscribers.
 */
using System;
using System.Runtime.CompilerServices;

using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;
using ZalteVan.ModelSpace.Replay;
using ZalteVan.DORVADEX.StringStuff;

namespace ZalteVan.ModelSpace.Command
   {

   // Move Piece Command
   [Serializable]
   public class GroupMovePiece_Command : ICommand
      {

      #region Private Data Members

      private readonly IHexMap Map;
      private readonly MapCoord FromHex;

      #endregion
      public delegate void Executing( Context context );

      public static event Executing ExecutingHandler;

      // Constructor
      public GroupMovePiece_Command( Random rand , Piece piece , MapCoord toHex , Directions? toDir , bool cautiously )
         {
         Map = Context.GameScene.HexMap;
         // The origin is read at construction, so a later Execute still moves from this hex even
         // if the piece has moved since.
         FromHex = piece.MapPos;

         Executor = ( ) =>
           {
            new MarkDisconnectedGroup_Command( piece ).Execute();
            piece.Mover.MovePiece( Map , FromHex , toHex , toDir , Context , rand, cautiously );
            CommandSubject.Report(string.Format( Resources.GroupMovePiece_Command_GroupMovePiece_Command__0__moves , piece.GetName() ));

            // During a bonus move, movement data is rebuilt so the piece can keep moving.
            // Otherwise movement is cleared and only line of sight is rebuilt.
            if ( piece.Mover.IsMakingBonusMove() )
               {
               Context.RebuildMoveAndLOSForPiece( piece );
               }
            else
               {
               Context.ClearMoveAndRebuildLOS( piece );
               }
            piece.MovedWithGroupMoveThisActivation = true;
            ReplayManager.Instance.AddState( Context.PieceManager , string.Format( Resources.GroupMovePiece_Command_GroupMovePiece_Command__0__moves, piece.UnitName.StripUnderscores() ) );

            if ( ExecutingHandler != null )
               {
               ExecutingHandler( Context );
               }
          };
         }
      }
   }
