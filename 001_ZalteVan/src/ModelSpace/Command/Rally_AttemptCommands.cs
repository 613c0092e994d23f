/*
 * Post commands run once a piece has been picked through Context.Machine.PickSomethingState, plus
 * a command that pushes artillery strikes to the user interface. The rally and mark-as-used
 * variants act on the picked piece, clean up the played card and hand play to the next player
 * through NextPlayer_Command. The sniper variant only cleans up. The artillery command turns each
 * selected map coordinate into a row of strings for the interface.
 */
using System;
using System.Linq;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX.RandomNumbers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    internal class Sniper_Post_Command : ICommand
    {
        public Sniper_Post_Command()
        {
            Executor = () =>
            {
                // No piece is acted on here, and the turn is not handed over.
                new CardCleanup_Command().Execute();
            };
        }

    }

    [Serializable]
    class RallyAttempt_Post_Command : ICommand
    {
        public RallyAttempt_Post_Command()
        {
            Executor = () =>
            {
                // The piece is read from the pick state, not passed in, so the pick must be
                // complete before this runs.
                var randomPiece = Context.Machine.PickSomethingState.PickPiece;
                // A null pick skips the rally, but cleanup and the player change below still run.
                DoRally(randomPiece);
                
                new CardCleanup_Command().Execute();
                new NextPlayer_Command().Execute();
            };
        }

        private static void DoRally(Piece piece)
        {
            if (piece != null)
            {
                // The rally is free and does not end the turn itself, because the caller advances
                // the player right after.
                new Rally_Command(RandGen.GetRandom(), piece, true, false).Execute();
                // Reported under the active player's name, after any report the rally itself
                // produced.
                CardSubject.Report(string.Format(Properties.
                                                     Resources.
                                                     RallyAttempt_Post_Command_RallyAttempt_Post_Command__0___Rally_Attempt_on__1_, Context.ActivePlayer.DisplayName, piece.GetName()));
                piece.Hider.Unhide();
            }
        }
    }

    [Serializable]
    public class GetArtilleryStrikesFromMap_Command : ICommand
    {
        public GetArtilleryStrikesFromMap_Command(MapSelect select, ArtilleryType typeOfPlan, ArtilleryScenarioData planData, PlayerName playerName, int chanceOfDelay)
        {
            Executor = () =>
                           {
                               // One entry per coordinate, each with the same plan, strength,
                               // player and delay chance; fields go in the fixed order U, V, type,
                               // plan turn, strength, player, delay chance.
                               foreach (var mapCoordinate in select)
                                   Context.GameScene.UserInterface.AddArtilleryStrike(new[]
                                                                           {
                                                                               Convert.ToString(mapCoordinate.U), 
                                                                               Convert.ToString(mapCoordinate.V),
                                                                               Convert.ToString(typeOfPlan), 
                                                                               Convert.ToString(planData.PlanForTurn),
                                                                               Convert.ToString(planData.StrikeStrength),
                                                                               Convert.ToString(playerName),
                                                                               Convert.ToString(chanceOfDelay)
                                                                           });
                           };
        }
    }

    [Serializable]
    internal class MarkasUsed_Post_Command : ICommand
    {
        public MarkasUsed_Post_Command()
        {
            Executor = () =>
                           {
                               var randomPiece = Context.Machine.PickSomethingState.PickPiece;
                               // Unlike the rally attempt, a null pick does nothing at all: no
                               // cleanup and no player change.
                               if (randomPiece != null)
                               {
                                   randomPiece.Mover.EndMove();
                                   string rep = string.Format(Properties.Resources.MarkasUsed_Post_Command_MarkasUsed_Post_Command__0__is_marked_as_used_, randomPiece.GetName());
                                   CardSubject.Report(rep);
                                   new CardCleanup_Command().Execute();
                                   new NextPlayer_Command().Execute();
                               }
                           };
        }
    }
}
