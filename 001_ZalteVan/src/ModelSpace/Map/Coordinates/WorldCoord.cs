/*
 * A serializable 3D point with float fields. It converts implicitly to XNA Vector3, which it uses
 * for length, normalizing and hashing, and it converts to a hex MapCoord through the static
 * hexMap's Measure. The static hexMap must be set before the parameterless GetHexSizeInWorldCoord,
 * RandomHexBox or the MapCoord cast are used. Arithmetic works per component, and equality
 * compares the three floats exactly.
 */
using System;
using System.Diagnostics;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.Map.Coordinates
{
    /// <summary>
    /// A point in the 3D world: x and z lie on the ground (z is negative across the map), y is up.
    /// </summary>
    [Serializable, DebuggerDisplay("Name = {Name}")]
    public struct WorldCoord
    {
        public static IHexMap hexMap;
        public static Terrain terrain;

        public float x;
        public float y;
        public float z;

        public WorldCoord(float _x, float _y, float _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        public WorldCoord(Vector3 v) : this(v.X, v.Y, v.Z)
        {
        }

        public string Name
        {
            get { return string.Format("({0}, {1}, {2})", x, y, z); }
        }

        public float Length()
        {
            return ((Vector3)this).Length();
        }

        public void Normalize()
        {
            // The struct replaces itself, so calling Normalize on a copy, such as a value returned
            // by a property, leaves the original unchanged.
            this = (WorldCoord)Vector3.Normalize(this);
        }

        public static WorldCoord GetHexSizeInWorldCoord()
        {
            return GetHexSizeInWorldCoord(hexMap);
        }

        public static WorldCoord GetHexSizeInWorldCoord(IHexMap map)
        {
            return map.Measure.HexSizeInWorldCoord;
        }

        /// <summary>
        /// A random offset inside the hex's bounding box, measured from the hex's corner.
        /// Uses FluffyRandGen so that seeded scenery placement repeats.
        /// </summary>
        public static WorldCoord RandomHexBox()
        {
            WorldCoord size = GetHexSizeInWorldCoord();
            // y is 0, and x and z are the hex size scaled by separate random fractions. For
            // example, size (2, 0, -3) with draws 0.5 and 0.25 gives (1, 0, -0.75), so a negative
            // z size gives a negative z offset.
            return new WorldCoord(size.x * FluffyRandGen.NextFloat(), 0, size.z * FluffyRandGen.NextFloat());
        }

        /// <summary>
        /// The cast to Vector3 is implicit, so a WorldCoord can go wherever a Vector3 is expected;
        /// the reverse needs an explicit cast.
        /// </summary>
        public static implicit operator Vector3(WorldCoord w)
        {
            return new Vector3(w.x, w.y, w.z);
        }

        public static explicit operator WorldCoord(Vector3 v)
        {
            return new WorldCoord(v);
        }

        public static explicit operator MapCoord(WorldCoord w)
        {
            return hexMap.Measure.WorldCoordToMapCoord(w);
        }

        public static WorldCoord operator +(WorldCoord a, WorldCoord b)
        {
            return new WorldCoord(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static WorldCoord operator -(WorldCoord a, WorldCoord b)
        {
            return new WorldCoord(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static WorldCoord operator *(WorldCoord a, float b)
        {
            return new WorldCoord(a.x * b, a.y * b, a.z * b);
        }

        public static WorldCoord operator /(WorldCoord a, float b)
        {
            return new WorldCoord(a.x / b, a.y / b, a.z / b);
        }

        public static bool operator ==(WorldCoord a, WorldCoord b)
        {
            // Exact float comparison, so points that differ only by rounding are unequal.
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(WorldCoord a, WorldCoord b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is WorldCoord && this == (WorldCoord)obj;
        }

        public override int GetHashCode()
        {
            // Hashes the same three components that == compares, so equal values hash alike.
            return ((Vector3)this).GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
