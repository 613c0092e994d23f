/*
 * AI step that searches the acting piece's team for pieces that are not in a smoke hex and can see
 * enemies. Among those it picks the one with the highest power-to-defense ratio, then queues a
 * smoke command from the acting piece onto that piece's hex.
 */
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.DORVADEX.StringStuff;
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.AI.Scripts
{
	public class SmokeFriendSeenByEnemies_Script : ScriptBase
	{
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            // Starting at zero means a ratio must be above zero to count, and on a tie the first
            // piece found is kept.
            double maxTargets = 0;
            Piece biggestThreat = null;
            foreach (var teamPiece in Context.PieceManager.GetPiecesOnTeam(piece.TeamName))
            {
                var prop = Context.HexMap.GetProp(teamPiece.MapPos);
                if (prop != null && ((prop[HexProperty.Types.Smoke1].Number > 0) || (prop[HexProperty.Types.Smoke2].Number > 0)))
                {
                    continue;
                }

                if (CanSeeEnemies(teamPiece))
                {
                    var ratio = teamPiece.Attacker.CalcPowerToDefenseRatio();
                    if (ratio > maxTargets)
                    {
                        maxTargets = ratio;
                        biggestThreat = teamPiece;
                    }
                }
            }
            if (biggestThreat != null )
            {
                // A separate command instance tests CanDo; if that fails, isDone stays unchanged
                // and nothing is queued.
                if (!new SmokeLocation_Command(RandGen.GetRandom(), piece, biggestThreat.MapPos).CanDo())
                    return;
                ICommand.AddAi(new SmokeLocation_Command(RandGen.GetRandom(), piece, biggestThreat.MapPos));
                isDone = true;
            }
        }
	}
}
