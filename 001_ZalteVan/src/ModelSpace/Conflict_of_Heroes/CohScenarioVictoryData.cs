/*
 * Holds a scenario's victory data (victory hexes, team kill values, per-unit kill values and a
 * scoring script) and writes a description of the victory hexes at one map coordinate to a report
 * Subject. DescribeVictoryHex keeps an ordering of HexList by each hex's earliest scoring turn,
 * tagged with the coordinate it was built for. Both of those fields are NonSerialized, so they are
 * null after deserialization and are rebuilt on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.Properties;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    [Serializable]
    public class CohScenarioVictoryData
    {
        /// <summary>
        /// Readonly fixes only the reference; entries can still be added or removed, and the next
        /// description sees them.
        /// </summary>
        public readonly List<VictoryHex> HexList;

        /// <summary>
        /// A deferred LINQ query rather than a stored list, so each enumeration re-sorts whatever
        /// HexList holds at that moment.
        /// </summary>
        [NonSerialized]
        private IOrderedEnumerable<VictoryHex> SortedHexList;

        [NonSerialized]
        private MapCoord? HexListSortedForCoord;

        public List<TeamAndValue> KillsValueList { get; set; }

        public string ScoringScript { get; set; }

        /// <summary>
        ///     Unit master name (eg "152mm Howitzer") and the value each unit is worth if killed.
        /// </summary>
        public List<PieceAndValue> PieceAndValueList { get; set; }

        public CohScenarioVictoryData()
        {
            HexList = new List<VictoryHex>();
            KillsValueList = new List<TeamAndValue>();
            PieceAndValueList = new List<PieceAndValue>();
        }

        /// <returns>Number of VictoryHex records that were reported</returns>
        public int DescribeVictoryHex( MapCoord coord, Subject subject)
        {
            int resultCount = 0;
            bool firstResult = false;

            // Sort the list so victory hexes are reported/described with the hex listed first that scores earliest in the game.
            if (!HexListSortedForCoord.HasValue || HexListSortedForCoord != coord)
            {
                SortedHexList =
                    (from h in HexList
                     orderby h.TurnsScored.Any() ? h.TurnsScored.Min() : 0
                     select h);
                HexListSortedForCoord = coord;
            }

            if (SortedHexList != null)
                foreach (VictoryHex ovc in SortedHexList)
                {
                    if (ovc.Coord == coord)
                    {
                        // Only the first matching hex gets a yellow title (its Name, or a stock
                        // label when Name is empty); each later one is preceded by a blank line
                        // instead.
                        if (!firstResult)
                        {
                            subject.Report((String.IsNullOrEmpty(ovc.Name) ? Resources.CohScenarioVictoryData_DescribeVictoryHex_Victory_Hex:
                                                                             ovc.Name), Color.Yellow);
                            firstResult = true;
                        }
                        else
                        {
                            subject.Report(" ");
                        }

                        if (!String.IsNullOrEmpty(ovc.Notes))
                        {
                            subject.Report(ovc.Notes);
                        }
                        foreach (TeamAndValue tav in ovc.TeamValuesList) subject.Report(String.Format(Resources.CohScenarioVictoryData_DescribeVictoryHex__0__score__1_, tav.TeamName, tav.Value));
                        // Exactly one scoring turn uses the singular wording; zero or several
                        // turns use the plural form.
                        subject.Report(ovc.TurnsScored.Count == 1 ? String.Format(Resources.CohScenarioVictoryData_DescribeVictoryHex_On_turn__0_, ovc.DescribeTurnsScored()):
                                                                    String.Format(Resources.CohScenarioVictoryData_DescribeVictoryHex_Score_on_turns__0_, ovc.DescribeTurnsScored()));
                        if (ovc.Deactivated) subject.Report(Resources.CohScenarioVictoryData_DescribeVictoryHex_Victory_hex_is_deactivated_upon_scoring_);
                        if (ovc.UnitMasterNamesThatCanScoreList.Count > 0)
                        {
                            subject.Report(Resources.CohScenarioVictoryData_DescribeVictoryHex_Only_these_types_of_units_can_score_here_);
                            foreach (var s in ovc.UnitMasterNamesThatCanScoreList) subject.Report("     " + s);
                        }
                        resultCount++;   
                    }
                }

            // Zero means no hex at this coordinate matched and nothing was written.
            return resultCount;
        }
    }
}
