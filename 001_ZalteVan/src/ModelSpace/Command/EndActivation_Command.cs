/*
 * Ends the current activation. It adjusts the active pieces' movement state according to group
 * activation and the classic AP option, clears every selection the activation used, and then
 * raises a static event with the context.
 */
using System;
using System.Runtime.CompilerServices;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.GameOptions;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class EndActivation_Command : ICommand
    {
        public delegate void Executing(Context context);

        /// <summary>
        /// Static, so shared by every instance and outside serialized state; add and remove are
        /// synchronized.
        /// </summary>
        private static Executing executingHandlers;

        public static event Executing ExecutingHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { executingHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { executingHandlers -= value; }
        }


        public EndActivation_Command()
        {
            Executor = new Invoker(delegate
                                       {
                                           if (Context.IsGroupActivation())
                                           {
                                               foreach (var p in Context.ActivePieces)
                                                   p.Mover.LoseCapBump();
                                           }
                                           // With classic APs on, unless the order mode is
                                           // SpendCard, pieces also lose all remaining APs.
                                           if (OptionManager.Instance.ClassicAps() &&
                                               Context.OrderMode.orderMode != OrderMode.Type.SpendCard)
                                           {
                                               foreach (var p in Context.ActivePieces)
                                               {
                                                   p.Mover.LoseCapBump();
                                                   p.Mover.SetAPs(0);
                                               }
                                           }
                                           // Must run before ClearActivePieces, which empties the
                                           // collection this loop reads.
                                           foreach (var p in Context.ActivePieces)
                                           {
                                               p.Selected = false;
                                               p.SelectedForMoving = false;
                                           } //clear out selection when piece activation ends
                                           Context.ClearActivePieces();
                                           Context.HexMap.MoveSelection.Clear();
                                           Context.MovingPiece = null;

                                           // Handlers run last, so they see the context with no
                                           // active pieces, no move selection and no moving piece.
                                           if (executingHandlers != null)
                                           {
                                               executingHandlers(Context);
                                           }
                                       }
                );
        }
    }
}
