/*
 * Draws dotted paths as billboards over the hex map: straight lines that follow the terrain,
 * routes joined point to point between hexes, and parabolic arcs. Each plot method locks mesh
 * rebuilding while it adds dots, then unlocks and calls Refresh once, so the mesh is rebuilt a
 * single time per plot. LoadContent hands the graphics device service to the billboard manager
 * before its content loads.
 */
using System;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ViewSpace.Billboards
{
    public class DotPathManager
    {
        #region Constructors

        public DotPathManager(Game game, IHexMap map, string textureFilename)
        {
            Game = game;
            HexMap = map;
            BillboardManager = new BillboardManager(Game, textureFilename, null);
        }

        #endregion

        #region Properties

        private readonly BillboardManager BillboardManager;
        private readonly Game Game;

        private readonly IHexMap HexMap;

        #endregion

        #region Operations

        public void LoadContent(ContentManager content)
        {
            var device = Game.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
            BillboardManager.Initialize(device, VertexPositionTexture.VertexElements);
            BillboardManager.LoadContent(content);
        }

        public void Clear()
        {
            BillboardManager.Clear();
        }

        public void PlotLine(WorldCoord start, WorldCoord end)
        {
            PlotLine(start, end, 1.8f);
        }

        /// <summary>
        /// Places dots every step units from start; the loop runs ceil(length / step) times, so the
        /// last dot may fall short of end. For example, length 9 with step 1.8 gives 5 dots, the
        /// last at 7.2. Equal start and end give no dots.
        /// </summary>
        public void PlotLine(WorldCoord start, WorldCoord end, float step)
        {
            WorldCoord stepDifference = end - start;
            stepDifference.Normalize();
            stepDifference *= step;
            float numSteps = (end - start).Length() / step;
            BillboardManager.MeshRebuildLocked = true;

            WorldCoord coord = start;

            for (float i = 0; i < numSteps; ++i)
            {
                // n grows from 0.1 toward 1.1 along the line and is passed as both the fourth and
                // fifth AddBillboard arguments.
                float n = (i / numSteps + 0.1f);
                float terrainHeight = HexMap.GetExactTerrainHeight(coord);
                // The raised height carries into later steps, because coord is advanced from the
                // raised point rather than from the straight line.
                if (coord.y < terrainHeight) coord.y = terrainHeight;
                BillboardManager.AddBillboard(coord + new WorldCoord(0, 0.8f, 0), new Vector3(0, 1, 0), n, n, 1, 1);
                coord += stepDifference;
            }
            BillboardManager.MeshRebuildLocked = false;
            BillboardManager.Refresh(null);
        }

        public void PlotLineForRoute(WorldCoord start, WorldCoord end, float step)
        {
            WorldCoord stepDifference = end - start;
            stepDifference.Normalize();
            stepDifference *= step;
            float numSteps = (end - start).Length() / step;
            BillboardManager.MeshRebuildLocked = true;

            WorldCoord coord = start;

            for (float i = 0; i < numSteps; ++i)
            {
                // Same walk as PlotLine, but n runs from 0.1 toward 2.1 and the dots sit 0.5
                // rather than 0.8 above the path.
                float n = 2 * i / numSteps + 0.1f;
                float terrainHeight = HexMap.GetExactTerrainHeight(coord);
                if (coord.y < terrainHeight) coord.y = terrainHeight;
                BillboardManager.AddBillboard(coord + new WorldCoord(0, 0.5f, 0), new Vector3(0, 1, 0), n, n, 1, 1);
                coord += stepDifference;
            }
            BillboardManager.MeshRebuildLocked = false;
            BillboardManager.Refresh(null);
        }

        public void PlotRoute(Route r)
        {
            MapCoord? previous = null;
            foreach (MapCoord mapCoord in r.MapCoords)
            {
                // Each map coordinate is shifted by half the hex size in world units, and each
                // segment joins the previous shifted point to this one with 0.8-unit spacing. A
                // route with fewer than two coordinates draws nothing.
                var nextCoord = (WorldCoord) mapCoord + WorldCoord.GetHexSizeInWorldCoord()*0.5f;
                if (previous.HasValue)
                {
                    var start = (WorldCoord) previous.Value + WorldCoord.GetHexSizeInWorldCoord()*0.5f;
                    PlotLineForRoute(start, nextCoord, 0.8f);
                }
                previous = mapCoord;
            }
        }

        public void PlotParabola(WorldCoord start, WorldCoord end)
        {
            float step = 1f;
            WorldCoord stepDifference = end - start;
            stepDifference.Normalize();
            stepDifference *= step;
            float length = (end - start).Length();
            float numSteps = length/step;
            // The arc peak is half the distance between the points, capped at 20.
            float max = Math.Min(20f, length/2);
            BillboardManager.MeshRebuildLocked = true;

            WorldCoord coord = start;

            for (float i = 0; i < numSteps; ++i)
            {
                float n = (i/numSteps + 0.1f);
                // theta runs from -1 at the first dot to near +1 at the last, so height =
                // max·(1−theta²) is 0 at the ends and max midway. For example, length 10 gives max
                // 5 and height 5 at i = 5. Unlike PlotLine, the arc ignores terrain height.
                float theta = (i - numSteps/2)/(numSteps/2);
                float height = max - max*theta*theta;
                BillboardManager.AddBillboard(coord + new WorldCoord(0, 0.5f + height, 0), new Vector3(0, 1, 0), n, n,
                                              1, 1);
                coord += stepDifference;
            }
            BillboardManager.MeshRebuildLocked = false;
            BillboardManager.Refresh(null);
        }

        public void Draw(GameTime gameTime, GraphicsDevice device, SpriteBatch spriteBatch)
        {
            BillboardManager.Draw(gameTime);
        }

        #endregion
    }
}
