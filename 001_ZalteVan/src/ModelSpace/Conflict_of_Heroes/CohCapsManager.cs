/*
 * Works out how many CAPS one player gets at the start of each turn. It starts from the scenario's
 * CAPS table for that player, then applies a computer-difficulty bonus and a network-game
 * handicap. It then subtracts the casualties counted through AddKill and adds the team's extra
 * CAPS taken from the scenario's CohPlayerScores.
 */
using System;
using System.Linq;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    [Serializable]
    public class CohCapsManager
    {
        /// <summary>
        /// The key used to find this player in PlayerManager and the scenario CAPS table, and, via
        /// ToString, the network nation.
        /// </summary>
        private readonly PlayerName PlayerName;

        #region Properties
        public int Caps { get; set; }
        /// <summary>
        /// Grows by one per AddKill until Clear; each counted casualty lowers start-of-turn CAPS by
        /// one.
        /// </summary>
        public int CasualtyCount { get; set; }
        #endregion

        public CohCapsManager(PlayerName playerName)
        {
            PlayerName = playerName;
        }

        public void Clear()
        {
            Caps = 0;
            CasualtyCount = 0;
        }

        public void AddKill()
        {
            CasualtyCount++;
        }

        public void SetCapsAtStartOfTurn(Scenarios.Scenario scenario, PlayerManager playerManager, int turnNumber, bool aiBonusCaps)
        {
            Player player = playerManager[PlayerName];

            // Entries marked AllTurns override this value, and then entries for this exact turn
            // override those; where several entries match, the last one wins.
            Caps = 7; //the default fallback
            foreach (Scenarios.PlayerCapsForTurn t in scenario.PlayerCapsForTurnList.Where(x => x.PlayerName == PlayerName && x.AllTurns))
            {
                Caps = t.CAPS;
            }
            foreach (Scenarios.PlayerCapsForTurn t in scenario.PlayerCapsForTurnList.Where(x => x.PlayerName == PlayerName && x.Turn == turnNumber))
            {
                Caps = t.CAPS;
            }
            if (player.IsComputer)
            {
                if (aiBonusCaps)
                {
                    // With a CAPS value of 7 and an extra-CAPS option of 0.5: 3.5 + 5 = 8.5,
                    // truncated to 8, giving 15.
                    Caps += (int)((float)Caps * GameOptions.OptionManager.Instance.DifficultyComputerExtraCaps + 10f * GameOptions.OptionManager.Instance.DifficultyComputerExtraCaps);
                }
            }

            if (NetworkGame.NetworkFacade.Game.IsActiveGame)
            {
                NetworkGame.Gamers.GamerData nation = NetworkGame.NetworkFacade.Game.IGamerManager.FindNation(PlayerName.ToString());
                if (nation != null)
                {
                    Caps += nation.Handicap;
                }

            }

            // Casualties are subtracted after the bonus is applied, so they do not shrink it, and
            // nothing here stops CAPS from going below zero.
            Caps -= CasualtyCount;
            Caps += scenario.CohPlayerScores.GetExtraCapsForTeam(player.TeamName);
        }
    }
}
