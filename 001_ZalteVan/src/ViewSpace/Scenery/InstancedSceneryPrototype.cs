using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Content;

namespace ZalteVan.ViewSpace.Scenery {
    /// <summary>
    /// Holds the scenery model prototypes in one shared static list.
    /// </summary>
    public static class InstancedSceneryPrototype {
        public static List<InstancedScenery> Prototypes;

        static InstancedSceneryPrototype() {
            Prototypes = new List<InstancedScenery>();
        }

        public static void LoadContent(ContentManager content) {
            // The folder is resolved against the current working directory.
            DirectoryInfo m_directory = new DirectoryInfo("Content\\Models\\SceneryModels\\");
            FileInfo[] list = m_directory.GetFiles();

            InstancedScenery prototype;
            foreach (var file in list)
            {
                // Only files whose name contains "Better" are loaded. The asset name keeps the
                // file extension. Calling LoadContent again appends duplicates.
                if (file.Name.Contains("Better"))
                {
                    prototype = new InstancedScenery(content, "Models\\SceneryModels\\" + file.Name);
                    Prototypes.Add(prototype);
                }
            }
        }

        public static int Count {
            get { return Prototypes.Count; }
        }

    }
}
