/*
 * Holds a static list of Scenery prototypes. LoadContent scans Content\Models\SceneryModels and
 * its immediate subfolders, one level deep, for files whose names contain "_Scenery.xnb". It
 * registers each such model with the model manager and adds a prototype named after the file.
 * FindScenery looks up a prototype by name, ignoring extensions.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using ZalteVan.ModelSpace.Map.Coordinates;
using Microsoft.Xna.Framework.Content;
using ZalteVan.ViewSpace.Models3d;

#endregion

namespace ZalteVan.ViewSpace.Scenery
{
    [Localizable(false)]
    public static class SceneryPrototype
    {
        #region Constructors

        static SceneryPrototype()
        {
            Prototypes = new List<Scenery>();
        }

        #endregion

        #region Properties

        public static List<Scenery> Prototypes;

        #endregion

        #region Operations

        public static void LoadContent(ContentManager content, ModelManager modelManager)
        {
            // The path is relative to the process's current directory; if the folder is missing,
            // DirectoryInfo.GetFiles throws.
            String startPath = "Content\\Models\\SceneryModels\\";
            var di = new DirectoryInfo(startPath);
            FileInfo[] rgFiles = di.GetFiles();
            DirectoryInfo[] rgSubDirs = di.GetDirectories();
            foreach (FileInfo fi in rgFiles)
            {
                if (fi.Name.Contains("_Scenery.xnb"))
                    AddFile("", fi, modelManager, content);
            }
            foreach (DirectoryInfo subDir in rgSubDirs)
            {
                FileInfo[] subDirFiles = subDir.GetFiles();
                foreach (FileInfo fi in subDirFiles)
                {
                    if (fi.Name.Contains("_Scenery.xnb"))
                        AddFile(subDir.Name, fi, modelManager, content);
                }
            }
        }

        private static void AddFile(String subdirName, FileInfo file, ModelManager modelManager,
                                    ContentManager content)
        {
            // The content path omits the leading Content folder used by the directory scan, and
            // the file name keeps its .xnb extension.
            modelManager.AddModel(content, Path.Combine("Models\\SceneryModels\\", subdirName), file.Name);
            var model = new Scenery(file.Name, new WorldCoord(), modelManager);
            // Prototypes is never cleared here, so a second LoadContent adds duplicates, and
            // FindScenery returns the earlier one.
            Prototypes.Add(model);
        }

        /// <summary>
        /// The setter discards any assigned value.
        /// </summary>
        public static int Count { get { return Prototypes.Count; } set { } }

        public static Scenery FindScenery(String modelName)
        {
            foreach (Scenery model in Prototypes)
            {
                // Extensions are stripped on both sides, so a request for "Oak_Scenery" matches a
                // prototype named "Oak_Scenery.xnb"; the first match wins and a miss gives null.
                if (Path.GetFileNameWithoutExtension(model.ModelName) == Path.GetFileNameWithoutExtension(modelName))
                    return model;
            }
            return null;
        }

        #endregion
    }
}
