/*
 * Records combat history in one shared instance: kills are appended through AddKill, and piece
 * names paired with players are added once per name. KillReport turns the kill list into text
 * lines, first each player's kill counts by piece name, then each player's losses paired with the
 * killer's name. Clear empties only the kill list, so piece entries remain after it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.History
{
    [Serializable]
    public class CombatStats
    {
        /// <summary>
        /// Shared instance; as a public field that is not readonly, it can be reassigned, which
        /// replaces all recorded stats at once.
        /// </summary>
        public static CombatStats Instance = new CombatStats();

        private readonly List<KillData> _KillList = new List<KillData>();

        private readonly List<PieceAndPlayerData> _PieceList = new List<PieceAndPlayerData>();

        [Localizable(false)] private const string TabString = "\t";

        public void AddKill(PlayerName killingPlayer, string killingPieceName, PlayerName killedPlayer,
                            string killedPieceName, string killingMasterPiece)
        {
            this._KillList.Add(new KillData(killingPlayer, killingPieceName, killedPlayer, killedPieceName, killingMasterPiece));
        }

        public void AddPiece(string pieceName, PlayerName player)
        {
            // Deduplicates by name only, so a later piece with the same name but a different
            // player is ignored and the first player is kept.
            if (this._PieceList.All(x => x.Name != pieceName))
            {
                this._PieceList.Add(new PieceAndPlayerData(player, pieceName));
            }
        }

        public void Clear()
        {
            this._KillList.Clear();
        }

        /// <summary>
        /// Returns the stored list itself, so changes made by callers alter the recorded kills.
        /// </summary>
        public List<KillData> GetKillData()
        {
            return this._KillList;
        }

        /// <summary>
        /// Returns a new list, so adding or removing entries there leaves the stored list
        /// unchanged.
        /// </summary>
        public List<PieceAndPlayerData> GetPiecesAndPlayers()
        {
            List<PieceAndPlayerData> result = new List<PieceAndPlayerData>();
            result.AddRange(this._PieceList);
            return result;
        }

        public List<string> KillReport()
        {
            List<string> result = new List<string>();
            IEnumerable<PlayerName> killingPlayers = this._KillList.Select(k => k.KillingPlayer).Distinct();
            IEnumerable<PlayerName> killedPlayers = this._KillList.Select(k => k.KilledPlayer).Distinct();
            // Union already drops duplicates, so each player seen as killer or victim appears
            // once.
            IEnumerable<PlayerName> players = killingPlayers.Union(killedPlayers).Distinct();
            foreach (PlayerName player in players)
            {
                PlayerName player1 = player;
                IEnumerable<string> kills = this._KillList.Where(k => k.KillingPlayer == player1)
                                                .Select(k => k.KillingName).Distinct();
                // Players with no kills get no section; a blank line separates each section that
                // is written.
                if (kills.Count() > 0)
                {
                    result.Add("");
                    result.Add(string.Format(Properties.Resources.CombatStats_KillReport_Statistics_for__0_, Convert.ToString(player)));
                    result.Add(Properties.Resources.CombatStats_KillReport_);
                    foreach (string k in kills)
                    {
                        string piece = k;
                        // Counts kills by this piece name across the whole list, not only this
                        // player's; for example, two kills by "Knight" give the line "Knight", a
                        // tab, then 2.
                        int count = this._KillList.Count(kd => kd.KillingName == piece);
                        result.Add(string.Format( "{0}" + TabString + "{1}", k, count));
                    }
                }
            }
            // Second pass over the same players lists their losses after all kill sections.
            foreach (PlayerName player in players)
            {
                PlayerName player1 = player;
                // Not made distinct, so each loss gets its own line holding the lost piece's name
                // and the killer's name.
                var losses = this._KillList.Where(k => k.KilledPlayer == player1)
                                                .Select(k => new { k.KilledName, k.KillingName });
                if (losses.Count() > 0)
                {
                    result.Add("");
                    result.Add(String.Format(Properties.Resources.CombatStats_KillReport_Lost_Units_for__0_, Convert.ToString(player)));
                    result.Add(Properties.Resources.CombatStats_KillReport_2);
                    foreach (var loss in losses)
                    {
                        result.Add(string.Format("{0}" + TabString + "{1}", loss.KilledName, loss.KillingName));
                    }
                }
            }
            return result;
        }
    }
}
