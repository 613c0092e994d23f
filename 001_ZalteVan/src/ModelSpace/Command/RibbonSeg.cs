using System;
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.ModelSpace.Command
{
    /// <summary>
    /// A hex side that a road or wall ribbon runs through. Two segments are equal when hex and side
    /// match; the nudges only move the road's point within its hex.
    /// </summary>
    public class RibbonSeg : IEquatable<RibbonSeg>
    {
        public MapCoord Coord { get; private set; }
        public Directions Dir { get; private set; }
        public bool NudgeNorth { get; private set; }
        public bool NudgeSouth { get; private set; }

        public RibbonSeg(MapCoord coord, Directions dir)
            : this(coord, dir, false, false)
        {
        }

        public RibbonSeg(MapCoord coord, Directions dir, bool nudgeNorth, bool nudgeSouth)
        {
            Coord = coord;
            Dir = dir;
            NudgeNorth = nudgeNorth;
            NudgeSouth = nudgeSouth;
        }

        public bool Equals(RibbonSeg other)
        {
            return !ReferenceEquals(other, null) && Coord == other.Coord && Dir == other.Dir;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RibbonSeg);
        }

        public override int GetHashCode()
        {
            return Coord.GetHashCode() * 7 + (int)Dir;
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
