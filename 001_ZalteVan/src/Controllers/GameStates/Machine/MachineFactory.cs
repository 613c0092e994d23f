/*
 * Builds the game-specific part of the state table that GameSceneStateMachine fills in its
 * constructor. The abstract factory declares CreateStates, and CohMachineFactory creates one state
 * object per enum id from 1000 upward and returns them in a fresh dictionary. The machine adds ids
 * 1 to 3 to this dictionary afterwards with Dictionary.Add, so any key in that range here would
 * make machine construction throw. Every state gets the same scene, context and machine, plus an
 * id from this enum as its final constructor argument.
 */
using System.Collections.Generic;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.GameStates;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.GameStates.PlayerInput;
using ZalteVan.ModelSpace;
using ZalteVan.ModelSpace.ContextSpace;

namespace ZalteVan.Controllers.GameStates.Machine
{
    public abstract class MachineFactory
    {
        public abstract Dictionary<int, GameSceneState> CreateStates(GameScene.GameScene gameScene, Context context, GameSceneStateMachine machine);
    }

    public class CohMachineFactory : MachineFactory
    {
        /// <summary>
        /// Values 0 to 3 come from declaration order and match the machine's own States enum.
        /// GameSceneEdit restarts numbering at 1000, so the members after it are numbered
        /// implicitly: PlayerInput is 1001 and PrePlayerInput is 1011. Inserting a member inside
        /// that run shifts every later id, so new members belong at the end.
        /// </summary>
        public enum States
        {
            None,
            PickSomething,
            CommandQueue,
            LongTask,
            GameSceneEdit = 1000,
            PlayerInput,
            TurnSetup,
            ArtillerySetup,
            PlaceSomething,
            NicePictureState,
            ReinforcementSetup,
            GameSetupState,
            Victory,
            PlayVideoState,
            PointBuySetupState,
            PrePlayerInput,
        }

        public override Dictionary<int, GameSceneState> CreateStates(GameScene.GameScene gameScene, Context context, GameSceneStateMachine machine)
        {
            // Each key is added once with Dictionary.Add, so a repeated key throws
            // ArgumentException instead of replacing a state. All twelve members from 1000 on get
            // an entry.
            var ret = new Dictionary<int, GameSceneState>();

            var gameSceneEditState = new GameSceneEditState(gameScene, context, machine, (int) CohMachineFactory.States.None);
            var playerInputState = new PlayerInputState(gameScene, context, machine, (int) CohMachineFactory.States.None);
            var turnSetupState = new TurnSetupState(gameScene, context, machine, (int) CohMachineFactory.States.None);
            var artillerySetupState = new ArtillerySetupState(gameScene, context, machine, (int) CohMachineFactory.States.ReinforcementSetup);
            var pointBuySetupState = new PointBuySetupState(gameScene, context, machine, (int) CohMachineFactory.States.ArtillerySetup);
            var placeSomethingState = new PlaceSomethingState(gameScene, context, machine, (int) CohMachineFactory.States.PrePlayerInput);
            var reinforcementSetupState = new ReinforcementSetupState(gameScene, context, machine, (int) CohMachineFactory.States.PlaceSomething);
            var gameSetupState = new GameSetupState(gameScene, context, machine, (int) CohMachineFactory.States.None);
            var victoryState = new VictoryState(gameScene, context, machine, (int) CohMachineFactory.States.None);
            var niceVideoState = new PlayVideoState(gameScene, context, machine, (int) CohMachineFactory.States.TurnSetup);
            // Unlike the others, this state takes an empty string as its first argument and its
            // own id as the final argument.
            var nicePictureState = new NicePictureState("", gameScene, context, machine, (int) CohMachineFactory.States.NicePictureState);
            var prePlayerinputState = new PrePlayerInput(gameScene, context, machine, (int) CohMachineFactory.States.PlayerInput);

            ret.Add((int) CohMachineFactory.States.GameSceneEdit, gameSceneEditState);
            ret.Add((int) CohMachineFactory.States.PlayerInput, playerInputState);
            ret.Add((int) CohMachineFactory.States.TurnSetup, turnSetupState);
            ret.Add((int) CohMachineFactory.States.ArtillerySetup, artillerySetupState);
            ret.Add((int) CohMachineFactory.States.PointBuySetupState, pointBuySetupState);
            ret.Add((int)CohMachineFactory.States.PlaceSomething, placeSomethingState);
            ret.Add((int)CohMachineFactory.States.ReinforcementSetup, reinforcementSetupState);
            ret.Add((int) CohMachineFactory.States.GameSetupState, gameSetupState);
            ret.Add((int)CohMachineFactory.States.Victory, victoryState);
            ret.Add((int)CohMachineFactory.States.NicePictureState, nicePictureState);
            ret.Add((int)CohMachineFactory.States.PlayVideoState, niceVideoState);
            ret.Add((int)CohMachineFactory.States.PrePlayerInput, prePlayerinputState);

            return ret;
        }
    }
}
