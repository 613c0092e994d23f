/*
 * Keeps a per-team scoreboard made of four parallel lists (victory hex, kills, special and CAPS
 * points) plus a total list. The total is rebuilt from the first three by CalcTotalScore, and CAPS
 * points are kept apart so that CohCapsManager can add them at the start of a turn.
 * UpdateVictoryHexes records who owns each victory hex as pieces move, and ScoreTurn then pays
 * points only for hexes whose owner record matches the team, so ownership has to be updated before
 * a turn is scored. Kills are scored through ScoreKill. Changes are written to HistoryList and
 * announced through the static ScoreSubject and the VictoryHexesChanging event, which every
 * instance shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.AI;
using ZalteVan.DORVADEX;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    [Serializable]
    public class CohPlayerScores
    {
        /// <summary>
        /// Raised at most once per UpdateVictoryHexes call, after all hexes have been checked, and
        /// only when some ownership record was added or changed.
        /// </summary>
        public static event Action VictoryHexesChanging;

        public static readonly Subject ScoreSubject = new Subject();

        public List<TeamAndValue> TotalScoreList { get; set; }
        public List<TeamAndValue> HexScoreList { get; set; }
        public List<TeamAndValue> KillScoreList { get; set; }
        public List<TeamAndValue> SpecialScoreList { get; set; }
        public List<TeamAndValue> CapsScoreList { get; set; }

        public List<VictoryHexAndOwner> VictoryOwnerList { get; set; }

        public List<HistoryEntry> HistoryList { get; set; }

        /// <summary>
        /// Sums every CAPS entry for the team; these values come only from ScoreAHex, through
        /// CapsGainedWhenScoring.
        /// </summary>
        public int GetExtraCapsForTeam(TeamName team)
        {
            return CapsScoreList.Sum(x => x.TeamName == team ? x.Value : 0);
        }

        /// <summary>
        /// Gives each team from the player manager one zero-valued entry in each of the five score
        /// lists. The lookups rely on these entries existing for any team they are asked about.
        /// </summary>
        public CohPlayerScores(PlayerManager pm)
        {
            TotalScoreList = new List<TeamAndValue>();
            HexScoreList = new List<TeamAndValue>();
            KillScoreList = new List<TeamAndValue>();
            SpecialScoreList = new List<TeamAndValue>();
            CapsScoreList = new List<TeamAndValue>();
            foreach (TeamName name in pm.TeamNames)
            {
                TotalScoreList.Add(new TeamAndValue(name, 0));
                HexScoreList.Add(new TeamAndValue(name, 0));
                KillScoreList.Add(new TeamAndValue(name, 0));
                SpecialScoreList.Add(new TeamAndValue(name, 0));
                CapsScoreList.Add(new TeamAndValue(name, 0));
            }

            VictoryOwnerList = new List<VictoryHexAndOwner>();
            HistoryList = new List<HistoryEntry>();
        }

        /// <summary>
        /// The score lists are copied with CloneList, and the owner list is copied into a new List
        /// of the same entries. History is not carried over, so the copy starts with an empty
        /// history.
        /// </summary>
        public CohPlayerScores(CohPlayerScores cps)
        {
            TotalScoreList = cps.TotalScoreList.CloneList();
            HexScoreList = cps.HexScoreList.CloneList();
            KillScoreList = cps.KillScoreList.CloneList();
            SpecialScoreList = cps.SpecialScoreList.CloneList();
            CapsScoreList = cps.CapsScoreList.CloneList();

            VictoryOwnerList = new List<VictoryHexAndOwner>(cps.VictoryOwnerList);
            HistoryList = new List<HistoryEntry>();
        }

        public void AddHistory(string msg)
        {
            HistoryList.Add(new HistoryEntry(msg, null));
        }

        /// <summary>
        /// Adds a zero entry to all five lists so that a team added later matches the layout built
        /// by the constructor.
        /// </summary>
        public void AddTeam(TeamName name)
        {
            TotalScoreList.Add(new TeamAndValue(name, 0));
            HexScoreList.Add(new TeamAndValue(name, 0));
            KillScoreList.Add(new TeamAndValue(name, 0));
            SpecialScoreList.Add(new TeamAndValue(name, 0));
            CapsScoreList.Add(new TeamAndValue(name, 0));
        }

        public int GetScore(TeamName teamName)
        {
            if (TotalScoreList != null)
            {
                return TotalScoreList.FirstOrDefault(x => x.TeamName == teamName).Value;
            }
            return 0;
        }

        /// <summary>
        /// Adds up the totals of every other entry in the total list, so with teams at 5, 3 and 2,
        /// asking for the first team gives 5.
        /// </summary>
        public int GetEnemyScore(TeamName teamName)
        {
            if (TotalScoreList != null)
            {
                return TotalScoreList.Sum(x => x.TeamName != teamName ? x.Value : 0);
            }
            return 0;
        }
        
        public enum ScoreCategories
        {
            VictoryHex,
            Kills,
            Special,
            Total
        }

        /// <summary>
        /// There is no CAPS category; CAPS points are read through GetExtraCapsForTeam. When the
        /// chosen list is null, the case breaks and 0 is returned.
        /// </summary>
        public int GetScore(TeamName teamName, ScoreCategories cat)
        {
            switch (cat)
            {
                case ScoreCategories.VictoryHex:
                    if (HexScoreList != null)
                    {
                        return HexScoreList.FirstOrDefault(x => x.TeamName == teamName).Value;
                    }
                    break;
                case ScoreCategories.Kills:
                    if (KillScoreList != null)
                    {
                        return KillScoreList.FirstOrDefault(x => x.TeamName == teamName).Value;
                    }
                    break;
                case ScoreCategories.Special:
                    if (SpecialScoreList != null)
                    {
                        return SpecialScoreList.FirstOrDefault(x => x.TeamName == teamName).Value;
                    }
                    break;
                case ScoreCategories.Total:
                    if (TotalScoreList != null)
                    {
                        return TotalScoreList.FirstOrDefault(x => x.TeamName == teamName).Value;
                    }
                    break;
                default:
                    throw new ArgumentException("invalid argument", "ScoreCategories cat");
            }
            return 0;
        }

        /// <summary>
        /// Iterates every value declared in the TeamName enum, not only the teams present in the
        /// lists, and sums GetScore for each one that is not the given team.
        /// </summary>
        public int GetScoreOtherTeams(TeamName teamName, ScoreCategories cat)
        {
            int sum = Enum.GetValues(typeof(TeamName))
                .Cast<TeamName>()
                .Where(t => t != teamName)
                .Select(t => GetScore(t, cat))
                .Sum();
            return sum;
        }

        public int GetTotalScoreOfAllTeams()
        {
            return TotalScoreList.Sum(x => x.Value);
        }

        /// <summary>
        /// Scoring happens in two stages. First, the scenario's per-team kill value for the scoring
        /// team is added to that team's kill score, the total is rebuilt, and a history line is
        /// written. Second, every PieceAndValue entry naming the dead unit adds its value to the
        /// kill score of its own ScoringTeamName, which may be a different team. The history line
        /// is written before the second stage, and the final CalcTotalScore call folds those piece
        /// bonuses into the total.
        /// </summary>
        public void ScoreKill(CohScenarioVictoryData scenarioData, TeamName teamNameScoring, string deadUnitName)
        {
            int score = scenarioData.KillsValueList.Where(x => x.TeamName == teamNameScoring).Sum(x => x.Value);
            KillScoreList.ForEach(x =>
                {
                    if (x.TeamName == teamNameScoring)
                    {
                        x.Value += score;
                        CalcTotalScore();
                        HistoryList.Add(new HistoryEntry(string.Format(Properties.Resources.CohPlayerScores_ScoreKill__0__destroy__1_, x.TeamName, deadUnitName), TotalScoreList));
                    }
                });

            foreach (PieceAndValue pv in scenarioData.PieceAndValueList)
            {
                if (pv.UnitName == deadUnitName)
                {
                    foreach (TeamAndValue tv in KillScoreList)
                    {
                        if (tv.TeamName == pv.ScoringTeamName)
                        {
                            tv.Value += pv.Value;
                        }
                    }

                }
            }
            CalcTotalScore();
        }

        /// <summary>
        /// For each team and each active hex that scores on this turn, the team's value for that
        /// hex is paid once for each owner record that matches both the hex's coordinate and the
        /// team.
        /// </summary>
        public void ScoreTurn(int turn, CohScenarioVictoryData scenarioData, PlayerManager playerManager, PieceManager pieceManager)
        {
            foreach (TeamName name in playerManager.TeamNames)
            {
                foreach (VictoryHex vh in scenarioData.HexList)
                {
                    if (!vh.Deactivated && vh.DoesScoreOnTurn(turn))
                    {
                        int score = vh.TeamValuesList.Where(x => x.TeamName == name).Sum(x => x.Value);
                        foreach (VictoryHexAndOwner vhao in VictoryOwnerList)
                        {
                            if (vhao.Coord == vh.Coord && vhao.OwnerTeamName == name)
                            {
                                // When the hex requires giving up the unit, points are paid only
                                // if an eligible piece of the team is found there and removed. An
                                // empty master-name list makes any of the team's pieces eligible.
                                if (vh.RemoveScoringUnit)
                                {
                                    //Remove Soldier from board
                                    Piece piece = pieceManager.PieceList.FirstOrDefault(x => x.TeamName == name && x.MapPos == vh.Coord && (vh.UnitMasterNamesThatCanScoreList.Count == 0 || vh.UnitMasterNamesThatCanScoreList.Contains(x.MasterName)));
                                    if (piece != null)
                                    {
                                        ScoreSubject.Report(string.Format(Properties.Resources.CohPlayerScores_ScoreTurn__0__is_removed_at_a_victory_hex_, piece.GetName()));
                                        pieceManager.RemovePiece(piece);
                                        ScoreAHex(name, score, vh.CapsGainedWhenScoring, vh.Name);
                                    }
                                }
                                else
                                {
                                    ScoreAHex(name, score, vh.CapsGainedWhenScoring, vh.Name);
                                }

                                // Deactivation depends only on the team's DeactivateOnScore flag
                                // for this hex, so it also happens when no piece could be removed
                                // and nothing was scored.
                                if (vh.TeamValuesList.Any(x => x.TeamName == name && x.DeactivateOnScore))
                                {
                                    vh.Deactivate();
                                    ScoreSubject.Report(string.Format(Properties.Resources.CohPlayerScores_ScoreTurn__0__deactivate_a_victory_hex_, name));
                                }
                            }
                        }
                    }
                }
            }

            CalcTotalScore();
        }

        /// <summary>
        /// Adds the hex points to the team's hex score and logs it, then adds the CAPS points to
        /// its CAPS score. Only the hex points affect the total.
        /// </summary>
        private void ScoreAHex(TeamName teamName, int possibleHexPoints, int possibleCapsPoints, string description)
        {
            TeamName name1 = teamName;
            HexScoreList.ForEach(x =>
            {
                if (x.TeamName == name1)
                {
                    x.Value += possibleHexPoints;
                    CalcTotalScore();
                    HistoryList.Add(new HistoryEntry(string.Format(Properties.Resources.CohPlayerScores_ScoreAHex__0__score_victory_hex___1_, x.TeamName, description), TotalScoreList));
                }
            });

            CapsScoreList.ForEach(x =>
            {
                if (x.TeamName == name1)
                {
                    x.Value += possibleCapsPoints;
                }
            });
        }

        /// <summary>
        /// Each total is reset and rebuilt as hex + kills + special for its team; CAPS points are
        /// left out. For example, hex 3, kills 2, special 1 and CAPS 4 give a total of 6.
        /// </summary>
        protected void CalcTotalScore()
        {
            TotalScoreList.ForEach(score =>
            {
                score.Value = 0;
                score.Value += HexScoreList.Sum(x => x.TeamName == score.TeamName ? x.Value : 0);
                score.Value += KillScoreList.Sum(x => x.TeamName == score.TeamName ? x.Value : 0);
                score.Value += SpecialScoreList.Sum(x => x.TeamName == score.TeamName ? x.Value : 0);
            });       
        }

        /// <summary>
        /// Each hex is checked in turn. A hex with no owner record gets one set to its original
        /// team, which counts as a change. The owner keeps the hex as long as at least one eligible
        /// owner piece stands on it. Otherwise the pieces of every team standing there are counted,
        /// with no eligibility filter, and the team with the most pieces takes the hex if it is not
        /// the owner and has strictly more pieces than the owner. The method returns whether any
        /// record was added or changed.
        /// </summary>
        public bool UpdateVictoryHexes(CohScenarioVictoryData scenarioData, PieceManager pieceManager, PlayerManager playerManager, PieceScriptManager pieceScriptManager, out List<TeamName> teamConqueringList, out List<TeamName> teamLosingList)
        {
            teamConqueringList = new List<TeamName>();
            teamLosingList = new List<TeamName>();

            bool hasOccupationChanged = false;

            foreach (VictoryHex vicHex in scenarioData.HexList)
            {
                int index = VictoryOwnerList.FindIndex(x => x.Coord == vicHex.Coord);
                if (index == -1)
                {
                    VictoryOwnerList.Add(new VictoryHexAndOwner(vicHex.Coord, vicHex.OriginalTeamName));
                    index = VictoryOwnerList.FindIndex(x => x.Coord == vicHex.Coord);
                    hasOccupationChanged = true;
                }

                // owningTeamName holds the current owner of vichex
                TeamName owningTeamName = VictoryOwnerList[index].OwnerTeamName;

                int count = pieceManager.PieceList.Where(p => p.MapPos == vicHex.Coord && p.TeamName == owningTeamName && (vicHex.UnitMasterNamesThatCanScoreList == null || vicHex.UnitMasterNamesThatCanScoreList.Count == 0 || vicHex.UnitMasterNamesThatCanScoreList.Contains(p.MasterName))).Count();
                if (count == 0)
                {
                    // This query is deferred, so it is evaluated again by each Max, First and Sum
                    // call below.
                    var occEnum = playerManager.TeamNames.Select(teamName => new { teamName = teamName, count = pieceManager.PieceList.Where(p => p.MapPos == vicHex.Coord && teamName == p.TeamName).Select(p => teamName).Count() })
                                             .Select(a => new { a.teamName, a.count });
                    int maxCount = occEnum.Max(x => x.count);
                    if (maxCount > 0)
                    {
                        // On a tie, the first team in TeamNames order wins. If that team is the
                        // owner, control does not change.
                        TeamName maxEnemyTeam = occEnum.First(x => x.count == maxCount).teamName;
                        int maxCountCAP = occEnum.First(x => x.count == maxCount).count;
                        // The owner can still have pieces here that are not eligible to hold the
                        // hex. For example, if the owner has 1 ineligible piece and another team
                        // has 2 pieces, that team takes the hex, but with 1 against 1 the owner
                        // keeps it.
                        int currentOwnerCount = occEnum.Sum(x => x.teamName == owningTeamName ? x.count : 0);

                        if (maxCountCAP > currentOwnerCount && maxEnemyTeam != owningTeamName)
                        {
                            teamConqueringList.Add(maxEnemyTeam);
                            teamLosingList.Add(owningTeamName); //might have duplicated values
                            ChangeControlOfVictoryHex(pieceManager, pieceScriptManager, index, vicHex, maxEnemyTeam);
                            hasOccupationChanged = true;
                        }
                    }

                }
            }

            if (hasOccupationChanged && VictoryHexesChanging != null)
            {
                VictoryHexesChanging();
            }

            return hasOccupationChanged;
        }

        /// <summary>
        /// The ownership entry is replaced with a new record instead of being modified in place.
        /// Afterwards, every piece of the new owner standing on the hex has its script Points
        /// raised by one, provided a script is registered under its UnitName.
        /// </summary>
        private void ChangeControlOfVictoryHex(PieceManager pieceManager, PieceScriptManager pieceScriptManager, int indexCoord, VictoryHex vicHex, TeamName maxEnemyTeam)
        {
            VictoryOwnerList[indexCoord] = new VictoryHexAndOwner(VictoryOwnerList[indexCoord].Coord, maxEnemyTeam);
            string msg = string.Format(Properties.Resources.CohPlayerScores_MarkVictoryHexes__0__occupy__1__, maxEnemyTeam, vicHex.Name);
            ScoreSubject.Report(msg);
            HistoryList.Add(new HistoryEntry(msg, TotalScoreList));

            foreach (Piece piece in pieceManager.PieceList)
            {
                if (piece.TeamName == maxEnemyTeam)
                {
                    if (piece.MapPos == VictoryOwnerList[indexCoord].Coord)
                    {
                        ScriptListForPiece script = pieceScriptManager[piece.UnitName];
                        if (script != null)
                        {
                            script.Points = script.Points + 1;
                        }
                    }
                }
            }
        }
    }
}
