using System.Collections.Generic;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
namespace ZalteVan.Controllers.GameStates.Machine
{

    public interface ISwitchState
    {
        /// <summary>
        /// Empties the current state stack, makes flag "true" to 
        /// completely change the state.
        /// </summary>
        /// <param name="newState"></param>
        /// <returns></returns>
        ICommand SwitchCommand(int newState);

        /// <summary>
        /// Push the new state on; the old state is still on the stack.
        /// </summary>
        /// <param name="newState"></param>
        /// <returns></returns>
        ICommand PushStateCommand(int newState);

        ICommand PopStateCommand();

        /// <summary>
        /// Push the new state on; the old state is still on the stack.
        /// </summary>
        ICommand PushAndPickSomethingStateCommand(Player player,
                    List<MapCoord> invalidHexList, List<Piece> invalidPieceList,
                    string message);

    }
}
