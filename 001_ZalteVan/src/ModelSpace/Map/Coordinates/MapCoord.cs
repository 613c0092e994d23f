/*
 * Holds a hex position as two floats, U and V, and builds arithmetic, equality, hex distance,
 * diagonal line tests and a facing test on them. Conversions to texture and world coordinates and
 * the hex-center lookup all go through the static HexMap, so InitMapAndTerrain must run before any
 * of them. The static HexMap and Terrain are shared by every MapCoord value. Equality, hashing and
 * the line tests all work on the raw U and V values.
 */
#region

using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.TerrainStuff;

#endregion

namespace ZalteVan.ModelSpace.Map.Coordinates
{
    [Serializable, DebuggerDisplay("Name = {Name}")]
    public struct MapCoord
    {
        /// <summary>
        /// U and V are stored in X and Y of this vector, so the +, - and * operators can reuse
        /// Vector2 arithmetic.
        /// </summary>
        private Vector2 Vector;

        #region Public properties

        /// <summary>
        /// Static, so one map serves every MapCoord; it stays unset until InitMapAndTerrain runs,
        /// and every conversion through it depends on that call.
        /// </summary>
        public static IHexMap HexMap { get; private set; }
        public static Terrain Terrain { get; private set; }

        #endregion

        #region Constructors

        public MapCoord(float _u, float _v)
        {
            Vector.X = _u;
            Vector.Y = _v;
        }

        public MapCoord(Vector2 vec)
        {
            Vector.X = vec.X;
            Vector.Y = vec.Y;
        }

        public MapCoord(string u, string v)
            : this((string.IsNullOrEmpty(u) ? 0 : (float) Convert.ToDouble(u))
                   , (string.IsNullOrEmpty(v) ? 0 : (float) Convert.ToDouble(v)))
        // if it's not a valid float, it'll throw an exception, that's intentional
        {
        }

        #endregion

        #region Public properties

        public float U
        {
            get { return Vector.X; }

            set { Vector.X = value; }
        }

        public float V
        {
            get { return Vector.Y; }

            set { Vector.Y = value; }
        }

        public string Name
        {
            get { return string.Format("({0}, {1})", U, V); }
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Unlike the string constructor, null or empty text is not turned into 0 here; float.Parse
        /// throws for it.
        /// </summary>
        public static MapCoord Parse(string ustring, string vstring)
        {
            return new MapCoord(float.Parse(ustring), float.Parse(vstring));
        }

        public static void InitMapAndTerrain(IHexMap hexMap, Terrain terrain)
        {
            HexMap = hexMap;
            Terrain = terrain;
        }

        #endregion

        #region Public non-static operators and conversion methods

        public static implicit operator Vector2(MapCoord m)
        {
            return new Vector2(m.U, m.V);
        }

        public static implicit operator TexCoord(MapCoord m)
        {
            return HexMap.Measure.MapCoordToTexCoord(m);
        }

        public static implicit operator WorldCoord(MapCoord m)
        {
            return HexMap.Measure.MapCoordToWorldCoord(m);
        }

        /// <summary>
        /// Gets center coord in world coord
        /// </summary>
        public WorldCoord ToCenterOfHexWorldCoord()
        {
            // Starts from the hex's world origin and adds half the hex size on each axis to reach
            // its middle, then replaces y with what GetViewHeight_NoTileHeight returns for that
            // point.
            var w = HexMap.Measure.MapCoordToWorldCoord(this)
                    + (WorldCoord.GetHexSizeInWorldCoord(HexMap) * 0.5F);

            w.y = HexMap.GetViewHeight_NoTileHeight(w);
            return w;
        }

        /// <summary>
        /// Steps one hex toward dir by adding the integer offsets that HexDir.DirToDxDy gives for
        /// it; the + operator that takes a Directions value calls this.
        /// </summary>
        public MapCoord AddDir(Directions dir)
        {
            int dx, dy;
            HexDir.DirToDxDy(dir, out dx, out dy);

            return new MapCoord(U + dx, V + dy);
        }

        public static MapCoord operator +(MapCoord a, Directions d) // Add Direction
        {
            return a.AddDir(d);
        }

        public bool AreAdjacent(MapCoord other)
        {
            return Dist(other) == 1;
        }

        public static bool AreEqual(MapCoord a, MapCoord b)
        {
            return (a.U == b.U && a.V == b.V);
        }

        #endregion

        #region Public overriddens for equality and inequality

        /// <summary>
        /// Another MapCoord compares by U and V; any other non-null object counts as equal when its
        /// ToString text matches this one's.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj is MapCoord) return Equals((MapCoord) obj);
            else return obj != null && obj.ToString() == ToString();
        }

