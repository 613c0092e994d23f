/*
 * Keeps a weight for each pair of piece name and AI script ID, learns those weights from how a
 * finished scenario went, and fills a PieceScriptManager with script lists for the pieces and
 * reinforcements of a new scenario. CreatePieceScriptManagerForScenario first calls Synchronize,
 * which gives each new unit a starting set of weighted candidate scripts chosen by its piece type
 * and drops entries for units no longer present. It then loads each unit's list from a text file,
 * or falls back to the piece's own list, and adds a fixed standard list for every unit. After
 * play, WeightAdjustments turns the score and survival into a fitness, raises the weights of
 * triggered scripts and lowers the untriggered ones, keeping each weight between 0 and MAX_WEIGHT.
 * PickScriptFromMaster draws a script at random in proportion to those weights.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalteVan.ModelSpace.AI.Scripts;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Scenarios;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.DORVADEX.StringStuff;

namespace ZalteVan.ModelSpace.AI
{
    /// <summary>
    /// The state that persists between scenarios is MasterList; the per-type candidate table is
    /// rebuilt by the constructor rather than kept.
    /// </summary>
    [Serializable]
    public class ScenarioScriptManager
    {
        private const int NoScriptsToAdd = 8;
        /// <summary>
        /// Upper clamp for every weight in WeightAdjustments; the lower clamp is 0.
        /// </summary>
        private const double MAX_WEIGHT = 2000;
        /// <summary>
        /// One entry per unit name and script ID, with a weight. Synchronize adds and removes
        /// entries, and WeightAdjustments changes their weights.
        /// </summary>
        public List<ScriptWeight> MasterList { get; set; }
        /// <summary>
        /// Candidate scripts for each piece type, used only when Synchronize seeds a unit that has
        /// no master entries yet. Being protected, it is not written by the XML serializer that the
        /// XmlIgnore attribute below targets.
        /// </summary>
        protected Dictionary<ScriptTypes, List<ScriptId>> ScriptsForScriptTypeDict;

        /// <summary>
        /// The checks run in order, so a piece flagged as both vehicle and gun counts as a vehicle.
        /// Anything not flagged as vehicle, gun or mortar is treated as a squad.
        /// </summary>
        protected ScriptTypes CalcPieceScriptType(Piece piece)
        {
            if (piece.IsVehicle) return ScriptTypes.Vehicle;
            if (piece.IsGun) return ScriptTypes.Gun;
            if (piece.IsMortar) return ScriptTypes.Mortar;
            return ScriptTypes.Squad;
        }

        /// <summary>
        /// Classifies a reinforcement before it is on the map by building a prototype piece from
        /// its master name. Returns null when MakePiece gives no piece, and Synchronize then skips
        /// seeding that unit.
        /// </summary>
        protected ScriptTypes? CalcPieceScriptType( string masterName)
        {
            var piece = PiecePrototype.MakePiece(masterName);
            return piece == null ? (ScriptTypes?) null : CalcPieceScriptType(piece);
        }

        /// <summary>
        /// Excluded from XML serialization, so it keeps its default after the object is loaded.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string RelFilename { get; set; }

        /// <summary>
        /// A new instance starts with an empty master list. Deserialization also runs this
        /// parameterless constructor, so the per-type table is always rebuilt here.
        /// </summary>
        public ScenarioScriptManager()
        {
            MasterList = new List<ScriptWeight>();
            ScriptsForScriptTypeDict = new Dictionary<ScriptTypes, List<ScriptId>>();
            // Gun candidates have no wounded-cover script, no direct victory-hex moves, no
            // support-moved scripts and no flanking.
            ScriptsForScriptTypeDict[ScriptTypes.Gun] = new List<ScriptId>
                                                        {
                                                            ScriptId.AggressiveCover,
                                                            ScriptId.Rally,
                                                            ScriptId.LowPriorityRally,
                                                            ScriptId.FireAtBestOddsNoMoreThan10,
                                                            ScriptId.FireAtBestOddsNoMoreThan9,
                                                            ScriptId.FireAtBestOddsNoMoreThan8,
                                                            ScriptId.FireAtBestOddsNoMoreThan7,
                                                            ScriptId.FireAtBestOddsNoMoreThan6,
                                                            ScriptId.FireAtBestOddsNoMoreThan5,
                                                            ScriptId.MoveTowardNearestEnemy,
                                                            ScriptId.MoveTowardNearestEnemyArmor,
                                                            ScriptId.MoveTowardNearestEnemyGun,
                                                            ScriptId.MoveTowardNearestEnemyInfantry,
                                                            ScriptId.RallyIfNeed10,
                                                            ScriptId.RallyIfNeed9,
                                                            ScriptId.RallyIfNeed8,
                                                            ScriptId.RallyIfNeed7,
                                                            ScriptId.RallyIfNeed6,
                                                            ScriptId.MoveTowardUnoccupiedDefensiveStructure,
                                                            ScriptId.EnterStructureHere,
                                                            ScriptId.MoveTowardClosestUnclaimedOurVictoryHexIfSeeNoEnemies,
                                                            ScriptId.MoveTowardClosestEnemyVictoryHexIfSeeNoEnemies,
                                                            ScriptId.MoveToNearestUnoccHigherTerrain,
                                                            ScriptId.MoveToUnoccHexWithGreatestSight,
                                                            ScriptId.MoveTowardGreatestConcentrationOfEnemies,
                                                            ScriptId.MoveTowardGreatestConcentrationOfEnemiesIfHasLocalPower,
                                                            ScriptId.GoToUnconcentratedEnemyWithin10,
                                                            ScriptId.MoveTowardNearestEnemyIfSeeNoEnemies,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemies,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE1,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE2,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE3,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE4,
                                                            ScriptId.MoveToHexWithin10ThatCanSeeTheMostEnemies,
                                                            ScriptId.MoveToNearestDefensiveHexThatCanSeeNearestVictoryHex,
                                                            ScriptId.MoveTowardNearestEnemyIfHasLocalPower,
                                                            ScriptId.FaceNearestSeenEnemy,
                                                        };
            // Mortar candidates are the gun set plus DefensiveCoverIfWounded, the
            // hex-seen-by-one-enemy move and the vehicle-carrying script.
            ScriptsForScriptTypeDict[ScriptTypes.Mortar] = new List<ScriptId>
                                                        {
                                                            ScriptId.AggressiveCover,
                                                            ScriptId.DefensiveCoverIfWounded,
                                                            ScriptId.Rally,
                                                            ScriptId.LowPriorityRally,
                                                            ScriptId.FireAtBestOddsNoMoreThan10,
                                                            ScriptId.FireAtBestOddsNoMoreThan9,
                                                            ScriptId.FireAtBestOddsNoMoreThan8,
                                                            ScriptId.FireAtBestOddsNoMoreThan7,
                                                            ScriptId.FireAtBestOddsNoMoreThan6,
                                                            ScriptId.FireAtBestOddsNoMoreThan5,
                                                            ScriptId.MoveTowardNearestEnemy,
                                                            ScriptId.MoveTowardNearestEnemyArmor,
                                                            ScriptId.MoveTowardNearestEnemyGun,
                                                            ScriptId.MoveTowardNearestEnemyInfantry,
                                                            ScriptId.RallyIfNeed10,
                                                            ScriptId.RallyIfNeed9,
                                                            ScriptId.RallyIfNeed8,
                                                            ScriptId.RallyIfNeed7,
                                                            ScriptId.RallyIfNeed6,
                                                            ScriptId.MoveTowardUnoccupiedDefensiveStructure,
                                                            ScriptId.EnterStructureHere,
                                                            ScriptId.MoveTowardClosestUnclaimedOurVictoryHexIfSeeNoEnemies,
                                                            ScriptId.MoveTowardClosestEnemyVictoryHexIfSeeNoEnemies,
                                                            ScriptId.MoveToNearestUnoccHigherTerrain,
                                                            ScriptId.MoveToUnoccHexWithGreatestSight,
                                                            ScriptId.MoveToClosestHexWithin5ThatCanOnlyBeSeenByOneEnemy,
                                                            ScriptId.MoveTowardGreatestConcentrationOfEnemies,
                                                            ScriptId.MoveTowardGreatestConcentrationOfEnemiesIfHasLocalPower,
                                                            ScriptId.GoToUnconcentratedEnemyWithin10,
                                                            ScriptId.MoveTowardNearestEnemyIfSeeNoEnemies,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemies,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE1,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE2,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE3,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE4,
                                                            ScriptId.MoveToHexWithin10ThatCanSeeTheMostEnemies,
                                                            ScriptId.MoveToNearestDefensiveHexThatCanSeeNearestVictoryHex,
                                                            ScriptId.MoveTowardNearestEnemyIfHasLocalPower,
                                                            ScriptId.FaceNearestSeenEnemy,
                                                            ScriptId.MoveTowardNearestNonCarryingVehicleAndExitWhenEngaged,
                                                        };
            // Squads get the widest set, including the unconditional victory-hex moves, every
            // support-moved variant and flanking.
            ScriptsForScriptTypeDict[ScriptTypes.Squad] = new List<ScriptId>
                                                        {
                                                            ScriptId.AggressiveCover,
                                                            ScriptId.DefensiveCoverIfWounded,
                                                            ScriptId.Rally,
                                                            ScriptId.LowPriorityRally,
                                                            ScriptId.FireAtBestOddsNoMoreThan10,
                                                            ScriptId.FireAtBestOddsNoMoreThan9,
                                                            ScriptId.FireAtBestOddsNoMoreThan8,
                                                            ScriptId.FireAtBestOddsNoMoreThan7,
                                                            ScriptId.FireAtBestOddsNoMoreThan6,
                                                            ScriptId.FireAtBestOddsNoMoreThan5,
                                                            ScriptId.MoveTowardNearestEnemy,
                                                            ScriptId.MoveTowardNearestEnemyArmor,
                                                            ScriptId.MoveTowardNearestEnemyGun,
                                                            ScriptId.MoveTowardNearestEnemyInfantry,
                                                            ScriptId.RallyIfNeed10,
                                                            ScriptId.RallyIfNeed9,
                                                            ScriptId.RallyIfNeed8,
                                                            ScriptId.RallyIfNeed7,
                                                            ScriptId.RallyIfNeed6,
                                                            ScriptId.MoveTowardUnoccupiedDefensiveStructure,
                                                            ScriptId.EnterStructureHere,
                                                            ScriptId.MoveTowardClosestUnclaimedOurVictoryHex,
                                                            ScriptId.MoveTowardClosestUnclaimedOurVictoryHexIfSeeNoEnemies,
                                                            ScriptId.MoveTowardClosestEnemyVictoryHex,
                                                            ScriptId.MoveTowardClosestEnemyVictoryHexIfSeeNoEnemies,
                                                            ScriptId.MoveTowardClosestContestedVictoryHex,
                                                            ScriptId.MoveTowardFarthestUnclaimedOurVictoryHex,
                                                            ScriptId.MoveToNearestUnoccHigherTerrain,
                                                            ScriptId.MoveToUnoccHexWithGreatestSight,
                                                            ScriptId.MoveToClosestHexWithin5ThatCanOnlyBeSeenByOneEnemy,
                                                            ScriptId.SupportMovedUnit,
                                                            ScriptId.SupportMovedUnitMovingToCoveredHex,
                                                            ScriptId.SupportMovedUnitIfNotDamaged,
                                                            ScriptId.SupportMovedInfantry,
                                                            ScriptId.SupportMovedVehicle,
                                                            ScriptId.SupportMovedGun,
                                                            ScriptId.SupportMovedInfantryIfNotDamaged,
                                                            ScriptId.SupportMovedVehicleIfNotDamaged,
                                                            ScriptId.SupportMovedGunIfNotDamaged,
                                                            ScriptId.MoveTowardGreatestConcentrationOfEnemies,
                                                            ScriptId.MoveTowardGreatestConcentrationOfEnemiesIfHasLocalPower,
                                                            ScriptId.GoToUnconcentratedEnemyWithin10,
                                                            ScriptId.MoveTowardNearestEnemyIfSeeNoEnemies,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemies,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE1,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE2,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE3,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE4,
                                                            ScriptId.MoveToHexWithin10ThatCanSeeTheMostEnemies,
                                                            ScriptId.MoveToNearestDefensiveHexThatCanSeeNearestVictoryHex,
                                                            ScriptId.MoveToFlankNearestPiece,
                                                            ScriptId.MoveTowardNearestEnemyIfHasLocalPower,
                                                            ScriptId.FaceNearestSeenEnemy,
                                                            ScriptId.MoveTowardNearestNonCarryingVehicleAndExitWhenEngaged,
                                                        };
            // Vehicles get the same entries as squads except the script that moves toward a
            // non-carrying vehicle.
            ScriptsForScriptTypeDict[ScriptTypes.Vehicle] = new List<ScriptId>
                                                        {
                                                            ScriptId.AggressiveCover,
                                                            ScriptId.DefensiveCoverIfWounded,
                                                            ScriptId.Rally,
                                                            ScriptId.LowPriorityRally,
                                                            ScriptId.FireAtBestOddsNoMoreThan10,
                                                            ScriptId.FireAtBestOddsNoMoreThan9,
                                                            ScriptId.FireAtBestOddsNoMoreThan8,
                                                            ScriptId.FireAtBestOddsNoMoreThan7,
                                                            ScriptId.FireAtBestOddsNoMoreThan6,
                                                            ScriptId.FireAtBestOddsNoMoreThan5,
                                                            ScriptId.MoveTowardNearestEnemy,
                                                            ScriptId.MoveTowardNearestEnemyArmor,
                                                            ScriptId.MoveTowardNearestEnemyGun,
                                                            ScriptId.MoveTowardNearestEnemyInfantry,
                                                            ScriptId.RallyIfNeed10,
                                                            ScriptId.RallyIfNeed9,
                                                            ScriptId.RallyIfNeed8,
                                                            ScriptId.RallyIfNeed7,
                                                            ScriptId.RallyIfNeed6,
                                                            ScriptId.MoveTowardUnoccupiedDefensiveStructure,
                                                            ScriptId.EnterStructureHere,
                                                            ScriptId.MoveTowardClosestUnclaimedOurVictoryHex,
                                                            ScriptId.MoveTowardClosestUnclaimedOurVictoryHexIfSeeNoEnemies,
                                                            ScriptId.MoveTowardClosestEnemyVictoryHex,
                                                            ScriptId.MoveTowardClosestEnemyVictoryHexIfSeeNoEnemies,
                                                            ScriptId.MoveTowardClosestContestedVictoryHex,
                                                            ScriptId.MoveTowardFarthestUnclaimedOurVictoryHex,
                                                            ScriptId.MoveToNearestUnoccHigherTerrain,
                                                            ScriptId.MoveToUnoccHexWithGreatestSight,
                                                            ScriptId.MoveToClosestHexWithin5ThatCanOnlyBeSeenByOneEnemy,
                                                            ScriptId.SupportMovedUnit,
                                                            ScriptId.SupportMovedUnitMovingToCoveredHex,
                                                            ScriptId.SupportMovedUnitIfNotDamaged,
                                                            ScriptId.SupportMovedInfantry,
                                                            ScriptId.SupportMovedVehicle,
                                                            ScriptId.SupportMovedGun,
                                                            ScriptId.SupportMovedInfantryIfNotDamaged,
                                                            ScriptId.SupportMovedVehicleIfNotDamaged,
                                                            ScriptId.SupportMovedGunIfNotDamaged,
                                                            ScriptId.MoveTowardGreatestConcentrationOfEnemies,
                                                            ScriptId.MoveTowardGreatestConcentrationOfEnemiesIfHasLocalPower,
                                                            ScriptId.GoToUnconcentratedEnemyWithin10,
                                                            ScriptId.MoveTowardNearestEnemyIfSeeNoEnemies,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemies,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE1,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE2,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE3,
                                                            ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE4,
                                                            ScriptId.MoveToHexWithin10ThatCanSeeTheMostEnemies,
                                                            ScriptId.MoveToNearestDefensiveHexThatCanSeeNearestVictoryHex,
                                                            ScriptId.MoveToFlankNearestPiece,
                                                            ScriptId.MoveTowardNearestEnemyIfHasLocalPower,
                                                            ScriptId.FaceNearestSeenEnemy,
                                                        };
        }

        /// <summary>
        /// Builds the runtime script lists for a scenario. Each piece and each reinforcement ends
        /// up with at most one loaded list plus one standard list.
        /// </summary>
        public void CreatePieceScriptManagerForScenario(PieceManager pieceManager, PlayerManager playerManager, List<CohReinforcements> reinforcements, ref PieceScriptManager pieceScriptManager)
        {
            // Seeding and pruning MasterList happens first so that its entries match the units of
            // this scenario before play.
            Synchronize(pieceManager, reinforcements);
            // Any lists from an earlier scenario are removed before the new ones are added.
            pieceScriptManager.Clear();

            foreach (var piece in pieceManager.PieceList)
            {
                // Returns false when the piece names no file, the file is not found in either
                // folder, any line fails to parse, or reading fails. In each case nothing is added
                // from the file.
                var loaded = LoadScript(piece.UnitName, piece.TeamName, piece.ScriptListFilename, pieceScriptManager);

                // Use the piece's own script list if none was loaded from a file.
                if (!loaded && piece.ScriptList != null)
                {
                    pieceScriptManager.AddScriptList(piece.ScriptList);
                }

                // Added whether or not a file list was loaded, through the separate standard-list
                // call.
                CreateStandardScript(piece.UnitName, piece.TeamName, pieceScriptManager);
            }

            // Reinforcements have no fallback list of their own, so a failed load leaves only the
            // standard list.
            foreach (var reinforcement in reinforcements)
            {
                // A reinforcement carries a player name rather than a team, so the team is looked
                // up through the player manager.
                LoadScript(reinforcement.UnitName, playerManager[reinforcement.PlayerName].TeamName, reinforcement.AiScriptListFilename, pieceScriptManager);
                CreateStandardScript(reinforcement.UnitName, playerManager[reinforcement.PlayerName].TeamName, pieceScriptManager);
            }
        }

        /// <summary>
        /// Resolves a list name to a path. The custom folder is tried before the built-in one, with
        /// ".txt" appended if missing. For example, "Assault" becomes the custom "Assault.txt" when
        /// that file exists, otherwise the built-in one. Returns null when neither exists.
        /// </summary>
        public static string GetFilenameForScriptList(string listName)
        {
            var filename = Application.AppPath.AICustomScriptListPath + listName;
            filename = filename.EnsureEnding(".txt");

            // A custom file with the same name replaces the built-in list entirely.
            if (!File.Exists(filename))
            {
                filename = Application.AppPath.AIScriptListPath + listName;
                filename = filename.EnsureEnding(".txt");
                if (!File.Exists(filename))
                {
                    // Callers must handle null. LoadScript passes it to File.Exists, which returns
                    // false for null.
                    filename = null;
                }
            }

            return filename;
        }

        /// <summary>
        /// Reads one script ID per line into a fresh list and adds it to the manager only if every
        /// line parsed and no IO error occurred, so a partial list is never added.
        /// </summary>
        private static bool LoadScript(string unitName, TeamName teamName, string filename, PieceScriptManager pieceScriptManager)
        {
            // A null or empty filename means the unit has no file list, and the method returns
            // false at the end.
            if (!string.IsNullOrEmpty(filename))
            {
                var psl = new ScriptListForPiece(unitName, teamName);

                var fullFilename = GetFilenameForScriptList(filename);
                // Guards against the null returned by GetFilenameForScriptList when neither folder
                // has the file.
                if (!File.Exists(fullFilename)) return false;

                try
                {
                    // The file is opened read-only, and both the stream and the reader are
                    // disposed on every exit, including the early returns inside the loop.
                    using (var fileStream = File.Open(fullFilename, FileMode.Open, FileAccess.Read))
                    using (var file = new StreamReader(fileStream))
                    {
                        string line;
                        while ((line = file.ReadLine()) != null)
                        {
                            try
                            {
                                // Parsing ignores case, so "rally" and "RALLY" both give
                                // ScriptId.Rally. A blank or unknown line throws
                                // ArgumentException.
                                var scriptId = (ScriptId)Enum.Parse(typeof(ScriptId), line, true);
                                psl.AddScript(scriptId);
                            }
                            catch (ArgumentException)
                            {
                                // One bad line rejects the whole file. The partly built list is
                                // dropped, and the caller falls back to the piece's own list.
                                return false;
                            }
                        }
                    }
                }
                catch (FileNotFoundException)
                {
                    // FileNotFoundException derives from IOException, so it must be caught before
                    // the general IOException handler below. It covers a file deleted between the
                    // existence check and the open.
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
                catch (IOException)
                {
                    return false;
                }

                // Reached only after every line was read and parsed.
                pieceScriptManager.AddScriptList(psl);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The same five scripts for every unit regardless of type, sorted by priority. The order
        /// of the AddScript calls therefore does not set the run order.
        /// </summary>
        public static void CreateStandardScript(string unitName, TeamName teamName, PieceScriptManager pieceScriptManager)
        {
            var psl = new ScriptListForPiece(unitName, teamName);

            psl.AddScript(ScriptId.RallyIfNeed7);
            psl.AddScript(ScriptId.FireAtBestOddsNoMoreThan10);
            psl.AddScript(ScriptId.AggressiveCover);
            psl.AddScript(ScriptId.MoveTowardClosestUnclaimedOurVictoryHex);
            psl.AddScript(ScriptId.LowPriorityRally);

            // Sorting happens before the list is handed over, so the manager receives it already
            // in priority order.
            psl.SortByPriority();

            // Kept apart from lists added through AddScriptList, which hold file or piece lists.
            pieceScriptManager.AddStandardScriptList(psl);
        }

        /// <summary>
        /// Roulette-wheel choice among this unit's master entries, limited to one action category
        /// unless Any is given. Each script's chance is proportional to its weight.
        /// </summary>
        private ScriptId PickScriptFromMaster(string unitName, ActionCategory category)
        {
            // The first pass sums the weights that qualify. The second pass walks the same entries
            // in the same order, so the running totals line up.
            double total = 0;
            foreach (var scw in MasterList)
            {
                if (scw.PieceName == unitName)
                {
                    if (category == ActionCategory.Any || ScriptTable.GetScript(scw.Id).GetCategory() == category)
                    {
                        total += scw.Weight;
                    }
                }
            }

            // The random value falls somewhere along the summed weights. With weights 100, 300 and
            // 100, the total is 500, and a draw of 250 leaves 150 after the first entry and -150
            // after the second, so the second is chosen.
            var num = RandGen.NextDouble() * total;

            // The filter here must match the one in the summing loop, or the random value would be
            // measured against a different total.
            foreach (var scw in MasterList)
            {
                if (scw.PieceName == unitName)
                {
                    if (category == ActionCategory.Any || ScriptTable.GetScript(scw.Id).GetCategory() == category)
                    {
                        num -= scw.Weight;
                        // With a zero total, the draw is 0 and the first qualifying entry is
                        // returned at once, since its weight is never negative.
                        if (num <= 0)
                        {
                            return scw.Id;
                        }
                    }
                }
            }

            // Reached only when no entry qualifies, for example for a unit with no master entries
            // or no script in the category.
            return ScriptId.AggressiveCover;
        }

        /// <summary>
        /// Learns from a finished scenario. For each unit's list, triggered scripts move by the
        /// fitness-based adjustment, and untriggered ones move the opposite way by an amount that
        /// balances the total change. The result is then clamped to the range 0 to MAX_WEIGHT.
        /// </summary>
        public void WeightAdjustments(Scenario scenario, PieceScriptManager psm)
        {
            foreach (var psl in psm.ScriptList)
            {
                if (psl != null)
                {
                    // The fitness comes from the team score, the unit's own points and its
                    // survival. See CalcFitness.
                    var fitness = CalcFitness(scenario, psm, psl.PieceName, psl.TeamName);

                    // The counts are doubles so that the division below gives a fraction instead
                    // of truncating.
                    double numberOfLogsWithActionTaken = psl.CountActive();
                    double masterCount = MasterList.Count(x => x.PieceName == psl.PieceName);
                    var numberOfLogsWithoutActionTaken = masterCount - numberOfLogsWithActionTaken;

                    var adjust = CalcAdjustment(fitness);
                    // This spreads the opposite of the triggered scripts' total gain over the
                    // untriggered ones. With 40 master entries, 4 of them active and fitness 1.0,
                    // adjust is 100 and adjustBy is -4 * 100 / 36, about -11.1.
                    var adjustBy = (-numberOfLogsWithActionTaken * adjust) / numberOfLogsWithoutActionTaken;

                    double over = 0;
                    // Only scripts in the unit's runtime list are visited. A master entry whose ID
                    // is not in that list keeps its weight until the spreading step below.
                    foreach (var log in psl.List)
                    {
                        // Matches on both unit name and script ID. A log whose ID has no master
                        // entry for this unit changes nothing.
                        var scw = MasterList.Where(x => x.PieceName == psl.PieceName && x.Id == log.Id);
                        foreach (var scw1 in scw)
                        {
                            // A script counts as used if it fired at least once during the
                            // scenario.
                            if (log.TimesTriggered > 0)
                            {
                                scw1.Weight += adjust;
                            }
                            else
                            {
                                scw1.Weight += adjustBy;
                            }

                            // Clamping happens per entry as it is updated. The clipped amount is
                            // recorded so that it is not lost.
                            if (scw1.Weight < 0)
                            {
                                // Below zero the excess is negative. For example, a weight of -30
                                // adds -30 to over and is set to 0.
                                over += (scw1.Weight - 0);
                                scw1.Weight = 0;
                            }
                            else if (scw1.Weight > MAX_WEIGHT)
                            {
                                over += (scw1.Weight - MAX_WEIGHT);
                                scw1.Weight = MAX_WEIGHT;
                            }
                        }
                    }

                    // Spread the clipped excess "over" across all of this piece's weights.
                    var numberReportsWithNoChange = MasterList.Count(x => x.PieceName == psl.PieceName);
                    // The count is every master entry for the unit, not just the clamped ones. The
                    // step is skipped when nothing was clipped.
                    if (numberReportsWithNoChange > 0 && over != 0)
                    {
                        // With over at -30 and 40 entries, each weight drops by 0.75, and the
                        // result is clamped again so that no entry leaves the range.
                        var overRecalc = over / numberReportsWithNoChange;
                        foreach (var x in MasterList.Where(x => x.PieceName == psl.PieceName))
                        {
                            x.Weight = Math.Max(0, Math.Min(MAX_WEIGHT, x.Weight + overRecalc));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps fitness to a weight change along two straight lines that meet at 0.3. Fitness 0
        /// gives -50, 0.3 gives 0 and 1.0 gives +100. For example, 0.15 gives -25 and 0.65 gives
        /// +50.
        /// </summary>
        public double CalcAdjustment(double fitness)
        {
            double result;
            // Below 0.3, the penalty grows linearly and reaches -50 at fitness 0. A negative
            // fitness would give less than -50.
            if (fitness < 0.3)
            {
                result = -50 * (0.3 - fitness) / 0.3;
            }
            else
            {
                // At or above 0.3, the reward reaches +100 at fitness 1.0 and keeps growing beyond
                // it.
                result = 100 * (fitness - 0.3) / 0.7;
            }
            return result;
        }

        /// <summary>
        /// Fitness is 30% the unit's share of all points and 70% its team's share, cut by up to
        /// half if the unit was killed early. A unit with no list gets 0, which CalcAdjustment
        /// turns into -50.
        /// </summary>
        public double CalcFitness(Scenario scenario, PieceScriptManager psm, string pieceName, TeamName teamName)
        {
            // Adding 1 to both totals keeps the divisor nonzero when nobody scored, and gives
            // every team a small share. With 9 total and 5 for the team, the share is 6 / 10 =
            // 0.6.
            double totalPoints = scenario.CohPlayerScores.GetTotalScoreOfAllTeams() + 1;
            double myPoints = scenario.CohPlayerScores.GetScore(teamName) + 1;
            double gameLength = scenario.GameLengthInTurns;

            var psl = psm[pieceName];
            if (psl != null)
            {
                // The unit's own points get no +1, so a unit that scored nothing contributes 0 to
                // its part.
                var myPointsF = myPoints/totalPoints;
                var pslPointsF = psl.Points/totalPoints;
                var turnsLived = psl.TurnsLived/gameLength;

                // Continuing the example with 2 points for the unit, the result is 0.2 * 0.3 + 0.6
                // * 0.7 = 0.48.
                var result = (pslPointsF*0.3 + myPointsF*0.7);
                // A killed unit keeps half the result for certain and earns the other half in
                // proportion to the turns it lived. Killed after 3 of 6 turns, 0.48 becomes 0.24 +
                // 0.24 * 0.5 = 0.36.
                if (psl.WasKilled)
                {
                    result = (result/2) + ((result/2) * turnsLived);
                }

                return result;
            }

            // A unit with no script list cannot be scored, so it gets the lowest normal fitness.
            return 0;
        }

        /// <summary>
        /// Brings MasterList in line with this scenario. Units without entries get one entry per
        /// candidate script of their type at weight 100, units with entries keep their learned
        /// weights, and entries for absent units are removed.
        /// </summary>
        private void Synchronize(PieceManager pieceManager, IEnumerable<CohReinforcements> reinforcements)
        {
            // Make sure every piece on the field has a line in the master list.
            foreach (var piece in pieceManager.PieceList)
            {
                // Any existing entry counts as present, so a unit is never reseeded. Weights
                // learned in earlier scenarios are kept.
                var count = MasterList.Where(s => s.PieceName == piece.UnitName).Count();
                if (count == 0)
                {
                    var scriptType = CalcPieceScriptType(piece);
                    foreach (var id in ScriptsForScriptTypeDict[scriptType])
                    {
                        MasterList.Add(new ScriptWeight(piece.UnitName, id));
                    }
                }
            }

            foreach (var reinforcement in reinforcements)
            {
                // Without a master name the reinforcement's type cannot be found, so it is not
                // seeded. Its existing entries still survive the pruning below.
                if (!string.IsNullOrEmpty(reinforcement.MasterName))
                {
                    var count = MasterList.Where(s => s.PieceName == reinforcement.UnitName).Count();
                    if (count == 0)
                    {
                        // The type comes from the master name, but the entries are keyed by the
                        // unit name that the rest of this class matches on.
                        var scriptType = CalcPieceScriptType(reinforcement.MasterName);
                        // No entries are added when no prototype piece can be made.
                        if (scriptType != null)
                        {
                            foreach (var id in ScriptsForScriptTypeDict[scriptType.Value])
                            {
                                MasterList.Add(new ScriptWeight(reinforcement.UnitName, id));
                            }
                        }
                    }
                }
            }

            // Remove any piece in the master list that doesn't have a corresponding piece in the PieceList.
            var toRemove = new List<ScriptWeight>();
            // An entry stays if its name matches either a piece on the map or a reinforcement
            // unit.
            foreach (var scw in MasterList)
            {
                if (pieceManager.PieceList.Where(pc => scw.PieceName == pc.UnitName).Count() == 0 &&
                    reinforcements.Where(r => r.UnitName == scw.PieceName).Count() == 0)
                {
                    toRemove.Add(scw);
                }
            }

            // Removal happens in a second loop because removing from MasterList while a foreach is
            // walking it would throw.
            foreach (var r in toRemove)
            {
                MasterList.Remove(r);
            }
        }

        /// <summary>
        /// One learnable weight, linking a unit name to a script ID.
        /// </summary>
        [Serializable]
        public class ScriptWeight
        {
            public string PieceName { get; set; }
            public ScriptId Id { get; set; }
            public double Weight { get; set; }

            /// <summary>
            /// Used by deserialization, which then overwrites these defaults. The weight of 100
            /// matches the seeding constructor, so new entries start equal.
            /// </summary>
            public ScriptWeight()
            {
                PieceName = null;
                Id = ScriptId.AggressiveCover;
                Weight = 100;
            }

            /// <summary>
            /// Every entry created by Synchronize starts at 100, so all candidate scripts for a new
            /// unit begin with equal chances.
            /// </summary>
            public ScriptWeight(string pieceName, ScriptId scriptEnum)
            {
                PieceName = pieceName;
                Id = scriptEnum;
                Weight = 100;
            }
        }
    }
}
