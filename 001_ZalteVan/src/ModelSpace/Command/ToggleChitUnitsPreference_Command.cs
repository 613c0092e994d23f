/*
 * A command whose invoker flips the 2D-counter display option. It reads the current setting from
 * OptionManager and writes back its negation, so each run alternates it.
 */
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.GameOptions;

namespace ZalteVan.ModelSpace.Command
{
    public class ToggleChitUnitsPreference_Command : ICommand
    {
        public ToggleChitUnitsPreference_Command()
        {
            Executor =
                new Invoker(
                    () =>
                        {
                            bool units = OptionManager.Instance.IsUsing2DCounters();
                            units = !units;
                            OptionManager.Instance.Use2DCounters(units);
                        });
        }
    }
}
