namespace ZalteVan.ModelSpace.AI.Scripts
{
    /// <summary>
    /// A coordinate paired with a count (e.g. how many enemies a hex sees).
    /// </summary>
    public struct CoordAndCount<T1, T2>
    {
        public T1 Coord { get; private set; }
        public T2 Count { get; private set; }

        public CoordAndCount(T1 coord, T2 count)
            : this()
        {
            Coord = coord;
            Count = count;
        }
    }
}
