namespace ZalteVan.Controllers.GameStates.Reinforcements
{
    /// <summary>
    /// One line of an AI reinforcement plan: the piece and the hex it is placed on.
    /// </summary>
    public class ReinforcementPlan
    {
        public string PieceName { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }

        public ReinforcementPlan(string pieceName, int u, int v)
        {
            PieceName = pieceName;
            X = u;
            Y = v;
        }
    }
}
