/*
 * Holds one piece's AI scripts, each id at most once, with the trigger count of each and the
 * piece's stat fields. Execute walks the list in its current order and stops at the first script
 * that reports done. SortByPriority therefore sets which script wins when several could act.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZalteVan.ModelSpace.AI.Scripts;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI
{
    [Serializable]
    public class ScriptListForPiece
    {
        readonly List<ScriptWithInfo> m_List;

        public ReadOnlyCollection<ScriptWithInfo> List
        {
            get
            {
                return m_List.AsReadOnly();
            }
        }

        public string PieceName
        {
            get;
            private set;
        }

        public TeamName TeamName
        {
            get;
            private set;
        }

        public int Points
        {
            get;
            set;
        }

        public bool WasKilled
        {
            get;
            set;
        }

        public int TurnsLived
        {
            get;
            set;
        }

        public bool DontRecordStats
        {
            get;
            set;
        }


        public ScriptListForPiece()
        {
            m_List = new List<ScriptWithInfo>();
        }

        public ScriptListForPiece(string pieceName, TeamName teamName) : this()
        {
            PieceName = pieceName;
            TeamName = teamName;
        }

        public void SortByPriority()
        {
            // Sorts in descending priority: the comparer returns 1 when x is lower, so priorities
            // 2, 5, 3 become 5, 3, 2.
            m_List.Sort((x, y) => Scripts.ScriptTable.GetScript(x.Id).GetPriority() < Scripts.ScriptTable.GetScript(y.Id).GetPriority() ? 1 : Scripts.ScriptTable.GetScript(x.Id).GetPriority() > Scripts.ScriptTable.GetScript(y.Id).GetPriority() ? -1 : 0);
        }

        /// <summary>
        /// A script counts as active once it has triggered at least once.
        /// </summary>
        public int CountActive()
        {
            return m_List.Count(x => x.TimesTriggered > 0);

        }

        public int CountNonActive()
        {
            return m_List.Count(x => x.TimesTriggered == 0);
            
        }

        public void AddScript(ScriptId script)
        {
            // Adding an id already in the list does nothing.
            if (!m_List.Any(x => x.Id == script))
            {
                m_List.Add(new ScriptWithInfo(script));
            }
        }

        /// <summary>
        /// Runs at most one script to completion per call. Move scripts are skipped once a script
        /// sets its happyHere output, and while the piece is making a bonus move only move scripts
        /// execute. The first script that sets isDone records a trigger and ends the call. Ids that
        /// ScriptTable does not resolve are skipped.
        /// </summary>
        public void Execute(Context context, Piece piece)
        {
            Players.Player player = context.ActivePlayer;
            bool hasDoneMove = false;
            foreach (ScriptWithInfo scriptWithInfo in m_List)
            {
                IScript script = ScriptTable.GetScript(scriptWithInfo.Id);
                if (script != null)
                {
                    bool scriptIsDone = false;
                    if (!hasDoneMove || !script.IsMove()) // can't do more than one move script per AI Piece
                    {
                        if (!piece.Mover.IsMakingBonusMove() || script.IsMove())
                        {
                            bool happyHereNotPossible = false;
                            script.Execute(piece, ref scriptIsDone, ref happyHereNotPossible);
                            hasDoneMove |= happyHereNotPossible;
                        }

                        if (scriptIsDone)
                        {
                            scriptWithInfo.RecordTrigger();
                            return; // only trigger one script per think
                        }
                    }
                }
            }
        }
    }
}
