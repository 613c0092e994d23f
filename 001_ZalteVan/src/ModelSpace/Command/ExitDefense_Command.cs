/*
 * A command that takes a piece out of whatever it is in, pays the exit-defense cost and clears its
 * targets. It then raises the static ExecutingHandler event and passes to the next player. CanDo
 * requires a non-null piece that is inside something and a cost the order mode can pay. Executor
 * repeats the piece checks but not the cost check.
 */
using ZalteVan.ModelSpace.ContextSpace;
using System;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class ExitDefense_Command : ICommand
    {
        /// <summary>
        /// Static, so subscribers hear the execution of any instance and receive the shared
        /// Context.
        /// </summary>
        [field: NonSerialized]
        public static event Executing ExecutingHandler;
        public ExitDefense_Command(Piece piece)
        {
            CanDo = () =>
            {
                if (piece == null)
                    return false;
                if (piece.InSomething == false)
                    return false;
                int cost = Conflict_of_Heroes.CohConstants.CostToExitDefense;
                if (Context.OrderMode.CanPayCost(Context, cost) == false)
                    return false;
                return true;
            };
            Executor = () =>
            {
                if (piece == null)
                    return;
                if (piece.InSomething == false)
                    return;
                // The piece exits before the cost is paid and before its targets on the piece and
                // the map are cleared.
                piece.ExitEverything();

                int cost = Conflict_of_Heroes.CohConstants.CostToExitDefense;
                Context.OrderMode.PayCost(Context, cost);

                piece.Attacker.ClearTargets();
                piece.Attacker.ClearTargetsOnMap(Context.HexMap);
                if (ExecutingHandler != null)
                    ExecutingHandler(Context);
                new NextPlayer_Command().Execute();
            };
        }
        public delegate void Executing(Context context);
    }

}
