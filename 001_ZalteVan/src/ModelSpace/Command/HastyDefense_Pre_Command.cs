/*
 * Pre-step for a hasty defense. It can be played only when the first active piece's
 * CountTargets(Context, 7) is at least 3, and with no active piece it cannot be played. The AI
 * path applies the same test and also stores that piece as the pick state's chosen piece. The
 * executor marks as invalid every piece not owned by the active player, or standing where Info
 * reports an enemy for that player, then shows a prompt to choose a unit.
 */
using System;
using System.Linq;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Info;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;

            namespace ZalteVan.ModelSpace.Command {
	[Serializable]
	class HastyDefense_Pre_Command : ICommand{
		static Permitter permitter;
		static AIInvoker aiExecutor;
		static Invoker executor;
		public HastyDefense_Pre_Command() {
			CanDo = new Permitter(() => {
				Piece p = Context.ActivePieces.FirstOrDefault();
				if (p != null) {
					if (p.Attacker.CountTargets(Context, 7) >= 3)
						return true;
				}
				return false;
			});

			AIExecutor = new AIInvoker(() => {
				Piece p = Context.ActivePieces.FirstOrDefault();
				if (p != null) {
					if (p.Attacker.CountTargets(Context, 7) >= 3) {
						Context.Machine.PickSomethingState.PickPiece = p;
						return true;
					}
				}
				return false;
			});
			Executor = new Invoker(() => {
				foreach (Piece piece in Context.PieceManager) {
					if (piece.PlayerName != Context.ActivePlayer.Name || Info.Info.IsEnemyHere(Context, Context.ActivePlayer, piece.MapPos))
						Context.GameScene.CardManager.Process.InvalidPieceList.Add(piece);
				}
				HeadlineSubject.Report(Resources.HastyDefense_Pre_Command_HastyDefense_Pre_Command_Choose_a_Unit_for_Hasty_Defense);
			});
		}
	}
}
