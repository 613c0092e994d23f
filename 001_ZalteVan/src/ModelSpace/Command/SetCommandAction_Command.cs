/*
 * Command whose Executor is an empty action, so executing it changes nothing; the constructor does
 * not keep its arguments.
 */
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Command
{
    [System.Serializable]
    public class SetCommandAction_Command : ICommand
    {
        public SetCommandAction_Command(Context context, Piece piece)
        {
            Executor = new Invoker(() => { });
        }
    }
}
