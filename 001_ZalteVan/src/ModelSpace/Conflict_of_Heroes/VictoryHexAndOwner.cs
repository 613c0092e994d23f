using System;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    /// <summary>
    /// A victory hex and the team holding it; replaced, never changed, when the hex changes hands.
    /// </summary>
    [Serializable]
    public class VictoryHexAndOwner
    {
        public MapCoord Coord { get; private set; }
        public TeamName OwnerTeamName { get; private set; }

        public VictoryHexAndOwner(MapCoord coord, TeamName owner)
        {
            Coord = coord;
            OwnerTeamName = owner;
        }
    }
}
