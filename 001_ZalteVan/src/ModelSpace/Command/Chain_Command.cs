/*
 * Command that runs a list of commands in insertion order. The executor reads the list when it
 * runs, so commands added through Add after construction run too, after the constructor's
 * commands.
 */
using System.Collections.Generic;

namespace ZalteVan.ModelSpace.Command
{
    public class Chain_Command : ICommand
    {
        private readonly List<ICommand> list = new List<ICommand>();
        public Chain_Command(params ICommand[] coms)
        {
            foreach (var com in coms)
            {
                list.Add(com);
            }

            Executor = new Invoker(() => 
            {
                foreach (var command in list)
                {
                    command.Execute();
                }
            });
        }

        public void Add(ICommand add)
        {
            list.Add(add);
        }
    }
}
