/*
 * Offers, runs and sets up an auto-rally for the active team. CanDo and AIExecutor each build a
 * free, non-turn-ending Rally_Command for every team piece. They look for the valid piece with the
 * highest required roll. CanDo only reports whether such a piece exists, while AIExecutor also
 * stores it as the piece to pick. Executor marks every piece that cannot be rallied as invalid for
 * card processing and then prompts the player to choose one.
 */
namespace ZalteVan.ModelSpace.Command {
    using System;
    using Properties;
    using DORVADEX.RandomNumbers;

    [Serializable]
    internal class AutoRally_Pre_Command : ICommand {
		public AutoRally_Pre_Command() {
			CanDo = new Permitter(() => {
				// Starting at 0 with a strict greater-than test means a piece whose required roll
				// is 0 or less is never chosen.
				int mostRandPotential = 0;
				Pieces.Piece pieceWithMostPotential = null;
				foreach (var testPiece in ICommand.Context.PieceManager.GetPiecesOnTeam(ICommand.Context.ActiveTeam)) {
					var testCommandRally = new Rally_Command(RandGen.GetRandom(), testPiece, freeCost: true, endTurn: false);
					if (testCommandRally.CanDo()) {
						var testRand = testCommandRally.GetRollReqd(testPiece);
						if (testRand > mostRandPotential) {
							mostRandPotential = testRand;
							pieceWithMostPotential = testPiece;
						}
					}
				}
				if (pieceWithMostPotential != null) return true;
				return false;
			});

			AIExecutor = new AIInvoker(() => {
				int mostRandPotential = 0;
				Pieces.Piece pieceWithMostPotential = null;
				foreach (var testPiece in ICommand.Context.PieceManager.GetPiecesOnTeam(ICommand.Context.ActiveTeam)) {
					var testCommandRally = new Rally_Command(RandGen.GetRandom(), testPiece, freeCost: true, endTurn: false);
					if (testCommandRally.CanDo()) {
						var testRand = testCommandRally.GetRollReqd(testPiece);
						if (testRand > mostRandPotential) {
							mostRandPotential = testRand;
							pieceWithMostPotential = testPiece;
						}
					}
				}
				if (pieceWithMostPotential != null) {
					// The AI's choice is handed to the pick state rather than acted on here.
					ICommand.Context.Machine.PickSomethingState.PickPiece = pieceWithMostPotential;
					return true;
				}
				return false;
			});

			Executor = new Invoker(() => {
				foreach (var testPiece in ICommand.Context.PieceManager) {
					// A piece is excluded if another player owns it, an enemy shares its position,
					// or it is already at full HP.
					if (testPiece.PlayerName != ICommand.Context.ActivePlayer.Name || 
                        Info.Info.IsEnemyHere(ICommand.Context, ICommand.Context.ActivePlayer, testPiece.MapPos) || 
                        testPiece.Hp() >= testPiece.MaxHp()) {
                        ICommand.Context.GameScene.CardManager.Process.InvalidPieceList.Add(testPiece);
					}
				}
				ICommand.HeadlineSubject.Report(Resources.AutoRally_Pre_Command_AutoRally_Pre_Command_Choose_a_Unit_to_Auto_Rally);
			});
		}
	}
}
