/*
 * Serializable record of one kill. It holds the killing and killed players, their names, and a
 * master-piece name for the killer, in public fields set by the constructor.
 */
using System;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.History
{
    [Serializable]
    public class KillData
    {
        #region Logic Members

        public PlayerName KillingPlayer;
        public PlayerName KilledPlayer;
        public string KillingName;
        public string KilledName;
        public string KillingMasterPiece;
        #endregion

        #region Event Definitions And Constructors

        /// <summary>
        /// The parameters follow a different order from the fields: killer player, killer name,
        /// killed player, killed name, master piece.
        /// </summary>
        public KillData(PlayerName killingPlayer, string killingName, PlayerName killedPlayer, string killedName, string killingMasterPiece)
        {
            KillingPlayer = killingPlayer;
            KillingName = killingName;
            KilledPlayer = killedPlayer;
            KilledName = killedName;
            KillingMasterPiece = killingMasterPiece;
        }
        #endregion

    }
}
