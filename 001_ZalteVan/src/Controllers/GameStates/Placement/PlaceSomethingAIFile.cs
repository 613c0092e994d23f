/*
 * Records the grid cells a human player picks while placing one kind of tile, and later replays
 * one of those recorded sequences as a list of placement plans. AddToPlan and RemoveFromPlan edit
 * an in-memory log, and InitForNewPlayer resets that log. WritePlan appends the log, ended by an
 * ENDPLAN line, to a text file named from the scenario, player and tile. LoadPlan reads the same
 * file, counts its ENDPLAN-terminated blocks and loads one block chosen by RandGen.
 * InitForNewPlayer has to run first, because the file name depends on the player and tile it sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.TileData;
using ZalteVan.DORVADEX.RandomNumbers;

namespace ZalteVan.Controllers.GameStates.Placement
{
    [Localizable(false)]
    public class PlaceSomethingAIFile
    {
        #region Logic Members

        private readonly string ScenarioFilename;
        /// <summary>
        /// Filled by LoadPlan, which clears it at the start of every load.
        /// </summary>
        public readonly List<PlacementPlan> PlacementPlanList = new List<PlacementPlan>();
        string TileNameToPlace;
        /// <summary>
        /// Holds one "x&lt;TAB&gt;y" line per placed cell, in placement order.
        /// </summary>
        StringBuilder PlacementLog = new StringBuilder();
        PlayerName PlayerName;

        #endregion

        #region Event Definitions And Constructors

        public PlaceSomethingAIFile(string scenarioFilename)
        {
            ScenarioFilename = scenarioFilename;
        }
        #endregion


        #region Logic Methods

        /// <summary>
        /// Returns null until both a scenario path and a tile name are known. Example:
        /// "maps/a.scenario" with player text "Red" and tile "Tank" gives "maps/a_RedTank.txt".
        /// </summary>
        string GetFileName()
        {
            if (ScenarioFilename == null) return null;
            if (TileNameToPlace == null) return null;
            return ScenarioFilename.Replace(".scenario", "_" + PlayerName + TileNameToPlace + ".txt");
        }

        public void AddToPlan(int x, int y)
        {
            PlacementLog.AppendLine(x + "\t" + y);
        }

        /// <summary>
        /// Undoes only the most recent entry: the text is cut only when the log ends with exactly
        /// this coordinate line, and otherwise nothing changes.
        /// </summary>
        public void RemoveFromPlan(int x, int y)
        {
            string line = x + "\t" + y + Environment.NewLine;
            if (PlacementLog.ToString().EndsWith(line))
                PlacementLog.Length -= line.Length;
        }

        public void InitForNewPlayer(PlayerName playerName, IMapPlacer placing)
        {
            PlayerName = playerName;
            TileNameToPlace = placing.GetName();
            PlacementLog = new StringBuilder();
        }

        /// <summary>
        /// Nothing is written when any player is a computer, when the editor flag is off, or when
        /// nothing was placed.
        /// </summary>
        public void WritePlan(PlayerManager playerManager)
        {
            //never write a placement plan when a computer player is in the game
            if (playerManager.PlayerList.Any(p => p.IsComputer)) return;

            //never write a placement plan if not in editor mode
            if (!Application.GodMode.Editor ) return;

            if (PlacementLog.Length == 0) return;

            PlacementLog.AppendLine("ENDPLAN");

            var filename =  GetFileName();
            if (filename == null) return;

            // AppendText creates the file if it is absent, so each call adds one more plan block
            // after the earlier ones.
            using (var sw = File.AppendText(filename))
            {
                sw.Write(PlacementLog.ToString());
                sw.Close();
            }
        }
       
        /// <summary>
        /// Works in two passes: the first counts the plans, and the second walks to the chosen one.
        /// </summary>
        public void LoadPlan()
        {
            PlacementPlanList.Clear();

            var filename = GetFileName();
            if (filename == null) return;

            string line;
            int numPlans = 0;

            try
            {
                using (var sr = File.OpenText(filename))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line == "ENDPLAN") numPlans++;
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file leaves the plan list empty.
                return;
            }


            var planToLoad = RandGen.Next(numPlans);

            try
            {
                using (var sr = File.OpenText(filename))
                {
                    // Example: with planToLoad 1, the first block's lines are skipped. Its ENDPLAN
                    // drops the value to 0, so the second block's lines are read. The next ENDPLAN
                    // makes it -1, and the following line stops the loop.
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line == "ENDPLAN") planToLoad--;
                        else if (planToLoad == 0)
                        {
                            // Each plan line is expected to hold x and y as two tab-separated
                            // integers.
                            var bits = line.Split('\t');
                            var x = Convert.ToInt32(bits[0]);
                            var y = Convert.ToInt32(bits[1]);
                            var next = new PlacementPlan(x, y);
                            PlacementPlanList.Add(next);
                        }
                        else if (planToLoad < 0) break;
                    }
                }
            }
            catch (FileNotFoundException)
            {
            }
        }
        #endregion
    }
}
