/*
 * Draws the 3D models for hex map properties from a cached list that is rebuilt only after the map
 * reports a property change or Clear is called. The constructor subscribes to the map's clearing
 * and modifying events, which only set a dirty flag, and the next Draw rebuilds the cache before
 * drawing. Visibility to the active player is checked every frame rather than cached, so changing
 * player or team needs no rebuild.
 */
using System.Collections.Generic;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Models3d;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ViewSpace.Drawers
{
    public class MapDrawer : DrawerBase
    {
        /// <summary>
        /// Cache of model, property and world matrix for each drawable property, filled by
        /// BuildModelListForMap.
        /// </summary>
        private readonly List<ModelInfo> ModelList = new List<ModelInfo>();
        protected Model HexSelectorModel;
        protected Model HexTargetModel;
        /// <summary>
        /// Starts true so the first Draw builds the cache.
        /// </summary>
        private bool IsMapDirty = true;

        public MapDrawer(Context context)
        {
            Context = context;
            HexMap.ClearingPropertyHandler += HexMapOnClearingPropertyHandler;
            HexMap.ModifyingPropertyHandler += HexMapOnModifyingPropertyHandler;
        }

        /// <summary>
        /// Forces a rebuild on the next Draw; the dirty flag does not track which map is passed to
        /// Draw, so switching to another map needs this call.
        /// </summary>
        public void Clear()
        {
            IsMapDirty = true;
        }

        private void HexMapOnModifyingPropertyHandler(
            MapCoord coord, HexProperty prop, HexProperty.Types type, PlayerName? playerViewLimitation, TeamName? teamViewLimitation)
        {
            IsMapDirty = true;
        }

        private void HexMapOnClearingPropertyHandler(MapCoord coord, IHexMap map)
        {
            IsMapDirty = true;
        }

        public void Initialize()
        {
        }

        public void LoadContent(ContentManager content, ModelManager modelManager)
        {
            HexSelectorModel = (Model) modelManager.AddModel(content, "Models\\FrameworkModels\\", "HexSelector");
            HexTargetModel = (Model) modelManager.AddModel(content, "Models\\FrameworkModels\\", "HexTargetor");
        }

        /// <summary>
        /// Selection markers are drawn first and only when requested; map models then come from the
        /// cache, with hidden properties skipped unless there is no active player.
        /// </summary>
        public void Draw(HexMap map, GameTime gameTime, Matrix worldMatrix, QuakeCamera fpsCam, bool drawSelections)
        {
            if (drawSelections)
            {
                foreach (MapSelect select in map.MapSelectList)
                {
                    select.Draw(fpsCam);
                }
            }

            if (IsMapDirty)
            {
                BuildModelListForMap(map);
            }

            foreach (ModelInfo entry in ModelList)
            {
                Model modelToDraw = entry.Model;
                MapTileAndOneProperty mapTileAndOneProperty = entry.MapTileAndOneProperty;
                Matrix worldMatrixToUse = entry.WorldMatrix;

                if (null != modelToDraw)
                {
                    if (Context.ActivePlayer == null || mapTileAndOneProperty.OneProperty.IsVisibleTo(Context.ActivePlayer.Name, Context.ActiveTeam))
                    {
                        // Bone transforms are recomputed per entry each frame, and each mesh's
                        // world matrix is its bone transform followed by the entry's hex world
                        // matrix.
                        Matrix[] transforms = new Matrix[modelToDraw.Bones.Count];
                        modelToDraw.CopyAbsoluteBoneTransformsTo(transforms);

                        foreach (ModelMesh mesh in modelToDraw.Meshes)
                        {
                            foreach (BasicEffect effect in mesh.Effects)
                            {
                                effect.EnableDefaultLighting();
                                effect.World = transforms[mesh.ParentBone.Index] * worldMatrixToUse;
                                effect.View = fpsCam.ViewMatrix;
                                effect.Projection = fpsCam.ProjectionMatrix;
                            }
                            mesh.Draw();
                        }
                    }
                }
            }
        }

        private void BuildModelListForMap(IHexMap map)
        {
            ModelList.Clear();
            foreach (MapCoord mapCoord in map.PropertyCoordList)
            {
                foreach (MapTileAndOneProperty mapTileAndOneProperty in map.GetProp(mapCoord).ToIMapTilesAndOneProperty())
                {
                    Model modelToDraw = mapTileAndOneProperty.MapTile.GetModelForThisTile();

                    Matrix? worldMatrixToUse = map.Measure.CalcWorldMatrixForThingOnHex(mapCoord);

                    // An entry is kept only with both a model and a world matrix for its hex;
                    // others stay out until the next rebuild.
                    if ((modelToDraw != null) && worldMatrixToUse.HasValue)
                    {
                        ModelList.Add(new ModelInfo(modelToDraw, mapTileAndOneProperty, worldMatrixToUse.Value));
                    }
                }
            }

            // Cleared only after the whole list is rebuilt; an exception mid-build leaves the flag
            // set, so the next Draw retries.
            IsMapDirty = false;
        }

        private class ModelInfo
        {
            public readonly Model Model;
            public readonly MapTileAndOneProperty MapTileAndOneProperty;
            public readonly Matrix WorldMatrix;
            public ModelInfo(Model model, MapTileAndOneProperty mapTileAndOneProperty, Matrix worldMatrix)
            {
                Model = model;
                MapTileAndOneProperty = mapTileAndOneProperty;
                WorldMatrix = worldMatrix;
            }
        }

    }
}
