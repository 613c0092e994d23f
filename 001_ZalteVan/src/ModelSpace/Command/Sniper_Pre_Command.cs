/*
 * Sniper card command. It is allowed, and chosen by the AI, only when the nearest enemy player has
 * 3 or fewer CAPs. Executing it uses a random index into a six-entry table to take 0 to 3 CAPs
 * from that player, clamped at zero. It then reports the loss, cleans up the card and passes play
 * to the next player.
 */
using System;
using ZalteVan.ModelSpace.Info;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;
using ZalteVan.DORVADEX;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    class Sniper_Pre_Command : ICommand
    {
        public Sniper_Pre_Command()
        {
            CanDo = new Permitter(
                () =>
                    {
                        // CanDo and the AI check apply the same test: an enemy exists and holds 3
                        // or fewer CAPs.
                        Player p = Info.Info.GetNearestEnemyPlayer(Context, Context.ActivePlayer);
                        if (p != null && Context.GetPlayerContext(p).Caps <= 3)
                        {
                            return true;
                        }
                        return false;
                    });

            AIExecutor = new AIInvoker(
                () =>
                    {
                        Player p = Info.Info.GetNearestEnemyPlayer(Context, Context.ActivePlayer);
                        if (p != null && Context.GetPlayerContext(p).Caps <= 3)
                        {
                            return true;
                        }
                        return false;
                    });

            Executor = new Invoker(
                    () =>
                {
                    // Index 0 loses nothing, 1 and 2 lose one, 3 and 4 lose two, 5 loses three.
                    int[] capsLostByDieRoll = { 0, 1, 1, 2, 2, 3 };
                    int dieRoll = DORVADEX.RandomNumbers.RandGen.Next(6);

                    int capsLost = capsLostByDieRoll[dieRoll];
                    Player p = Info.Info.GetNearestEnemyPlayer(Context, Context.ActivePlayer);
                    if (p != null)
                    {
                        // With 1 CAP and a loss of 2, the result is Max(0, -1) = 0.
                        Context.GetPlayerContext(p).Caps = Math.Max(0, Context.GetPlayerContext(p).Caps - capsLost);
                        string info = string.Format(Resources.Sniper_Pre_Command_Sniper_Pre_Command__0__lose__1__CAPs, p.DisplayName, capsLost);
                        CardSubject.Report(info);
                        HeadlineSubject.Report(info);
                        // Without an enemy player nothing happens, and the turn does not pass.
                        new CardCleanup_Command().Execute();
                        new NextPlayer_Command().Execute();
                    }
                });
        }
    }
}
