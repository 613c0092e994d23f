/*
 * Holds the ribbon meshes built over the terrain, draws them, and removes shrub billboards that
 * lie close to them. Each added ribbon is kept twice: as RibbonData, which is serialized, and as a
 * built Ribbon, which, like Terrain, is not.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Billboards;

namespace ZalteVan.DORVADEX._3DConstruction
{
    [Serializable]
    public class RibbonManager
    {
        [NonSerialized]
        readonly Terrain Terrain;
        
        readonly List<RibbonData> DataList = new List<RibbonData>();
        
        [NonSerialized]
        readonly List<Ribbon> List = new List<Ribbon>();
        
        public RibbonManager(Terrain terrain)
        {
            this.Terrain = terrain;
        }

        public void Clear()
        {
            this.DataList.Clear();
            this.List.Clear();
        }

        public List<Vector3> AddRibbon(GraphicsDeviceManager gdm, ContentManager content, RibbonData data)
        {
            // Data with fewer than four points is rejected: null is returned and neither list
            // changes.
            if (data.List.Count < 4)
                return null;
            Ribbon ribbon = new Ribbon(this.Terrain, gdm, content, data);
            this.List.Add(ribbon);
            this.DataList.Add(data);
            // The caller receives the built ribbon's extended track points.
            return ribbon.ExtendedTrackPoints;
        }

        public void RebuildRibbons()
        {
        }

        public void Draw(GraphicsDevice device, GameTime gameTime, QuakeCamera fpsCam, Vector3 skyLightDirection)
        {
            foreach (Ribbon r in this.List)
            {
                r.Draw(device, gameTime, fpsCam, skyLightDirection);
            }
        }

        public void StrikeShrubsNearRibbons(BillboardManagerManager bmm)
        {
            // Distance in world units within which a shrub counts as near a ribbon.
            const float Radius = 0.75f;
            foreach (Ribbon r in this.List)
            {
                foreach (WorldCoord wc in r)
                {
                    // Copied into a local so that each lambda captures this iteration's point.
                    WorldCoord wcCopy = wc;
                    // Only billboard managers whose options mark them as shrubs are searched; any
                    // of their billboards within Radius of any ribbon point is removed.
                    bmm.Remove(
                        (BillboardManager bb) => bb.BillboardOptions.IsShrub, 
                        (BillboardLocation x) => ((WorldCoord)x.Position - wcCopy).Length() <= Radius);
                }
            }
        }
    }
}