        public bool Equals(MapCoord obj)
        {
            return (U == obj.U) && (V == obj.V);
        }

        /// <summary>
        /// Clear and IsClear treat (0, 0) as the cleared state, so a coord that really is (0, 0)
        /// also reads as clear.
        /// </summary>
        public bool IsClear()
        {
            return Vector.X == 0 && Vector.Y == 0;
        }


        /// <summary>
        /// Hashes the Vector2 text of U and V, which is the same text that the object overload of
        /// Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        #endregion

        #region Public operators for equality and inequality

        public static bool operator ==(MapCoord a, MapCoord b)
        {
            return a.U == b.U && a.V == b.V;
        }

        public static bool operator !=(MapCoord a, MapCoord b)
        {
            return (a.U != b.U || a.V != b.V);
        }

        #endregion

        #region Public operators for adding, subtracting and multiplying

        public static MapCoord operator +(MapCoord a, MapCoord b)
        {
            return new MapCoord(a.Vector + b.Vector);
        }


        public static MapCoord operator -(MapCoord a, MapCoord b)
        {
            return new MapCoord(a.Vector - b.Vector);
        }


        public static MapCoord operator *(MapCoord a, float b)
        {
            return new MapCoord(a.Vector * b);
        }


        /// <summary>
        /// Hex distance over the U/V axes: when the two deltas differ in sign the steps add up,
        /// otherwise the larger delta is the count. From (0,0) to (2,-1) the deltas are -2 and 1,
        /// giving 3; to (2,1) they are -2 and -1, giving 2. A zero delta has sign 0 and takes the
        /// sum branch, where the sum equals the larger delta anyway.
        /// </summary>
        public float Dist(MapCoord a)
        {
            float du = U - a.U, dv = V - a.V;

            if (Math.Sign(du) != Math.Sign(dv))
                return (Math.Abs(du) + Math.Abs(dv));
            return Math.Max(Math.Abs(du), Math.Abs(dv));
        }

        public static float Dist(MapCoord a, MapCoord b)
        {
            return a.Dist(b);
        }

        #endregion

        /// <summary>
        /// The four line tests compare U - V (vertical) or U + V (horizontal) with the same value
        /// for through, and a coord on the line passes none of them. For through (3,1), U - V is 2,
        /// so (1,1) with 0 counts as right of it and (4,1) with 3 counts as left.
        /// </summary>
        public bool IsRightOfVertLineThrough(MapCoord through)
        {
            return (U - V) < (through.U - through.V);
        }

        public bool IsAboveHorizLineThrough(MapCoord through)
        {
            return (U + V) < (through.U + through.V);
        }

        public bool IsLeftOfVertLineThrough(MapCoord through)
        {
            return (U - V) > (through.U - through.V);
        }

        public bool IsBelowHorizLineThrough(MapCoord through)
        {
            return (U + V) > (through.U + through.V);
        }

        /// <summary>
        /// Tells whether this coord lies within about 61 degrees either side of facing face for a
        /// piece standing at coord. Both positions are converted to texture coords through HexMap
        /// and truncated to ints before the angle is taken.
        /// </summary>
        public bool InForwardArc(MapCoord coord, int face)
        {
            int tx, ty, cx, cy;
            double tangent, normal;
            double[] faceAngle;
            double delt;


            tx = (int) ((TexCoord) this).u;
            ty = (int) ((TexCoord) this).v;

            cx = (int) ((TexCoord) coord).u;
            cy = (int) ((TexCoord) coord).v;

            // Atan2 gets the x difference first, so the angle is measured from the v axis; adding
            // pi and scaling then puts it in the range 0 to 360 degrees.
            tangent = Math.Atan2((tx - cx), (ty - cy));

            tangent = (tangent + Math.PI) * 360.0 / (2 * Math.PI);

            faceAngle = new double[] {180, 240, 300, 0, 60, 120};
            // The table is indexed by face, so face must be 0 to 5 or the lookup throws.
            normal = faceAngle[face];

            // Adding 720 keeps the difference positive before the modulo, since tangent is at most
            // 360. Example: face 3 (0 degrees) with tangent 30 gives 690 % 360 = 330, which is 299
            // or more, so the target is in the arc.
            delt = (Math.Abs(normal - tangent + 720))%360;

            if (delt <= 61 || delt >= 299)
            {
                return true;
            }

            return false;
        }


        public override string ToString()
        {
            // Vector2's text form; Equals(object) and GetHashCode both rely on this exact text.
            var str = new Vector2(U, V).ToString();
            return str;
        }

        public void Clear()
        {
            U = V = 0;
        }
    }
}
