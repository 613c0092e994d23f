/*
 * Decides when and how to use a card that reveals hidden enemies. For each piece on the active
 * team, it counts the hexes returned by GetNeighborList(pos, 2) whose tile has a positive
 * DefenseModf. CanDo first passes a 10% random roll, since Next(100) < 10 holds for 10 of its 100
 * values. It then needs some piece's count to reach 4. AIExecutor picks the piece with the highest
 * count. Executor marks as invalid every piece that the active player does not own or that shares
 * a hex with an enemy, then asks the player to choose.
 */
using System;
using System.Linq;
using ZalteVan.ModelSpace.Info;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Command
{
	[Serializable]
	class RevealHidden_Pre_Command : ICommand
	{
		public RevealHidden_Pre_Command()
		{
			CanDo = () => 
			{
				if (DORVADEX.RandomNumbers.RandGen.Next(100) < 10)
				{
					int maxLevel = 0;
					// maxLevel ends as the highest count over the team, so one piece with 4 or
					// more is enough.
					foreach (Piece activePiece in Context.PieceManager.GetPiecesOnTeam(Context.ActiveTeam))
						{
                            int level = Context.HexMap.GetNeighborList(activePiece.MapPos, 2).Count(neighbor => Context.HexMap.GetTile(neighbor).DefenseModf(Context.HexMap) > 0);
							if (level > maxLevel)
                                maxLevel = level;
						}
					if (maxLevel >= 4)
					{
						return true;
					}
				}
				return false;
			};

			AIExecutor = () => 
			{
				Piece chosen = null;
				int maxLevel = 0;
				foreach (Piece activePiece in Context.PieceManager.GetPiecesOnTeam(Context.ActiveTeam))
				{
                    int level = Context.HexMap.GetNeighborList(activePiece.MapPos, 2).Count(neighbor => Context.HexMap.GetTile(neighbor).DefenseModf(Context.HexMap) > 0);
					// Strict comparison keeps the earliest piece on ties. Example: counts 3, 5, 5
					// pick the second piece with maxLevel 5.
					if (level > maxLevel)
					{
						maxLevel = level;
						chosen = activePiece;
					}
				}
				if (maxLevel >= 4)
				{
                    // The choice is handed to the pick state rather than acted on here.
                    Context.Machine.PickSomethingState.PickPiece = chosen;
                    return true;
				}

				return false;
			};

        	Executor = () =>
        	{
        		// The pieces left valid are the active player's own pieces on hexes without an
        		// enemy.
        		foreach (Piece piece in Context.PieceManager)
        			if (piece.PlayerName != Context.ActivePlayer.Name || Info.Info.IsEnemyHere(Context, Context.ActivePlayer, piece.MapPos))
						Context.GameScene.CardManager.Process.InvalidPieceList.Add(piece);

        		HeadlineSubject.Report(Properties.Resources.RevealHidden_Pre_Command_RevealHidden_Pre_Command_Choose_One_of_Your_Units_to_Reveal_Nearby_Hidden_Enemies);
        	};
        }
	}
}
