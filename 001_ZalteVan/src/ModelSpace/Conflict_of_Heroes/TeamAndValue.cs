/*
 * A serializable pairing of a team with an integer value and a DeactivateOnScore flag. Value
 * defaults to 0, and Clone returns a new instance with all three properties copied.
 */
using System;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    [Serializable]
    public class TeamAndValue : ICloneable
    {
        public TeamName TeamName { get; set; }
        public int Value { get; set; }
        public bool DeactivateOnScore { get; set; }

        public TeamAndValue()
        {
            Value = 0;
        }

        public TeamAndValue(TeamName teamName, int value)
            : this()
        {
            TeamName = teamName;
            Value = value;
        }

        public object Clone()
        {
            return new TeamAndValue(TeamName, Value) {DeactivateOnScore = DeactivateOnScore};
        }
    }
}
