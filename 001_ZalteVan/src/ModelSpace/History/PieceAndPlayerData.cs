/*
 * Serializable value pairing a player with a name. As a struct it is copied on assignment, and ":
 * this()" zeroes all fields before the constructor assigns them.
 */
using System;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.History
{
    [Serializable]
    public struct PieceAndPlayerData
    {
        #region Logic Members

        public PlayerName Player;
        public string Name;
        #endregion

        #region Event Definitions And Constructors

        public PieceAndPlayerData(PlayerName player, string name)
            : this()
        {
            Player = player;
            Name = name;
        }
        #endregion

    }
}
