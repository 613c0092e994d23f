using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
namespace ZalteVan.Controllers.GameStates.Machine
{
    /// <summary>
    /// An interface for dealing with game states like pick something, game scene, etc
    /// </summary>
    public interface IGameSceneStateMachine : ISwitchState
    {
        GameSceneState GameSceneState { get; }

        PickSomethingState PickSomethingState { get; }

        CommandQueueState CommandQueueState { get; }

        LongTaskState LongTaskState { get; set; }

        void Clear();
    }
}
