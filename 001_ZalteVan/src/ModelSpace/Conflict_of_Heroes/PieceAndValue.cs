/*
 * Serializable record of a scored unit: its name, its value and the team credited. The
 * parameterless constructor allows creation before the properties are assigned.
 */
using System;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
	using Players;

    [Serializable()]
	public class PieceAndValue
	{
        public string UnitName { get; set; }
        public int Value { get; set; }

        public TeamName ScoringTeamName { get; set; } 

        public PieceAndValue()
        {
        }

		public PieceAndValue(string unitName, int value, TeamName teamName)
		{
			this.UnitName = unitName;
			this.Value = value;
			this.ScoringTeamName = teamName;
		}
	}
}
