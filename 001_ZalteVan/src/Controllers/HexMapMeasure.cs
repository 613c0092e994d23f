using System;
using Microsoft.Xna.Framework;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;

namespace ZalteVan.Controllers
{
    /// <summary>
    /// Flat-top hex geometry. A hex's TexCoord is the corner of its box in the overlay texture:
    /// u = (U - V) * 3/4 * width, v = (U + V) * height / 2, so north is -v and the DHexDir steps
    /// reach the six neighbours. Texture to world scaling is the terrain's (Terrain.TexCoordToWorldCoord);
    /// until a terrain is loaded a 2048 pixel texture over a 256 point height map is assumed.
    /// </summary>
    public class HexMapMeasure
    {
        private const float DefaultTextureSize = 2048f;
        private const float DefaultHeightMapSize = 256f;

        private readonly IHexMap Map;
        private readonly Terrain Terrain;

        public HexMapMeasure(IHexMap map, Terrain terrain)
        {
            Map = map;
            Terrain = terrain;
        }

        /// <summary>Hex size in texture pixels (a regular hexagon).</summary>
        public float HexTileWidth { get { return 47f; } }
        public float HexTileHeight { get { return 47f * 0.8660254f; } }

        public Vector2 TextureSize
        {
            get { return IsTerrainLoaded ? new Vector2(Terrain.GetTextureWidth(), Terrain.GetTextureHeight()) : new Vector2(DefaultTextureSize); }
        }

        private bool IsTerrainLoaded
        {
            get { return Terrain != null && Terrain.HeightData != null && Terrain.GetTextureWidth() > 0; }
        }

        /// <summary>World units per texture pixel along x and along -z.</summary>
        private Vector2 Scale
        {
            get
            {
                Vector2 heightMapSize = IsTerrainLoaded
                    ? new Vector2(Terrain.HeightData.GetLength(0), Terrain.HeightData.GetLength(1))
                    : new Vector2(DefaultHeightMapSize);
                return (heightMapSize - Vector2.One) / TextureSize;
            }
        }

        /// <summary>Size of a hex's box in the world; z is negative, as the map runs to -z.</summary>
        public WorldCoord HexSizeInWorldCoord
        {
            get { return new WorldCoord(HexTileWidth * Scale.X, 0, -HexTileHeight * Scale.Y); }
        }

        public WorldCoord HexSizeOffsetInWorldCoord
        {
            get { return HexSizeInWorldCoord; }
        }

        public float HexTileRadiusWorldCoord
        {
            get { return HexSizeInWorldCoord.x / 2; }
        }

        public TexCoord MapCoordToTexCoord(MapCoord m)
        {
            return new TexCoord((m.U - m.V) * 0.75f * HexTileWidth, (m.U + m.V) * 0.5f * HexTileHeight);
        }

        /// <summary>
        /// Accepts v of either sign: the parser and the detail map pass it negated.
        /// </summary>
        public MapCoord TexCoordToMapCoord(TexCoord t)
        {
            // axial column q = U - V and row r = V, rounded in cube coordinates
            double q = (t.u - HexTileWidth / 2) / (0.75 * HexTileWidth);
            double r = (Math.Abs(t.v) - HexTileHeight / 2) / HexTileHeight - q / 2;
            double rq = Math.Round(q), rr = Math.Round(r), rs = Math.Round(-q - r);
            double dq = Math.Abs(rq - q), dr = Math.Abs(rr - r), ds = Math.Abs(rs + q + r);
            if (dq > dr && dq > ds)
                rq = -rr - rs;
            else if (dr > ds)
                rr = -rq - rs;
            return new MapCoord((int)(rq + rr), (int)rr);
        }

        /// <summary>
        /// The hex's corner, with y the terrain height there.
        /// </summary>
        public WorldCoord MapCoordToWorldCoord(MapCoord m)
        {
            TexCoord t = MapCoordToTexCoord(m);
            return OnGround(t.u * Scale.X, -t.v * Scale.Y);
        }

        public MapCoord WorldCoordToMapCoord(WorldCoord w)
        {
            return TexCoordToMapCoord(new TexCoord(w.x / Scale.X, -w.z / Scale.Y));
        }

        /// <summary>
        /// The side of the hex under w that w is nearest to; offset is w less the hex's centre.
        /// </summary>
        public Directions WorldCoordToNearestEdge(WorldCoord w, out WorldCoord offset)
        {
            MapCoord c = WorldCoordToMapCoord(w);
            WorldCoord corner = MapCoordToWorldCoord(c);
            offset = w - (corner + HexSizeInWorldCoord * 0.5f);
            Directions nearest = Directions.n;
            float best = float.MinValue;
            for (Directions d = Directions.n; d < Directions.endOf; d++)
            {
                WorldCoord toNeighbour = MapCoordToWorldCoord(c.AddDir(d)) - corner;
                float dot = toNeighbour.x * offset.x + toNeighbour.z * offset.z;
                if (dot > best)
                {
                    best = dot;
                    nearest = d;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Places a thing on the centre of the hex at ground height; null for a hex off the map.
        /// </summary>
        public Matrix? CalcWorldMatrixForThingOnHex(MapCoord c)
        {
            if (!Map.IsOnMap(c))
                return null;
            WorldCoord center = MapCoordToWorldCoord(c) + HexSizeInWorldCoord * 0.5f;
            return Matrix.CreateTranslation(OnGround(center.x, center.z));
        }

        private WorldCoord OnGround(float x, float z)
        {
            return new WorldCoord(x, Terrain == null ? 0 : Terrain.GetExactHeightAt(x, z), z);
        }
    }
}
