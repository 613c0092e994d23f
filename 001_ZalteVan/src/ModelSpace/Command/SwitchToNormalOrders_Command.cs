/*
 * Switches the active order mode back to normal. It is refused while the moving piece is making a
 * bonus move or after any active piece moved with a group move this activation. On success the
 * moving piece's movement and line-of-sight data are rebuilt.
 */
using System;
using System.Linq;
using ZalteVan.Controllers.GameStates;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Command
{
	[Serializable]
  public class SwitchToNormalOrders_Command : ICommand
  {
    public SwitchToNormalOrders_Command()
    {
			Invoker invoker = null;
			Permitter permitter = () =>
			{
				if (Context.MovingPiece != null && Context.MovingPiece.Mover.IsMakingBonusMove())
				{
					return false;
				}
				if (Context.ActivePieces.Any(x => x.MovedWithGroupMoveThisActivation ))
				{
					return false;
				}

				return true;
			};
			CanDo = permitter;
      Executor = invoker = () =>
                            {
                              // Executor rechecks the permitter itself, so calling it directly
                              // when it is not allowed does nothing.
                              if (CanDo())
                              {
                                Context.OrderMode.SwitchOrderMode(ContextSpace.OrderMode.Type.Normal);
                                Context.RebuildMoveAndLOSForPiece(Context.MovingPiece);
                              }
                            };
    }
  }
}
