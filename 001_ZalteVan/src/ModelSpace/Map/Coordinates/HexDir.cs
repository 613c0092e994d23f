using System;
using System.Linq;
using System.Xml.Serialization;
using ZalteVan.Properties;
using ZalteVan.DORVADEX.RandomNumbers;

namespace ZalteVan.ModelSpace.Map.Coordinates
{
    /// <summary>
    /// This class describes the orientation of a set of neighbor slices through one hex.
    /// It does not care which hex we are talking about and also does not assume any particular coordinate system.
    /// It is usable for directflat and pointy hexes.
    /// The orientation is coded as binary pattern using bit operations.
    /// </summary>
    [Serializable]
    public struct HexDir
    {
        public int Dir { get; set; } // internal bit structured description about which slices are there

        public HexDir(int dir) : this()
        {
            Dir = dir;
        }

        public HexDir(Directions d)
            : this()
        {
            SetDir(d);
        }

        public static string NameOf(Directions d)
        {
            switch (d)
            {
                case Directions.n:
                    return Resources.HexDir_NameOf_North;
                case Directions.ne:
                    return Resources.HexDir_NameOf_Northeast;
                case Directions.se:
                    return Resources.HexDir_NameOf_Southeast;
                case Directions.s:
                    return Resources.HexDir_NameOf_South;
                case Directions.sw:
                    return Resources.HexDir_NameOf_Southwest;
                case Directions.nw:
                    return Resources.HexDir_NameOf_Northwest;
            }
            return null;
        }

        public static Directions CalcDir(MapCoord fromHex, MapCoord toHex)
        {
            var delta = (toHex - fromHex);

            var dir = CalcDir(Math.Sign(delta.U), Math.Sign(delta.V));
            return dir;
        }

        public static Directions GetRandomDir()
        {
            var r = RandGen.Next(6);
            return (Directions) r;
        }

        public static MapCoord GetRandomDirCoord()
        {
            var r = RandGen.Next(6);
            var randomDir = (Directions)r;
            int dx, dy;
            DirToDxDy(randomDir, out dx, out dy);
            return new MapCoord(dx, dy);
        }

        /// <summary>
        /// Returns the first direction that has a "true" bit set
        /// order of testing: North, N-E, S-E, South, S-W, N-W
        /// no direction does not return a value
        /// </summary>
        public Directions? GetFirstDirection()
        {
            foreach (var direction in Enum.GetValues(typeof(Directions)).Cast<Directions>())
            {
                // return first direction in in the list for which the answer is true
                if (this.HasDir(direction))
                {
                    return direction;
                }
            }
            return null; // empty, no true direction
        }

        /// <summary>
        /// Converts from offset between first and second hex in axial coordinates to a HexDirections,
        /// as seen from first hex
        /// </summary>
        public static Directions DuDvToDir(int du, int dv)
        {
            var dir = Directions.n;
            if (du == -1 && dv  == -1) dir = Directions.n;
            else if (du == -1 && dv  == 0) dir = Directions.ne;
            else if (du ==  0 && dv  ==  1) dir = Directions.se;
            else if (du ==  1 && dv  ==  1) dir = Directions.s;
            else if (du ==  1 && dv  ==  0) dir = Directions.sw;
            else if (du ==  0 && dv  == -1) dir = Directions.nw;
            return dir;
        }

        /// <summary>
        /// Converts from offset between first and second hex in axial coordinates to a HexDirections,
        /// as seen from first hex
        /// </summary>
        public static Directions CalcDir(int dx, int dy)
        {
            // determine how far the hex positions are diagonally apart
            var delta = Math.Abs(dx - dy);

            if ((delta >= Math.Min(Math.Abs(dx), Math.Abs(dy)) || Math.Sign(dx) != Math.Sign(dy)))
            {
                // if diagonal difference is not smaller than the difference in one of the axes or if the sign is different,
                // the direction is decided by the dominant axis
                if (Math.Abs(dx) <= Math.Abs(dy))
                {
                    // exclude zero case
                    return dy > 0 ? Directions.se : Directions.nw; // towards south or north ?
                }

                return dx > 0 ? Directions.sw : Directions.ne; // towards east or west ?
            }

            // if both axes have the same sign and there is no diagonal element, go towards north or south
            return Math.Sign(dx) == 1 ? Directions.s : Directions.n;
        }

        public static Directions GetReverse(Directions aDir)
        {
            var reverseDir = new[]{
                                   Directions.s, 
                                   Directions.sw, 
                                   Directions.nw, 
                                   Directions.n,
                                   Directions.ne,
                                   Directions.se
                                   };
            return reverseDir[(int)aDir];
        }

        /// <summary>
        /// converts between HexDirections and the pair (dx,dy) for axial cooridinates
        /// </summary>
        /// <param name="dir">direction as seen from origin</param>
        /// <param name="dx">change in hex X coordinate needed to reach target</param>
        /// <param name="dy">change in hex Y coordinate needed to reach target</param>
        public static void DirToDxDy(Directions dir, out int dx, out int dy)
        {
            dx = DHexDir.dx[(int)dir];
            dy = DHexDir.dy[(int)dir];
        }

        /// <summary>
        /// returns the difference in coordinates in terms of (u,v) at the specified direction
        /// </summary>
		public static MapCoord GetMapCoordForDir(Directions h)
        {
            return new MapCoord(DHexDir.dx[(int)h], DHexDir.dy[(int)h]);
        }

        /// <summary>
        /// returns "true", if the specified direction bit is set
        /// </summary>
		public bool HasDir(Directions d)
        {
            return (Dir & (1 << (int)d)) != 0;
        }

        /// <summary>
        /// cyclic clockwise rotational direction order
        /// </summary>
        public static Directions Clockwise(Directions d)
        {
            return (Directions)(((int)d + 1) % 6);
        }

        /// <summary>
        /// cyclic counter clockwise rotational direction order
        /// </summary>
        public static Directions CounterClockwise(Directions d)
        {
            return (Directions)(((int)d + 6 - 1) % 6);
        }

        /// <summary>
        /// "true", if the specified direction bit is set
        /// </summary>
		public bool this[Directions d]
        {
            get
            {
                return (Dir & (1 << (int)d)) != 0;
            }
            set
            {
                if (value) Dir |= (1 << (int)d);
                else Dir &= ~(1 << (int)d);
            }
        }

        /// <summary>
        /// pattern with no bits set
        /// Structs do not allow non literal initialization within their body
        /// </summary>
        public static readonly HexDir Empty = new HexDir();
        
        /// <summary>
        /// "true", if there is no direction set
        /// </summary>
		public bool IsEmpty()
        {
            return Dir == 0;
        }

        /// <summary>
        /// sets a certain directions
        /// </summary>
		public void SetDir(Directions d)
        {
            Dir |= ((int)1 << (int)d);
        }

        /// <summary>
        /// clears the bit for a certain direction
        /// </summary>
		public void ClearDir(Directions d)
        {
            Dir &= ~((int)1 << (int)d);
        }

        /// <summary>
        /// cleaes all directions
        /// </summary>
        public void ClearAll()
        {
            Dir = 0;
        }

        /// <summary>
        /// concatenates two patterns
        /// </summary>
        public static HexDir operator |(HexDir a, HexDir b)
        {
            return new HexDir(a.Dir | b.Dir);
        }

        /// <summary>
        /// concatenates two patterns
        /// </summary>
        public static HexDir operator |(HexDir a, Directions b)
        {
            var r = new HexDir(a.Dir);
            r.SetDir(b);
            return r;
        }
    }
}
