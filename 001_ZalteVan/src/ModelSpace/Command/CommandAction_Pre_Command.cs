/*
 * Offers a command action only when one is useful: a moving piece exists, it has too few APs to
 * pay its attack cost, and CountTargets(Context, 12) finds at least one target. It is never
 * offered while already in SpendCard order mode. Both executors switch to SpendCard mode and
 * rebuild movement and line of sight for the moving piece. The player path also reports the action
 * with the active player's name and unhides the piece.
 */
using System;
using ZalteVan.Properties;
using ZalteVan.ModelSpace.ContextSpace;

namespace ZalteVan.ModelSpace.Command
{
	[Serializable]
	class CommandAction_Pre_Command : ICommand
	{
		public CommandAction_Pre_Command()
		{
			CanDo = () => 
			{
				if (Context.OrderMode.orderMode == OrderMode.Type.SpendCard)
					return false;

                // Checked before the AP and target checks, which dereference the moving piece.
                if (Context.MovingPiece == null) return false;
                if (Context.MovingPiece.Mover.GetAPs() < Context.MovingPiece.Attacker.GetAttackCost() && Context.MovingPiece.Attacker.CountTargets(Context, 12) > 0)
				{
					if (Context.OrderMode.orderMode == OrderMode.Type.SpendCard)
						return false;
					return true;
				}
				return false;
			};

			AIExecutor = () =>
			{
				Context.OrderMode.SwitchOrderMode(OrderMode.Type.SpendCard);
				Context.RebuildMoveAndLOSForPiece(Context.MovingPiece);
				return true;
			};

			Executor = () =>
			{
				Context.OrderMode.SwitchOrderMode(OrderMode.Type.SpendCard);
				Context.RebuildMoveAndLOSForPiece(Context.MovingPiece);
				CardSubject.Report(String.Format(Resources.CommandAction_Pre_Command_CommandAction_Pre_Command__0___Command_Action, Context.ActivePlayer.DisplayName));
		        if (Context.MovingPiece != null) 
					Context.MovingPiece.Hider.Unhide();
			};
		}
	}
}
