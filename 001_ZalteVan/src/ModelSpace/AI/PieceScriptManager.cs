/*
 * Keeps two lists of per-piece script lists, a custom one and a standard one, and runs whichever
 * entry matches a piece's UnitName. Execute tries the custom list first and falls back to
 * StandardModelExecute when nothing matches. On a miss, StandardModelExecute calls
 * ScenarioScriptManager.CreateStandardScript with the piece's unit name, team name and this
 * manager, then calls itself again.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using global::ZalteVan.ModelSpace.AI.Scripts;
using global::ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Pieces;

#endregion

namespace ZalteVan.ModelSpace.AI
{
    [Serializable]
    public class PieceScriptManager
    {
        #region Fields

        private readonly List<ScriptListForPiece> m_ScriptList;
        private readonly List<ScriptListForPiece> m_StandardScriptList;

        #endregion

        #region Properties

        /// <summary>
        /// Returns a read-only view, so entries are added only through AddScriptList and
        /// AddStandardScriptList.
        /// </summary>
        public ReadOnlyCollection<ScriptListForPiece> ScriptList
        {
            get { return m_ScriptList.AsReadOnly(); }
        }

        public ReadOnlyCollection<ScriptListForPiece> StandardScriptList
        {
            get { return m_StandardScriptList.AsReadOnly(); }
        }

        #endregion

        public PieceScriptManager()
        {
            m_ScriptList = new List<ScriptListForPiece>();
            m_StandardScriptList = new List<ScriptListForPiece>();
        }

        public void Clear()
        {
            m_ScriptList.Clear();
            m_StandardScriptList.Clear();
        }

        public void AddScriptList(ScriptListForPiece scriptList)
        {
            m_ScriptList.Add(scriptList);
        }

        public void AddStandardScriptList(ScriptListForPiece scriptList)
        {
            m_StandardScriptList.Add(scriptList);
        }

        /// <summary>
        /// Gives the first custom entry whose PieceName equals the key, or null when none does; the
        /// standard list is not searched.
        /// </summary>
        public ScriptListForPiece this[string pieceName]
        {
            get { return m_ScriptList.Find(x => x.PieceName == pieceName); }
        }

        public void Execute(Context context, Piece piece)
        {
            // Only the first matching entry runs, and the return skips the standard fallback, so
            // later entries with the same name are never run.
            foreach (ScriptListForPiece scriptList in from scriptList in ScriptList
                                                      where scriptList.PieceName == piece.UnitName
                                                      select scriptList)
            {
                scriptList.Execute(context, piece);
                return;
            }
            StandardModelExecute(context, piece);
        }

        public void StandardModelExecute(Context context, Piece piece)
        {
            foreach (ScriptListForPiece scriptList in from scriptList in StandardScriptList
                                                      where scriptList.PieceName == piece.UnitName
                                                      select scriptList)
            {
                scriptList.Execute(context, piece);
                return;
            }
            // The recursive call ends only once the standard list holds an entry named after
            // piece.UnitName, so CreateStandardScript has to register one through this manager.
            ScenarioScriptManager.CreateStandardScript(piece.UnitName, piece.TeamName, this);
            StandardModelExecute(context, piece);
        }
    }
}
