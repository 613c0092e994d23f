/*
 * Keeps per-instance scenery data for one instanced model and turns each placement into a world
 * transform and a tint/sway vector for drawing. It places instances through IPlacer and removes
 * them by predicate or distance.
 */
using System;
using System.Collections.Generic;
using ZalteVan.Application;
using ZalteVan.Controllers;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ViewSpace.Instancing;
using Microsoft.Xna.Framework;

namespace ZalteVan.ViewSpace.Scenery
{
    [Serializable]
    public class InstancedSceneryManager : IPlacer
    {
        public InstancedScenery InstancedScenery { get; set; }
        public string Name { get { return InstancedScenery.FileName; } }
        /// <summary>
        /// ParameterList, InfoList and WorldMatrixList stay index-aligned; every add and removal
        /// touches all three.
        /// </summary>
        private readonly List<InstancedSceneryWorldMatrixTintSway> InfoList;
        /// <summary>
        /// Array copies handed to the drawer, rebuilt after each add and removal; Clear sets them
        /// to null until the next add or removal.
        /// </summary>
        private InstancedSceneryWorldMatrixTintSway[] InfoArray;
        private List<Matrix> WorldMatrixList;
        private Matrix[] WorldMatrixArray;
        public List<InstanceParameters> ParameterList { get; set; }

        public InstancedSceneryManager(global::ZalteVan.Application.ZalteVan zalteVan, InstancedScenery instancedScenery)
        {
            this.ZalteVan = zalteVan;
            this.InstancedScenery = instancedScenery;
            InfoList = new List<InstancedSceneryWorldMatrixTintSway>();
            WorldMatrixList = new List<Matrix>();
            ParameterList = new List<InstanceParameters>();
        }
        /// <summary>
        /// Not serialized, so after deserialization this reference is null.
        /// </summary>
        [NonSerialized] protected global::ZalteVan.Application.ZalteVan ZalteVan;
        public int Count {get {return InfoList.Count;}}
        public void Clear()
        {
            ParameterList.Clear();
            InfoList.Clear();
            InfoArray = null;
            // Matrix list is replaced while the other lists are emptied in place; either way all
            // three end up empty.
            WorldMatrixList = new List<Matrix>();
            WorldMatrixArray = null;
        }

        public void AddInstances(List<InstanceParameters> list)
        {
            foreach (InstanceParameters ip in list)
            {
                AddInstance(ip.WorldCoord, ip.Rotation, ip.Scale, ip.TintRed, ip.TintGreen, ip.TintBlue, ip.AngleOffset, ip.MapViewAssociation);
            }
        }
        public void AddInstance(WorldCoord worldCoord, float rotation, float scale, float tintRed, float tintGreen, float tintBlue, float angleOffset, MapViewAssociation assoc)
        {
            ParameterList.Add(new InstanceParameters(worldCoord, rotation, scale, tintRed, tintGreen, tintBlue, angleOffset, assoc));
            // Scale, then rotation about Y, then translation, so the model is sized and turned at
            // the origin before being moved into place.
            Matrix world = Matrix.CreateScale(scale);
            world *= Matrix.CreateRotationY(rotation);
            world *= Matrix.CreateTranslation((Vector3)worldCoord);

            InstancedSceneryWorldMatrixTintSway info = new InstancedSceneryWorldMatrixTintSway
                                                           {
                                                               InstanceTransform = world,
                                                               TintSway = new Vector4(tintRed, tintGreen, tintBlue, angleOffset),
                                                           };
            InfoList.Add(info);
            // Arrays are rebuilt on every add, so AddInstances over n items copies the lists n
            // times.
            InfoArray = InfoList.ToArray();

            WorldMatrixList.Add(world);
            WorldMatrixArray = WorldMatrixList.ToArray();
        }

        public void AddInstance(WorldCoord worldCoord, MapViewAssociation assoc)
        {
            // Defaults: no rotation, unit scale, white tint, no sway offset.
            AddInstance(worldCoord, 0, 1, 1, 1, 1, 0, assoc);
        }

        public void ClearInstancesNear(WorldCoord worldCoord, float cullDist)
        {
            // Strictly closer than cullDist is removed; an instance exactly at that distance
            // stays.
            Remove(x => (x.WorldCoord - worldCoord).Length() < cullDist);
        }

        public int Remove(Predicate<InstanceParameters> criterion)
        {
            List<int> remove = new List<int>();
            // Indices are gathered from highest to lowest so each RemoveAt leaves the indices
            // still to be removed in place.
            for (int i = ParameterList.Count - 1; i >= 0; --i)
            {
                if (criterion(ParameterList[i])) remove.Add(i);
            }
            foreach (int i in remove)
            {
                ParameterList.RemoveAt(i);
                InfoList.RemoveAt(i);
                WorldMatrixList.RemoveAt(i);
            }
            InfoArray = InfoList.ToArray();
            WorldMatrixArray = WorldMatrixList.ToArray();
            // Returns how many instances were removed; zero still rebuilds the arrays.
            return remove.Count;
        }

        public void Draw(GameTime gameTime, Cameras.QuakeCamera fpsCam, Vector3 lightDir)
        {
            InstancedScenery.Draw(InfoArray, WorldMatrixArray, gameTime, fpsCam, lightDir);
        }

        public void SetSwayAmplitude(float sa)
        {
            // Sets sway on the shared InstancedScenery, so it affects every manager using that
            // scenery.
            InstancedScenery.SwayAmplitude = sa;
        }

        public void Place(Vector3 location)
        {
            WorldCoord worldCoord = new WorldCoord(location.X, location.Y, location.Z);
            // Places with default parameters and an empty association with no coordinate, tile or
            // property.
            AddInstance(worldCoord, new MapViewAssociation());
        }

        public void Place(Vector3 location, MapViewAssociation assoc)
        {
            AddInstance(new WorldCoord(location.X, location.Y, location.Z), assoc);
        }

        /// <summary>
        /// Lock, Unlock and both Rebuild overloads do nothing here.
        /// </summary>
        public void Lock()
        {
        }

        public void Unlock()
        {
        }

        public void Rebuild()
        {
        }

        public void Rebuild(LineOfSight los)
        {
        }

        /// <summary>
        /// Stored inputs for one instance, kept so removal predicates can test position and
        /// association.
        /// </summary>
        [Serializable]
        public class InstanceParameters
        {
            public WorldCoord WorldCoord;
            public float Rotation;
            public float Scale;
            public float TintRed;
            public float TintGreen;
            public float TintBlue;
            public float AngleOffset;
            public MapViewAssociation MapViewAssociation;

            public InstanceParameters(WorldCoord worldCoord, float rotation, float scale, float tintRed, float tintGreen, 
                float tintBlue, float angleOffset, MapViewAssociation mapViewAssociation)
            {
                WorldCoord = worldCoord;
                Rotation = rotation;
                Scale = scale;
                TintRed = tintRed;
                TintGreen = tintGreen;
                TintBlue = tintBlue;
                AngleOffset = angleOffset;
                MapViewAssociation = mapViewAssociation;
            }
        }
    }
}
