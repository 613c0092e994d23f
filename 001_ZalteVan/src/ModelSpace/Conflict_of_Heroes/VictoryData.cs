using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Scenarios;
using ZalteVan.ModelSpace.Map;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    public class IntWrapper
    {
        private readonly System.Collections.Generic.List<int> List;
        private readonly int Index;

        /// <param name="list">The binding source for the integer listed</param>
        public IntWrapper(int a, List<int> list, int index)
        {
            this.m_Value = a;
            this.List = list;
            this.Index = index;
        }
        private int m_Value;
        public int Value
        {
            get { return m_Value; }
            set 
            {
                m_Value = value;
                List[Index] = value;
            }
        }
    }

    [Serializable]
    public class VictoryHex
    {
        /// <summary>
        /// Constructor for serialization only
        /// </summary>
        public VictoryHex()
        {
            UnitMasterNamesThatCanScoreList = new System.Collections.Generic.List<string>();
            TeamValuesList = new System.Collections.Generic.List<TeamAndValue>();
            TurnsScored = new System.Collections.Generic.List<int>();
        }

        public VictoryHex(MapCoord coord, List<TeamAndValue> teamValuesList, TeamName originalOwnerTeamName)
            : this()
        {
            this.Coord = coord;
            this.TeamValuesList = teamValuesList;
            this.OriginalTeamName = originalOwnerTeamName;
        }


        public string Name { get; set; }
        public int U { get { return (int)m_Coord.U; } set { m_Coord.U = value; } }
        public int V { get { return (int)m_Coord.V; } set { m_Coord.V = value; } }
        public List<TeamAndValue> TeamValuesList { get; set; }

        private MapCoord m_Coord;
        public MapCoord Coord { get { return m_Coord; } set { m_Coord = value; } }

        public TeamName OriginalTeamName { get; set; }
        /// <summary>
        /// Traps the string value and converts the corresponding enum. 
        /// </summary>
        public string OriginalTeamNameString { get {
                return Convert.ToString(this.OriginalTeamName);
            }
            set
            {
                this.OriginalTeamName = (TeamName)Enum.Parse(typeof(TeamName), value);
            } }
        

        public bool Deactivated { get; set; }


        public int GetValue(TeamName teamName, int turn)
        {
            if (!DoesScoreOnTurn(turn))
                return 0;
            return TeamValuesList.Where(x => x.TeamName == teamName).Sum(x => x.Value);
        }

        public List<String> UnitMasterNamesThatCanScoreList { get; set; }
        public String Notes { get; set; }

        public Boolean RemoveScoringUnit { get; set; }

   
        public Int32 CapsGainedWhenScoring { get; set; }


        /// <summary>
        /// A list of turns when the hex may score the scored. Turn numbers on the map are one-based.
        /// If no turns are specified, it can be scored all the time. 
        /// </summary>
        public List<int> TurnsScored { get; set; }

        /// <summary>
        /// Expresses the TurnsScored List as integer wrappers 
        /// to facilitate its use in GUI controls for editing TurnsScored 
        /// All edit functions should be done through TurnsScored
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IntWrapper[] TurnsScoredWrapped
        {
            get
            {
                IEnumerable<IntWrapper> temp = Enumerable.Range(0, TurnsScored.Count).Select(i =>
                    new IntWrapper(TurnsScored[i], TurnsScored, i));
                return temp.ToArray();
            }
        }

        public Boolean DoesScoreOnTurn(int t)
        {
            if (!this.TurnsScored.Any())
                return true;
            return this.TurnsScored.Contains(t);
        }

        /// <summary>
        /// Gether a decription of turns the hex can score
        /// </summary>
        public string DescribeTurnsScored()
        {
            if (!TurnsScored.Any())
            {
                return Resources.VictoryHex_DescribeTurnsScored_All_Turns;
            }
            string s = "";
            bool first = true;
            foreach (int turn in this.TurnsScored)
            {
                if (!first) s += ", ";
                first = false;
                s += turn.ToString();
            }
            return s;
        }

        public void Deactivate()
        {
            Deactivated = true;

        }

        /// <summary>
        /// Get the total value of the hex on or after the given turn.
        /// </summary>
        public int GetValueOnOrAfterTurn(int turn)
        {
            return (TurnsScored.Any() && !TurnsScored.Any(x => x >= turn)) ? 0 :
                TeamValuesList.Sum(x => x.Value);
        }
        public int GetValueOnOrAfterTurn(TeamName teamName, int turn)
        {
            return (TurnsScored.Any() && !TurnsScored.Any(x => x >= turn)) ? 0 :
                TeamValuesList.Where(x => x.TeamName == teamName).Sum(x => x.Value);
        }
        public int GetValueOnOrAfterTurnToEnemy(TeamName teamName, int turn)
        {
            return (TurnsScored.Any() && !TurnsScored.Any(x => x >= turn)) ? 0 :
                TeamValuesList.Where(x => x.TeamName != teamName).Sum(x => x.Value);
        }
    }

    /// <summary>
    /// Encapsulates a single path for movement.
    /// </summary>
    public class Route
    {
        private readonly System.Collections.Generic.List<MapCoord> m_MapCoords;
        private readonly Int32 m_Cost;

        public System.Collections.ObjectModel.ReadOnlyCollection<MapCoord> MapCoords { get { return this.m_MapCoords.AsReadOnly(); } }

        /// <summary>
        /// The cost of the route in movment points.
        /// </summary>
        public int Cost { get { return m_Cost; } }

        /// <summary>
        /// The end point of the route
        /// </summary>
        public MapCoord EndPoint { get { return this.m_MapCoords.Last(); } }

        public Route(List<MapCoord> mapCoords, int cost)
        {
            this.m_MapCoords = mapCoords;
            this.m_Cost = cost;
        }

        /// <summary>
        /// Construct a new route object from another route, with an additional step onto
        /// the new coordinate.
        /// </summary>
        /// <param name="buildOn">The preceeding route we are building on.</param>
        /// <param name="newCoord">The new step we are taking.</param>
        /// <param name="cost">The cost of the new step.</param>
        public Route(Route buildOn, MapCoord newCoord, Int32 cost)
        {
            this.m_MapCoords = new System.Collections.Generic.List<MapCoord>();
            foreach (MapCoord coord in buildOn.MapCoords)
            {
                this.m_MapCoords.Add(coord);
            }
            this.m_MapCoords.Add(newCoord);
            this.m_Cost = cost;
        }
    }
}
