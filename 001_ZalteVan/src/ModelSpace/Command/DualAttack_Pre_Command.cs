namespace ZalteVan.ModelSpace.Command {
    using System;
    using Players;

    [Serializable]
    internal class DualAttack_Pre_Command : ICommand {
        public DualAttack_Pre_Command() {
            CanDo = new Permitter(() => {
                var targetPlayer = GetTargetPlayer();
                if (targetPlayer != null) return true; // make it so that whenever we can do dual attack that we always decide to use it
                return false;
            });

            AIExecutor = new AIInvoker(() => {
                var targetPlayer = GetTargetPlayer();
                if (targetPlayer != null) {
                    return true;
                }
                return false;
            });

            Executor = new Invoker(() => {
				                       var targetPlayer = GetTargetPlayer();
				                       if (targetPlayer != null) {
					                       targetPlayer.SkipActivation = 2; // in case they click to use for real after selecting an enemy we must skip them from getting any cards
				                       }
				                       new CardCleanup_Command().Execute();
				                       new NextPlayer_Command().Execute();
			                       });
        }

        static Player GetTargetPlayer() {
            return ZalteVan.ModelSpace.Info.Info.GetNearestEnemyPlayer(ICommand.Context, ICommand.Context.ActivePlayer);
        }
    }
}
