using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.DORVADEX._3DConstruction
{
    /// <summary>
    /// One hex side a road or wall leaves through. Two segments are equal when hex and direction
    /// are; the nudges only shift where the ribbon point is placed.
    /// </summary>
    public class RibbonSeg
    {
        public readonly MapCoord Coord;
        public readonly Directions Dir;
        public bool NudgeNorth;
        public bool NudgeSouth;

        public RibbonSeg(MapCoord coord, Directions dir) : this(coord, dir, false, false)
        {
        }

        public RibbonSeg(MapCoord coord, Directions dir, bool nudgeNorth, bool nudgeSouth)
        {
            Coord = coord;
            Dir = dir;
            NudgeNorth = nudgeNorth;
            NudgeSouth = nudgeSouth;
        }

        public override bool Equals(object obj)
        {
            var other = obj as RibbonSeg;
            return other != null && other.Coord == Coord && other.Dir == Dir;
        }

        public override int GetHashCode()
        {
            return Coord.GetHashCode() ^ (int)Dir;
        }

        public static bool operator ==(RibbonSeg a, RibbonSeg b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(RibbonSeg a, RibbonSeg b)
        {
            return !(a == b);
        }
    }
}
