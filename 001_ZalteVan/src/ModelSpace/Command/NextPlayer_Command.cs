/*
 * Hands the activation to the next player, or ends the whole turn once every player has passed.
 * Before that it levels a pick-group's action points, runs end-of-turn strategies for the outgoing
 * player's pieces and clears every group-move flag. Players with pending skips are passed over,
 * then start-of-turn strategies run for the new player and the static event fires.
 */
#region

using System;
using System.Linq;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using Microsoft.Xna.Framework;

#endregion

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class NextPlayer_Command : ICommand
    {
        #region Delegates and Events

        public delegate void Executing(Context context);

        /// <summary>
        /// Static, so subscribers hear every instance; raised only after a hand-off, not when the
        /// turn ends through EndOfTurn_Command.
        /// </summary>
        public static event Executing ExecutingHandler;

        #endregion

        protected override bool IsNextPlayer()
        {
            return true;
        }

        public NextPlayer_Command()
        {
            Executor = () =>
            {
                if (Context.ActivePlayer == null)
                    return;
                if (Context.IsGroupActivation())
                    if (Context.OrderMode.orderMode == OrderMode.Type.PickGroup)
                    {
                        // Every group member drops to the lowest AP count in the group, e.g. 3, 5
                        // and 4 all become 3.
                        int minAPs = (int)
                            Context.ActivePieces.Aggregate(float.MaxValue,
                                                           (current, p) =>
                                                           MathHelper.Min(p.Mover.GetAPs(), current));
                        foreach (var p in Context.ActivePieces)
                        {
                            p.Mover.SetAPs(minAPs);
                        }

                    }
                foreach (var p in Context.PieceManager)
                {
                    if (p.PlayerName == Context.ActivePlayer.Name)
                        p.StrategiesOnEndOfTurn();
                }
                foreach (var p in Context.PieceManager)
                {
                    p.MovedWithGroupMoveThisActivation = false;
                }
                // The early return skips the hand-off, the start-of-turn strategies and the event.
                if (Context.DidAllPlayersPass() || Context.GameScene.PlayerManager.PlayerList.All(x => x.PassEntireTurn))
                {
                    new EndOfTurn_Command().Execute();
                    return;
                }
                Context.ActivePlayer = Context.GameScene.PlayerManager.GetNextPlayer(Context.ActivePlayer.Name);

                // Each pass spends one skip, so a player with SkipActivation 2 is passed over now
                // and again next time.
                while (Context.ActivePlayer.SkipActivation > 0)
                {
                    Context.ActivePlayer.SkipActivation--;
                    string report = String.Format(Properties.Resources.NextPlayer_Command_NextPlayer_Command__0__lose_a_turn, Context.ActivePlayer.DisplayName);
                    CommandSubject.Report(report);
                    Context.ActivePlayer = Context.GameScene.PlayerManager.GetNextPlayer(Context.ActivePlayer.Name);
                }

                foreach (var p in Context.PieceManager)
                {
                    if (p.PlayerName == Context.ActivePlayer.Name)
                        p.StrategiesOnStartOfTurn();
                }

                if (ExecutingHandler != null)
                    ExecutingHandler(Context);
            };
        }
    }
}
