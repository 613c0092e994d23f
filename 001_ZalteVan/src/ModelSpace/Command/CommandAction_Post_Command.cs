/*
 * Post-step command whose executor does nothing but run a CardCleanup_Command.
 */
using System;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    internal class CommandAction_Post_Command : ICommand
    {
        public CommandAction_Post_Command()
        {
            Executor = new Invoker(() =>
                                       {
                                           new CardCleanup_Command().Execute();
                                       });
        }
    }
}
