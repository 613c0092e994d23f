/*
 * Ends the current action as a pass. PassedLastTurn is set unless a bonus move is in progress or,
 * in a group activation, some active piece already moved with the group move. A bonus move in
 * progress is finished instead. With classic APs enabled, the active pieces' APs are zeroed unless
 * a group still holds unequal AP totals. Finally the pass is reported and play goes to the next
 * player.
 */
using System;
using System.Linq;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.GameOptions;

namespace ZalteVan.ModelSpace.Command
{
	[Serializable]
	public class Pass_Command : ICommand
	{
		public Pass_Command()
		{
			Executor = new Invoker(() => 
			{
			    // The second clause repeats the null check, so this is true when there is no
			    // moving piece or it is not making a bonus move.
			    if (Context.MovingPiece == null ||
			        Context.MovingPiece != null && !Context.MovingPiece.Mover.IsMakingBonusMove())
			    {
			        bool flag = false;
			        if (Context.IsGroupActivation())
			        {
			            foreach (Pieces.Piece piece in Context.ActivePieces)
			            {
			                if (piece.MovedWithGroupMoveThisActivation)
			                {
			                    flag = true;
			                }
			            }
			        }
			        if (!flag)
			        {
			            Context.PassedLastTurn = true;
			        }
			    }
			    if (Context.MovingPiece != null && Context.MovingPiece.Mover.IsMakingBonusMove())
			    {
			        Context.OrderMode.FinishBonusMove(Context);
			    }
			    if (OptionManager.Instance.ClassicAps())
			    {
			        bool movingGroup = Context.IsGroupActivation();
			        bool moversRemain = false;
			        if (movingGroup)
			        {
			            int maxAps = Context.ActivePieces.Max(x => x.Mover.GetAPs());
			            // Example: group APs 4, 4 and 2 give max 4, and one differs, so
			            // moversRemain is true and the APs are kept. APs 4, 4 and 4 give false,
			            // and all are set to 0.
			            moversRemain = Context.ActivePieces.Any(x => x.Mover.GetAPs() != maxAps);
			        }

			        if (!movingGroup || !moversRemain)
			        {
			            foreach (CohPiece piece in Context.ActivePieces)
			            {
			                piece.Mover.SetAPs(0);
			            }
			        }
			    }

			    if (Context.ActivePlayer != null)
					CommandSubject.Report(String.Format(Properties.Resources.Pass_Command_Pass_Command__0__pass, Context.ActivePlayer.DisplayName), ReportColors.Pass);
				new NextPlayer_Command().Execute();
			});
		}
	}
}
