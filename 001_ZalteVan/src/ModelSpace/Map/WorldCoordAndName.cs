/*
 * Immutable record that pairs a world position with a name, an optional prefix and an optional
 * rotation. The shorter constructors chain to the full one and pass null for anything they omit,
 * so a null Rotation means no rotation was supplied.
 */
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.ModelSpace.Map
{
    public class WorldCoordAndName
    {
        public readonly WorldCoord WorldCoord;
        public readonly string Name;
        public readonly string Prefix;
        public readonly float? Rotation;

        public WorldCoordAndName(WorldCoord worldCoord, string name)
            : this(worldCoord, name, null, null)
        {
        }

        public WorldCoordAndName(WorldCoord worldCoord, string name, string prefix)
            : this(worldCoord, name, prefix, null)
        {
        }

        public WorldCoordAndName(WorldCoord worldCoord, string name, string prefix, float? rotation)
        {
            WorldCoord = worldCoord;
            Rotation = rotation;
            Name = name;
            Prefix = prefix;
        }
    }
}
