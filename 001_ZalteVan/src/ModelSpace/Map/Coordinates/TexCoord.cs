/*
 * A serializable value type that stores a texture coordinate as u and v in one Vector2, with value
 * equality, component-wise arithmetic and implicit conversions. Converting to WorldCoord or
 * MapCoord goes through the static terrain and hexMap fields, which every instance shares. Those
 * fields must be assigned before any such conversion, since a static reference left unset is null.
 */
using System;
using System.Diagnostics;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.Map.Coordinates {
    [Serializable]
    [DebuggerDisplay("Name = {Name}")]
    public struct TexCoord : IEquatable<TexCoord> {
        /// <summary>
        /// Shared by all instances and read only by the MapCoord conversion.
        /// </summary>
        public static IHexMap hexMap;
        public static Terrain terrain;

        private Vector2 vector;
        public TexCoord(float _u, float _v) {
            vector.X = _u;
            vector.Y = _v;
        }

        public TexCoord(Vector2 vec) {
            vector.X = vec.X;
            vector.Y = vec.Y;
        }

        public float u {
            get { return vector.X; }
            set { vector.X = value; }
        }
        public float v {
            get { return vector.Y; }
            set { vector.Y = value; }
        }
        public string Name {
            get {
                return string.Format("({0}, {1})", u, v);
            }
        }

        /// <summary>
        /// Only (0, 0) counts as empty, so any nonzero component, such as (0, 0.5), does not.
        /// </summary>
        public bool IsEmpty() {
            return vector.X == 0 && vector.Y == 0;
        }

        public static implicit operator Vector2(TexCoord w) {
            return w.vector;
        }

        public static implicit operator WorldCoord(TexCoord w) {
            return terrain.TexCoordToWorldCoord(w);
        }

        public static implicit operator MapCoord(TexCoord w) {
            return hexMap.Measure.TexCoordToMapCoord(w);
        }

        public static TexCoord operator +(TexCoord a, TexCoord b) {
            TexCoord c = new TexCoord(a.u + b.u, a.v + b.v);
            return c;
        }
        public static TexCoord operator -(TexCoord a, TexCoord b) {
            TexCoord c = new TexCoord(a.u - b.u, a.v - b.v);
            return c;
        }
        /// <summary>
        /// Scales both components by the same factor, e.g. (0.2, 0.4) * 2 gives (0.4, 0.8).
        /// </summary>
        public static TexCoord operator *(TexCoord a, float b) {
            TexCoord c = new TexCoord(a.u * b, a.v * b);
            return c;
        }

        /// <summary>
        /// Compares both float components exactly through Vector2.Equals, with no tolerance.
        /// </summary>
        public bool Equals(TexCoord other) {
            return other.vector.Equals(vector);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            // Requires the exact runtime type, so a boxed value of any other type never matches.
            if (obj.GetType() != typeof(TexCoord)) return false;
            return Equals((TexCoord)obj);
        }

        /// <summary>
        /// Hashes the same vector that Equals compares, so equal values hash alike.
        /// </summary>
        public override int GetHashCode() {
            return vector.GetHashCode();
        }

        public static bool operator ==(TexCoord left, TexCoord right) {
            return left.Equals(right);
        }

        public static bool operator !=(TexCoord left, TexCoord right) {
            return !left.Equals(right);
        }
    }
}
