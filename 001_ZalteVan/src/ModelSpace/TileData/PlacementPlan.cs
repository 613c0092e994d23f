namespace ZalteVan.ModelSpace.TileData
{
    /// <summary>
    /// One hex of an AI placement plan (a "u\tv" line of the scenario's placement file).
    /// </summary>
    public class PlacementPlan
    {
        public int X { get; private set; }
        public int Y { get; private set; }

        public PlacementPlan(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
