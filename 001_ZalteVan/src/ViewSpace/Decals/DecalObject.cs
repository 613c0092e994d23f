/*
 * Holds one decal: where it sits in the world, its radius, spin and angle, an optional hex, and
 * its vertex and triangle-strip index arrays used for drawing.
 */
using ZalteVan.ModelSpace.Map.Coordinates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ViewSpace.Decals
{
    public class DecalObject
    {
        /// <summary>
        /// Position and radius can only be set by the constructor.
        /// </summary>
        public WorldCoord WorldCoord { get; private set; }
        public float Radius { get; private set; }
        public float SpinRate { get; set; } 
        public string UnitName { get; set; }
        public float Angle { get; set; }
        public MapCoord? VisibleCoord { get; set; }

        public VertexPositionColor[] Vertices { get; set; }
        public short[] TriangleStripIndices { get; set; }

        /// <summary>
        /// Only the position, radius and a zero angle are set here; SpinRate, UnitName,
        /// VisibleCoord and the arrays keep their default values until a caller assigns them.
        /// </summary>
        public DecalObject(WorldCoord worldCoord, float radius)
        {
            WorldCoord = worldCoord;
            Radius = radius;
            Angle = 0;
        }
    }
}
