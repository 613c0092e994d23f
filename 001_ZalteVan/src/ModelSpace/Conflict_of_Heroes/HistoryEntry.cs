/*
 * Holds one history line: a description plus the teams' total scores as returned by CloneList on
 * the given list. A null score list is stored as null.
 */
using System;
using System.Collections.Generic;
using ZalteVan.DORVADEX;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    [Serializable]
    public class HistoryEntry
    {
        public string Description;
        public List<TeamAndValue> TotalScoreList;

        public HistoryEntry(string description, IEnumerable<TeamAndValue> totalScoreList)
        {
            this.Description = description;
            this.TotalScoreList = (totalScoreList != null) ? totalScoreList.CloneList() : null;
        }
    }


}
