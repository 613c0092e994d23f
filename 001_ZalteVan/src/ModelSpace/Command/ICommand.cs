/*
 * Base for commands: each subclass fills the Executor, CanDo, Undo or AIExecutor delegates in its
 * constructor, and callers run them through Execute and AIExecute. Static state is shared by all
 * commands. That state is the Context set by SetContext, which the executors read, the three
 * subjects, and a queue that AI scripts fill with AddAi and ExecuteAIList runs in order and then
 * empties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.Command
{
    /// <summary>
    /// Both for commands and for AI execution
    /// </summary>
    [Serializable]
    public abstract class ICommand
    {
        [NonSerialized]
        protected static Context Context;
        [NonSerialized]
        protected Invoker Executor;
        [NonSerialized]
        public Invoker Undo;
        [NonSerialized]
        public Permitter CanDo;
        [NonSerialized]
        protected AIInvoker AIExecutor;
        [NonSerialized]
        public static Subject CommandSubject = new Subject();
        [NonSerialized]
        public static Subject CardSubject = new Subject();
        [NonSerialized]
        public static Subject HeadlineSubject = new Subject();
        
        /// <summary>
        /// alternative ai command list that doesn't get undone
        /// </summary>
        private static readonly List<ICommand> _AICommandList = new List<ICommand>();

        public static void SetContext(Context _context)
        {
            Context = _context;
        }

        public static ReadOnlyCollection<ICommand> AICommandList
        {
            // A read-only wrapper over the live list, so it shows later additions and removals.
            get { return _AICommandList.AsReadOnly(); }
        }

        public static void ClearAi()
        {
            _AICommandList.Clear();
        }

        public static void AddAi(ICommand com)
        {
            _AICommandList.Add(com);
        }

        public static bool AnyAiCommands()
        {
            return _AICommandList.Any();
        }

        /// <summary>
        /// Commands run in queue order, then the queue is cleared. The list must not change during
        /// the loop, because a List throws when it is modified while being enumerated.
        /// </summary>
        public static void ExecuteAIList()
        {
            foreach (var c in AICommandList)
            {
                c.Execute();
            }
            ClearAi();
        }

        /// <summary>
        /// Runs every invoker combined into Executor, including any added through AddExecutor.
        /// </summary>
        public virtual void Execute()
        {
            Executor();
        }

        public virtual bool AIExecute()
        {
            return AIExecutor();
        }

        public virtual void AddExecutor(Invoker inv)
        {
            // Delegates combine in a chain, so added invokers run after the existing ones, in the
            // order they were added.
            Executor += inv;
        }

        public string CommandLine { get; protected set; }

        /// <summary>
        /// Overridden by commands that pass the turn to the next player;
        /// RemoveAllButLastNextPlayerCommands uses it to find them.
        /// </summary>
        protected virtual bool IsNextPlayer()
        {
            return false;
        }
        /// <summary>
        /// Removes the earliest next-player commands from the AI queue until only the last one
        /// queued is left; three queued leaves just the third.
        /// </summary>
        public static void RemoveAllButLastNextPlayerCommands()
        {
            while (_AICommandList.Count(x => x.IsNextPlayer()) > 1)
            {
                var toRemove = _AICommandList.Find(x => x.IsNextPlayer());
                _AICommandList.Remove(toRemove);
            }
        }
    }

    [Serializable]
    class PopPickState_Command : ICommand
    {
        /// <summary>
        /// Defers pushing the pick state until execution, so it can be queued like any other
        /// command.
        /// </summary>
        public PopPickState_Command(Player player, List<Map.Coordinates.MapCoord> invalidHexList,
            List<Pieces.Piece> invalidPieceList, string message)
        {
            Executor = () => Context.Machine.PushAndPickSomethingStateCommand(player, invalidHexList, 
                invalidPieceList, message).Execute();
        }
    }
}
