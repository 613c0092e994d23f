/*
 * Scenery type bound to one instanced model, loaded by file name through the ContentManager. Draw
 * forwards the per-instance transform arrays, the camera's view and projection matrices, the light
 * direction and SwayAmplitude to Model.DrawInstances. The prototype Clone is a MemberwiseClone, so
 * copies share the same Model object and keep their own copy of SwayAmplitude.
 */
using System;
using ZalteVan.ViewSpace.Instancing;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.DORVADEX.Patterns.IPrototype;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace ZalteVan.ViewSpace.Scenery
{
    [Serializable]
    public class InstancedScenery : IPrototype<InstancedScenery>
    {
        public string FileName;

        public InstancedScenery(ContentManager content, string fileName)
        {
            FileName = fileName;
            Model = content.Load<InstancedModel>(FileName);
            // 0.09817477 is pi/32 radians, which is about 5.6 degrees.
            SwayAmplitude = 0.09817477f; // ~ 5 degrees as default
        }

        public float SwayAmplitude { get; set; }
        public InstancedModel Model { get; set; }

        public void Draw(
            InstancedSceneryWorldMatrixTintSway[] worldMatrixPlusArray,
            Matrix[] worldMatrixArray,
            GameTime gameTime, 
            QuakeCamera fpsCam,
            Vector3 lightDir)
        {

            // Nothing is drawn when the model failed to load or there are no instances.
            if (Model == null || worldMatrixPlusArray == null)
                return;

            Model.DrawInstances(
                gameTime,
                worldMatrixPlusArray,
                worldMatrixArray,
                fpsCam.ViewMatrix, 
                fpsCam.ProjectionMatrix,
                lightDir,
                SwayAmplitude);
        }

        InstancedScenery IPrototype<InstancedScenery>.Clone()
        {
            return MemberwiseClone() as InstancedScenery;
        }
    }
}
