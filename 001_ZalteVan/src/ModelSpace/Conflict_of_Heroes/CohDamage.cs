using System;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    /// <summary>
    /// One damage card: the changes it makes to a piece's values while the piece carries it.
    /// </summary>
    [Serializable]
    public class CohDamage
    {
        public string Name { get; set; }
        public bool InstantKill { get; set; }

        public int MoveCost { get; set; }
        public int Wheels { get; set; }
        public int FireCost { get; set; }

        public int FrontDefense { get; set; }
        public int FrontDefenseIsArmored { get; set; }
        public int FlankDefense { get; set; }
        public int FlankDefenseIsArmored { get; set; }

        public int Attack { get; set; }
        public int AttackVsArmor { get; set; }
        public int MinRange { get; set; }
        public int Range { get; set; }

        public int Rally { get; set; }
        public int RallyBonus { get; set; }
    }
}
