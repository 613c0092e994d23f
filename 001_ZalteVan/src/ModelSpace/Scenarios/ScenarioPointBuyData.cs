/*
 * Serializable point-buy settings for a scenario. There is one entry per player, each with a point
 * budget and per-piece limits keyed by master name. Lookups scan the list in order and return the
 * first match. A missing player or piece yields 0 or null. InitPlayerIfNecessary adds an empty
 * entry only when the player has none.
 */
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.Scenarios
{
    [System.Serializable]
    public class ScenarioPointBuyData

    {
        public ScenarioPointBuyData()
        {
            // The parameterless constructor starts with an empty list, so lookups work before any
            // player is added.
            PlayerDataList = new List<PointBuyPlayerData>();
        }

        public List<PointBuyPlayerData> PlayerDataList { get; set; }

        /// <summary>
        /// Returns the limit for the first matching player and master name, compared
        /// case-sensitively. If a matching player entry lacks the piece, later entries for that
        /// player are still searched. Zero means none are allowed.
        /// </summary>
        public int PiecesAllowed(PlayerName playerName, string masterName)
        {
            foreach (var pPlayerData in PlayerDataList)
            {
                if (pPlayerData.PlayerName == playerName)
                {
                    foreach (var pPieceAndLimit in pPlayerData.LimitList)
                    {
                        if (pPieceAndLimit.MasterName == masterName)
                            return pPieceAndLimit.Limit;
                    }
                }
            }
            return 0;
        }

        public float GetPointsForPlayer(PlayerName playerName)
        {
            foreach (var playerData in PlayerDataList)
            {
                // Returns the budget of the first entry for the player, or 0 when the player has
                // none.
                if (playerData.PlayerName == playerName) return playerData.PointsToSpend;
            }
            return 0;
        }

        public void InitPlayerIfNecessary(PlayerName name)
        {
            // All is true on an empty list, so the first call on new data always adds an entry.
            // The entry starts with 0 points and no limits.
            if (PlayerDataList.All(x => x.PlayerName != name))
            {
                PlayerDataList.Add(new PointBuyPlayerData(name, 0, new List<PieceAndLimit>()));
            }
        }

        public PointBuyPlayerData DataForPlayer(PlayerName name)
        {
            foreach (var playerData in PlayerDataList)
            {
                if (playerData.PlayerName == name)
                    return playerData;
            }
            // Null when the player is absent. Calling InitPlayerIfNecessary first guarantees a
            // result.
            return null;
        }
    }

    [System.Serializable]
    public class PointBuyPlayerData
    {
        /// <summary>
        /// Leaves PlayerName at its default and PointsToSpend at 0, with an empty limit list.
        /// </summary>
        public PointBuyPlayerData()
        {
            LimitList = new List<PieceAndLimit>();
        }

        public PointBuyPlayerData(PlayerName playerName, float pointsToSpend, List<PieceAndLimit> limitList)
        {
            PlayerName = playerName;
            PointsToSpend = pointsToSpend;
            // Keeps the caller's list reference as passed.
            LimitList = limitList;
        }

        public PlayerName PlayerName { get; set; }
        public float PointsToSpend { get; set; }
        public List<PieceAndLimit> LimitList { get; set; }
    }
}
