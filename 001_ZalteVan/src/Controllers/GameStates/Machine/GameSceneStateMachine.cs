/*
 * Tracks the active game-screen state, a stack of interrupted states and an integer-keyed table of
 * all states, where ids 1 to 3 are fixed here and the game factory supplies the rest. Transitions
 * run only through ICommand objects whose executors call the private Switch, PushState and
 * PopState methods. Switch replaces the current state outright, a push saves it and calls SwitchTo
 * on the new one, and a pop restores it and calls Refresh. The long-task slot stays empty until
 * the LongTaskState setter fills it, which InvokeLongTask does just before pushing it.
 */
using System;
using System.Collections.Generic;
using ZalteVan.Application;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using System.Threading;

namespace ZalteVan.Controllers.GameStates.Machine
{
    public class GameSceneStateMachine : IGameSceneStateMachine, ISwitchState
    {

        #region Fabricated stuff used only by engine
        /// <summary>
        /// Each command captures the machine and its arguments, so the transition happens only when
        /// the command is executed, not when it is built.
        /// </summary>
        public class SwitchState_Command : ICommand
        {
            public SwitchState_Command(GameSceneStateMachine machine, int newState)
            {
                Executor = () => machine.Switch(newState);
            }
        }

        public class PushState_Command : ICommand
        {
            public PushState_Command(GameSceneStateMachine machine, int newState)
            {
                Executor = () => machine.PushState(newState);
            }
        }

        public class PopState_Command : ICommand
        {
            public PopState_Command(GameSceneStateMachine machine)
            {
                Executor = machine.PopState;
            }
        }

        public class PushAndPickSomethingState_Command : ICommand
        {
            public PushAndPickSomethingState_Command(Player player, GameSceneStateMachine machine,List<MapCoord> invalidHexList,List<Piece> invalidPieceList, string message)
            {
                Executor = () => machine.PushAndPickSomethingState(player,invalidHexList,invalidPieceList,message);
            }
        }

        /// <summary>
        /// The constructor adds keys 1 to 3 with Dictionary.Add, so factory-made states must use
        /// other keys or construction throws.
        /// </summary>
        public enum States
        {
            None = 0,
            PickSomething = 1,
            CommandQueue = 2,
            LongTask = 3
        }
        private readonly Stack<GameSceneState> StateStack;
        private readonly Dictionary<int, GameSceneState> StateDict;
        private LongTaskState m_LongTaskState;
        public GameSceneState GameSceneState { get; private set; }
        private readonly Context Context;
        /// <summary>
        /// Does a reverse lookup by reference over the table and returns 0 when no entry holds the
        /// current state.
        /// </summary>
        public int CurrentState
        {
            get
            {
                foreach (var entry in StateDict)
                {
                    if (entry.Value != null && entry.Value == GameSceneState)
                        return entry.Key;
                }
                return 0;
            }
        }
        public PickSomethingState PickSomethingState { get; private set; }
        public CommandQueueState CommandQueueState { get; private set; }
        public LongTaskState LongTaskState
        {
            get
            {
                return m_LongTaskState;
            }
            set
            {
                m_LongTaskState?.ReleaseHandlers();
                m_LongTaskState = value;
                // Keeps the table in step with the property, so a push of the LongTask id finds
                // the new instance.
                StateDict[(int)States.LongTask] = LongTaskState;
            }
        }

        #endregion

        public static readonly Subject StateSubject = new Subject();
        public static readonly Subject TurnChangeSubject = new Subject();
        #region Constructors
        public GameSceneStateMachine(Context context, GameScene.GameScene gameScene)
        {
            Context = context;
            #region Fixed states (defined at startup in constructor)
            PickSomethingState = new PickSomethingState(gameScene, Context, this, (int)States.None);
            CommandQueueState = new CommandQueueState(gameScene, Context, this, (int)States.None);
            #endregion
            #region Generated states (defined in client/GameFactory
            var machineFactory = GameFactory.Instance.MakeMachineFactory();
            StateDict = machineFactory.CreateStates(gameScene, Context, this);
            StateDict.Add((int)States.PickSomething, PickSomethingState);
            StateDict.Add((int)States.CommandQueue, CommandQueueState);
            // LongTaskState is still null at this point; the key is reserved so that the setter
            // can overwrite it later.
            StateDict.Add((int)States.LongTask, LongTaskState);

            #endregion
            StateStack = new Stack<GameSceneState>();
        }
        #endregion
        public void Clear()
        {
            // Skips null entries, such as a long-task slot that was never set.
            foreach (var state in StateDict.Values)
            {
                if (state != null)
                    state.Clear();
            }

        }

        public static void InvokeLongTask(ThreadStart task, string taskTitle, bool hasCancelButton, Context context,List<Subject> subjectList)
        {
            // The thread is created but not started here; it is handed to the new LongTaskState,
            // and the push is executed at once rather than returned as a command.
            var thread = new Thread(task);
            context.Machine.LongTaskState = new LongTaskState(taskTitle, hasCancelButton, context.GameScene, context, context.Machine, thread, subjectList, (int)States.None);
            context.Machine.PushStateCommand((int)States.LongTask).Execute();
        }

        private void PushAndPickSomethingState(Player player, List<MapCoord> invalidHexList, List<Piece> invalidPieceList, string message)
        {
            // Pushes the current state even if it is null, and uses the fixed PickSomethingState
            // directly instead of going through the table.
            StateStack.Push(GameSceneState);
            GameSceneState = PickSomethingState;
            PickSomethingState.SwitchTo(player, invalidHexList, invalidPieceList, message);

        }
        private void PopState()
        {
            // Stack.Pop throws InvalidOperationException on an empty stack, so every pop must pair
            // with an earlier push; a null entry, saved when no state was active, is removed but
            // leaves the current state unchanged.
            var state = StateStack.Pop();
            if (state != null)
            {
                GameSceneState = state;
                GameSceneState.Refresh();
            }
        }
        private void PushState(int newState)
        {
            GameSceneState state;
            if (StateDict.TryGetValue(newState, out state))
            {
                // An entry that is present but null means the long-task slot was never set.
                if (state == null)
                    throw new ArgumentException("Clients must define LongTaskState before calling PushState.");
                StateStack.Push(GameSceneState);
                GameSceneState = state;
                GameSceneState.SwitchTo();
            }
            else
                throw new ArgumentException("pushing state that DNE in dictionary");

        }

        private void Switch(int newState)
        {
            GameSceneState state;
            if (StateDict.TryGetValue(newState, out state))
            {
                // Unlike PushState, nothing is saved here, so a later pop returns to whatever was
                // stacked before this switch.
                GameSceneState = state;
                GameSceneState.SwitchTo();
            }
            else
                throw new ArgumentException("switching to state that DNE in dictionary");
        }

        public ICommand SwitchCommand(int newState)
        {
            GameSceneState state;
            // The id is checked when the command is built, whereas PushStateCommand leaves the
            // check until the command is executed.
            if (StateDict.TryGetValue(newState, out state))
            {
                return new SwitchState_Command(this, newState);
            }
            else
                throw new ArgumentException("switching to state that DNE in dictionary");
        }
        public ICommand PushStateCommand(int newState)
        {
            return new PushState_Command(this, newState);
        }

        public ICommand PushAndPickSomethingStateCommand(Player player,List<MapCoord> invalidHexList,List<Piece> invalidPieceList,string message)
        {
            return new PushAndPickSomethingState_Command(player,this, invalidHexList,invalidPieceList,message);
        }
        public ICommand PopStateCommand()
        {
            return new PopState_Command(this);
        }
    }
}
