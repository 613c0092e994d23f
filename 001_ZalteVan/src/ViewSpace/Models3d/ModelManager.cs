/*
 * Loads 3D models through the content pipeline, caches them in one list and adjusts them by tags
 * in the asset name. AddModel tries a plain Model first and falls back to a SkinnedModel. It then
 * applies lighting for "TNSD" names and scaling for "Resize" names before storing the result. A
 * second request for a static model's name returns the cached one, while skinned models are loaded
 * afresh each time and are the only ones Clear drops. AutoScale uses GetBoundingBoxFromModel and
 * the triangle arrays in mesh tags to size a model and stand it on y = 0.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using ZalteVan.Properties;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Text.RegularExpressions;
using TrianglePipeline;
using XNAnimation;

#endregion

namespace ZalteVan.ViewSpace.Models3d
{
    [Localizable(false)]
    public class ModelManager
    {
        /// <summary>
        /// Every model loaded so far, in load order; AddModel appends to it, duplicates included
        /// for skinned models, and FindModel and ListWithPrefix search it.
        /// </summary>
        readonly List<SuperModel> ModelList;

        public ModelManager()
        {
            this.ModelList = new List<SuperModel>();
        }

        public void Clear()
        {
            // Removes only skinned models, so static models stay cached across a clear and later
            // AddModel calls for them skip loading.
            this.ModelList.RemoveAll(NeedMultipleCopies);
        }

        public SuperModel AddModel(ContentManager content, string path, string name)  // "Objects\\Helms\\", "DesertHelm"
        {
            // Both casings of the extension are stripped for the load path, but the cache lookup
            // below and the static model's stored name use the name exactly as given.
            string noDotXNB = name.Replace(".xnb", "");
            noDotXNB = noDotXNB.Replace(".XNB", "");

            SuperModel normalModel;
            SuperModel existingModel = this.ModelList.Find(x => x.Name == name);

            // Skinned models fail this test, so every request for one goes on to load and store a
            // new instance.
            if (existingModel != null && !NeedMultipleCopies(existingModel))
                return existingModel;

            Model model;
            SkinnedModel skinnedModel;
            try
            {
                model = content.Load<Model>(Path.Combine(path, noDotXNB));  // "Objects\\Helms\\DesertHelm"
                normalModel = new SuperModel(name, model);
            }
            catch (ContentLoadException)
            {
                // A ContentLoadException from the Model load is taken as a sign of another asset
                // type, so the same path is retried as a SkinnedModel, which is stored under the
                // name without extension.
                try
                {
                    skinnedModel = content.Load<SkinnedModel>(Path.Combine(path, noDotXNB));
                    normalModel = new SuperModel(noDotXNB, skinnedModel);
                }
                catch (ContentLoadException)
                {
                    // When neither type loads, the user sees a message and null is returned, so
                    // callers must handle a null model.
                    MessageBox.Show(string.Format(Resources.ModelManager_AddModel_Model__0__could_not_be_loaded_, path + name));
                    return null;
                }
            }

            if (noDotXNB.Contains("TNSD"))
            {
                Vector4 lightColor = new Vector4(1.0f, 1.00f, 1.0f, 1.0f);
                Vector4 lightColor2 = new Vector4(0.20f, 0.20f, 0.20f, 1);
                // Every effect on every mesh must expose these four parameters.
                foreach (ModelMesh mesh in ((Model)normalModel).Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        effect.Parameters["LightColor"].SetValue(lightColor);
                        effect.Parameters["AmbientLightColor"].SetValue(lightColor2);
                        effect.Parameters["Shininess"].SetValue(0.3f);
                        effect.Parameters["SpecularPower"].SetValue(4f);
                    }
                }
            }

            // Tags are tested from most to least specific because every tag contains "Resize";
            // moving the plain "Resize" check up would shadow all the others.
            if (name.Contains("ResizeTo"))
            {
                string trimmedName = name.Trim();
                // Takes the number that directly follows the tag: "TankResizeTo3.5" gives 3.5,
                // and "T34ResizeTo2" gives 2.
                Match matchNumInString = Regex.Match(trimmedName, @"ResizeTo([-+]?[0-9]*\.?[0-9]+)");
                if (matchNumInString.Groups[1].Value != "")
                {
                    // en-US parsing keeps "." as the decimal point whatever the machine's regional
                    // settings are.
                    var numFormat = new CultureInfo("en-US");
                    float size = (float)Convert.ToDecimal(matchNumInString.Groups[1].Value, numFormat);
                    normalModel.ModelTransforms = AutoScale((Model)normalModel, size);
                }
                else
                {
                    MessageBox.Show(@"ResizeTo tag has invalid numerical argument for model " + name);
                }
            }
            else if (name.Contains("ResizeTiny"))
            {
                // Target diagonal lengths: Tiny 0.75, Small 2, Large 7.5 and plain Resize 4 model
                // units.
                normalModel.ModelTransforms = AutoScale((Model)normalModel, (3.0f / 4.0f));
            }
            else if (name.Contains("ResizeSmall"))
            {
                normalModel.ModelTransforms = AutoScale((Model)normalModel, (2.0f / 1.0f));
            }
            else if (name.Contains("ResizeLarge"))
            {
                normalModel.ModelTransforms = AutoScale((Model)normalModel, 15.0f / 2.0f);
            }
            else if (name.Contains("Resize"))
            {
                normalModel.ModelTransforms = AutoScale((Model)normalModel, 4.0f);
            }

            this.ModelList.Add(normalModel);
            return normalModel;
        }

        private static bool NeedMultipleCopies(SuperModel model)
        {
            return model.AsSkinnedModel() != null;
        }

        /// <summary>
        /// Rescales the model so its bounding-box diagonal equals requestedSize, then shifts it so
        /// its lowest triangle point sits at y = 0, and returns the resulting absolute bone
        /// transforms. For a diagonal of 8 and a requested size of 4 the scale is 0.5; with a
        /// lowest point at y = -2 the model is then raised by 1. It changes Root.Transform on the
        /// passed Model itself.
        /// </summary>
        static Matrix[] AutoScale(Model model, float requestedSize)
        {
            BoundingBox boundingBox = GetBoundingBoxFromModel(model);
            float currentSize = (boundingBox.Max - boundingBox.Min).Length();
            // Determine correct scale
            float scale = requestedSize / currentSize;

            // Apply correct scale to model
            model.Root.Transform *= Matrix.CreateScale(scale);

            //The models we are using have their origin in the very center of the model. This is ideal for rotation since the model won't go to another place when it is rotated(in many cameras the origin is in the center of the camera and rotation moves the model to crazy places). 
            //However, in our unit handling we want our camera to move the model. Thus, it is necessary to set the origin to the bottom-center of the model.
            float min = float.MaxValue;
            // The lowest point comes from the unscaled Triangle arrays in mesh tags, which is why
            // the shift is multiplied by scale; meshes with any other tag are skipped.
            foreach (ModelMesh mesh in model.Meshes)
                if (mesh.Tag is Triangle[])
                {
                    var tris = mesh.Tag as Triangle[];
                    foreach (var tri in tris)
                    {
                        min = Math.Min(min, tri.P0.Y);
                        min = Math.Min(min, tri.P1.Y);
                        min = Math.Min(min, tri.P2.Y);
                    }
                }

            // min keeps its starting value only when no mesh carries triangles, and the model is
            // then scaled but not shifted.
            if (min < float.MaxValue)
            {
                // Apply to model
                model.Root.Transform *= Matrix.CreateTranslation(0, -min * scale, 0);
            }

            // Set bone transforms
            Matrix[] transforms = new Matrix[model.Bones.Count];
            // Absolute transforms fold each bone's chain up to the rescaled root, so drawing with
            // them applies the new scale and offset.
            model.CopyAbsoluteBoneTransformsTo(transforms);
            return transforms;
        }

        /// <summary>
        /// Builds an axis-aligned box from every vertex of every mesh, placed by the mesh's parent
        /// bone transform and then by the root transform. Each vertex buffer is read as
        /// VertexPositionNormalTexture, with the count taken as buffer bytes divided by that
        /// struct's size, which assumes every mesh uses that layout. Merging starts from a default
        /// box at the origin, so the result always contains the origin.
        /// </summary>
        public static BoundingBox GetBoundingBoxFromModel(Model model)
        {
            BoundingBox result = new BoundingBox();

            // Merge all the model's built in bounding boxes     
            foreach (ModelMesh mesh in model.Meshes)
            {
                // Get model data
                VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[mesh.VertexBuffer.SizeInBytes / VertexPositionNormalTexture.SizeInBytes];
                mesh.VertexBuffer.GetData<VertexPositionNormalTexture>(vertices);

                // Transform vertices to model space
                Vector3[] allVertices = new Vector3[vertices.Length];
                for (int i = 0; i < allVertices.Length; i++)
                {
                    allVertices[i] = Vector3.Transform(Vector3.Transform(vertices[i].Position, mesh.ParentBone.Transform), model.Root.Transform);
                }

                // Create boundingbox of current mesh
                result = BoundingBox.CreateMerged(result, BoundingBox.CreateFromPoints(allVertices));
            }

            return result;
        }

        public SuperModel FindModel(string name)
        {
            // Exact, case-sensitive match; the first model loaded under that name wins, and null
            // means no model has that name.
            for (int i = 0; i < ModelList.Count; i++)
            {
                if (ModelList[i].Name == name)
                {
                    return ModelList[i];
                }
            }
            return null;
        }

        public List<string> ListWithPrefix(string prefix)
        {
            List<string> result = new List<string>();
            // Names come back in load order, and a skinned model loaded twice appears twice.
            foreach (SuperModel s in ModelList)
                if (s.Name.StartsWith(prefix))
                    result.Add(s.Name);
            return result;
        }
    }
}
