/*
 * Command that switches the pick-something state off, then builds the machine's pop-state command
 * and executes it at once.
 */
namespace ZalteVan.ModelSpace.Command
{
    public class PopPickSomethingState_Command : ICommand
    {
        public PopPickSomethingState_Command()
        {
            Executor = new Invoker(
                    () =>
                    {
                        Context.Machine.PickSomethingState.SwitchFromPickSomethingState();
                        Context.Machine.PopStateCommand().Execute();
                    });
        }
    }
}
