/*
 * Serializable record of one planned artillery strike for a player. It holds the turn the strike
 * is due, its strength, its type, its chance of delay, the map coordinates it hits, and whether it
 * has been carried out.
 */
namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    using System;
    using System.Collections.Generic;

    using ZalteVan.ModelSpace.Map.Coordinates;
    using ZalteVan.ModelSpace.Players;

    [Serializable]
    public class ArtilleryPlan
    {
        public int StrikeOnTurn { get; set; }

        public List<MapCoord> StrikeList { get; set; }

        public int StrikeStrength { get; set; }

        public ArtilleryType Type { get; set; }

        public PlayerName PlayerName { get; set; }

        public int ChanceOfDelay { get; set; }

        public bool PerformedStrike { get; set; }

        public ArtilleryPlan(int strikeOnTurn, int strikeStrength, ArtilleryType type, PlayerName playerName, int chanceOfDelay)
        {
            this.StrikeOnTurn = strikeOnTurn;
            this.StrikeStrength = strikeStrength;
            this.PlayerName = playerName;
            this.ChanceOfDelay = chanceOfDelay;

            // StrikeList starts empty and PerformedStrike starts false, so the target coordinates
            // are added after construction.
            this.StrikeList = new List<MapCoord>();
            this.Type = type;
        }
    }
}
