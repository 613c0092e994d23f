/*
 * Serializable entry naming a master piece, a numeric limit and a description for scenario setup.
 */
using System;

namespace ZalteVan.ModelSpace.Scenarios
{
    [Serializable]
    public class PieceAndLimit
    {
        public string MasterName { get; set; }
        public string Description { get; set; }
        public int Limit { get; set; }

        public PieceAndLimit()
        {
        }

        public PieceAndLimit(string masterName, int limit, string description)
        {
            MasterName = masterName;
            Limit = limit;
            Description = description;
        }
    }
}
