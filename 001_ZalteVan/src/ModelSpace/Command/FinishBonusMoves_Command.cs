/*
 * Packages ending a piece's bonus moves as a serializable command; its stored executor finishes
 * them, then has Context rebuild and clear that piece's move data.
 */
using System;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Command
{
  [Serializable]
  public class FinishBonusMoves_Command : ICommand
  {
    public FinishBonusMoves_Command(Piece piece)
    {
      this.Executor = () =>
        {
          piece.Mover.FinishBonusMoves();
          Context.RebuildMoveAndLOSForPiece(piece);
          Context.ClearMoveAndRebuildLOS(piece);
        };
    }
  }
}
