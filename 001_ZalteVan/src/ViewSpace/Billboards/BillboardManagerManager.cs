/*
 * Keeps the list of billboard managers and fans each operation out to every manager in it:
 * loading, update, drawing, refresh, locking, clearing and removal. Managers enter the list only
 * through the private Add, which is called by the two factory methods and by the copy method, so
 * every manager this container creates is tracked. LoadContent scans the scenery folder and pairs
 * each texture with its normal map before handing it to LoadManagerFromFile. Callers should load
 * content before Update and Draw, since those only iterate over managers that are already in the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using ZalteVan.ModelSpace.Map;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ViewSpace.Billboards
{
    [Serializable]
    [Localizable(false)]
    public class BillboardManagerManager
    {
        /// <summary>
        /// Marked NonSerialized, so after deserialization this field is null and the loading
        /// methods and the state-setting Draw cannot reach the graphics service through it.
        /// </summary>
        [NonSerialized] private readonly Game ZalteVan;
        private readonly List<BillboardManager> m_List = new List<BillboardManager>();

        public BillboardManagerManager(Game game)
        {
            ZalteVan = game;
        }

        /// <summary>
        /// The copy shares this instance's Game and holds one copy of each manager, in the same
        /// order, so indexes still line up with the source.
        /// </summary>
        public BillboardManagerManager MakeCopyWithOnlyUnassociatedItems()
        {
            BillboardManagerManager copy = new BillboardManagerManager(ZalteVan);
            foreach (BillboardManager manager in m_List)
            {
                BillboardManager b = manager.MakeCopyWithOnlyUnassociatedBillboards();
                copy.Add(b);
            }
            return copy;
        }

        /// <summary>
        /// Callers get a read-only wrapper, so adding or removing managers from outside must go
        /// through this class's methods.
        /// </summary>
        public ReadOnlyCollection<BillboardManager> List
        {
            get { return m_List.AsReadOnly(); }
        }

        /// <summary>
        /// Empties every manager but keeps the managers themselves in the list; RemoveTextManagers
        /// is the method that actually drops entries.
        /// </summary>
        public void Clear()
        {
            foreach (BillboardManager manager in m_List)
                manager.Clear();
        }

        public int Count()
        {
            return List.Count;
        }

        public BillboardManager this[int index]
        {
            get { return List[index]; }
        }

        /// <summary>
        /// A public GetEnumerator is enough for foreach to work over this class even though it
        /// implements no enumerable interface.
        /// </summary>
        public IEnumerator<BillboardManager> GetEnumerator()
        {
            return List.GetEnumerator();
        }

        public IEnumerable<BillboardManager> GetEnumerable()
        {
            return List;
        }

        /// <summary>
        /// NOTE: Should really only be used internally,
        /// so BillboardManagerManager always know about a new BBMgr.
        /// </summary>
        /// <param name="b"></param>
        private void Add(BillboardManager b)
        {
            m_List.Add(b);
        }

        /// <summary>
        /// Compares with exact string equality and returns the first match, or null if no manager
        /// has that TextureFilename.
        /// </summary>
        public BillboardManager Find(string name)
        {
            foreach (BillboardManager manager in m_List)
                if (manager.TextureFilename == name)
                    return manager;
            return null;
        }

        /// <summary>
        /// Returns the total number of billboards removed from all managers. Only managers that
        /// lost at least one billboard are refreshed, with no line of sight passed in.
        /// </summary>
        public int Remove(Vector3 worldCoord, float radius)
        {
            int totalRemoved = 0;
            foreach (BillboardManager manager in m_List)
            {
                int newRemoved = manager.Remove(worldCoord, radius);
                totalRemoved += newRemoved;
                if (newRemoved > 0)
                    manager.Refresh(null);
            }

            return totalRemoved;
        }

        /// <summary>
        /// Unlike the radius overload, this sums the counts without calling Refresh on any manager.
        /// </summary>
        public int Remove(Predicate<BillboardLocation> criterion)
        {
            return m_List.Sum(manager => manager.Remove(criterion));
        }

        /// <summary>
        /// Tests the location criterion only inside managers that pass bbCriterion.
        /// </summary>
        public int Remove(
            Predicate<BillboardManager> bbCriterion,
            Predicate<BillboardLocation> locationCriterion)
        {
            return
                m_List.Where(bb => bbCriterion(bb)).Sum(
                    bb => bb.Remove(locationCriterion));
        }

        public void LockAll(bool meshLock)
        {
            foreach (BillboardManager manager in m_List)
                manager.MeshRebuildLocked = meshLock;
        }

        public void RefreshAll()
        {
            RefreshAll(null);
        }

        public void RefreshAll(LineOfSight los)
        {
            foreach (BillboardManager manager in m_List)
                manager.Refresh(los);
        }

        public void Clear(Predicate<BillboardManager> criterion)
        {
            foreach (BillboardManager manager in m_List)
                if (criterion(manager))
                    manager.Clear();
        }

        public void Clear(Predicate<BillboardOptions> criterion)
        {
            foreach (BillboardManager manager in m_List)
                if (criterion(manager.BillboardOptions))
                    manager.Clear();
        }

        /// <summary>
        /// The folder path is relative, so it resolves against the current working directory, and
        /// GetFiles throws if the folder is missing. Normal maps, xml files and Thumbs.db are
        /// skipped as primary textures, and every other file becomes a manager.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo("Data\\Billboards\\Scenery\\");
            FileInfo[] fileInfos = directoryInfo.GetFiles();
            foreach (FileInfo info in fileInfos)
            {
                if (!info.Name.Contains("_normal") && !info.Name.Contains("_Normal") && !info.Name.Contains(".xml") && info.Name != "Thumbs.db")
                {
                    // Both extensions are stripped to get the base name, so "Tree.png" becomes
                    // "Tree", and "Tree_normal.png" then matches the StartsWith test below.
                    string filename = info.Name.Replace(".png", "");
                    filename = filename.Replace(".dds", "");
                    string normalFileName = null;
                    // Every file is scanned with no break, so if several normal maps share the
                    // prefix, the last one in directory order wins.
                    foreach (FileInfo fi in fileInfos)
                    {
                        if (fi.Name.Contains("_normal") || fi.Name.Contains("_Normal"))
                        {
                            if (fi.Name.StartsWith(filename + "_normal") || fi.Name.StartsWith(filename + "_Normal"))
                            {
                                normalFileName = fi.Name;
                            }
                        }
                    }


                    // When no normal map is found, null is passed as the normal file name.
                    LoadManagerFromFile(content, "Data\\Billboards\\Scenery\\" + info.Name, normalFileName == null ? null : "Data\\Billboards\\Scenery\\" + normalFileName);
                }

            }
        }

        /// <summary>
        /// Load billboard data from a texture file.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="filename"></param>
        /// <param name="normalFileName"></param>
        /// <returns></returns>
        public BillboardManager LoadManagerFromFile(ContentManager content, string filename, string normalFileName)
        {
            // The order matters here: the manager is registered, then initialized with the device
            // from the game services, and only then loads its content.
            BillboardManager manager = new BillboardManager(ZalteVan, filename, normalFileName);
            Add(manager);
            GraphicsDevice graphicsDevice =
                ZalteVan.Services.GetService(typeof (GraphicsDevice))
                as GraphicsDevice;
            manager.Initialize(graphicsDevice, VertexPositionTexture.VertexElements);
            manager.LoadContent(content);

            return manager;
        }

        // Temporarily do this until we have textures for each landscape graphic.
        public BillboardManager AddManagerForText(
            String message, SpriteFont font, Color color, float scale, ContentManager content)
        {
            // The 16 by 2 base size is a placeholder used until the text texture exists, and it is
            // overwritten below.
            BillboardManager manager = new BillboardManager(ZalteVan);
            manager.BillboardOptions.BaseSize.X = 16f;
            manager.BillboardOptions.BaseSize.Y = 2f;
            manager.BillboardOptions.IsCylindrical = true;
            Add(manager);
            GraphicsDevice graphicsDevice =
                ZalteVan.Services.GetService(typeof (GraphicsDevice))
                as GraphicsDevice;
            manager.Initialize(graphicsDevice, VertexPositionTexture.VertexElements);
            manager.CreateBillboardFromText(message, font, color, 6, content);
            // The size follows the rendered text texture. For example, with scale 1 and a 200 by
            // 40 texture, the factor becomes 0.05 and BaseSize becomes 10 by 2.
            scale *= 0.05f;
            manager.BillboardOptions.BaseSize.X = manager.GetTextureSize().X * scale;
            manager.BillboardOptions.BaseSize.Y = manager.GetTextureSize().Y * scale;
            // This flag is what RemoveTextManagers later uses to drop the manager.
            manager.BillboardOptions.IsText = true;
            return manager;
        }

        public void Update(GameTime gameTime, LineOfSight los)
        {
            foreach (BillboardManager manager in m_List)
            {
                manager.Update(gameTime, los);
            }
        }

        public void Draw(GameTime gameTime)
        {
            foreach (BillboardManager manager in m_List)
                manager.Draw(gameTime);
        }

        /// <summary>
        /// Turns on blending with source One and destination InverseSourceAlpha, the
        /// premultiplied-alpha blend, and enables depth testing and writing for every manager's
        /// draw. Afterwards SourceBlend goes back to SourceAlpha and alpha blending is switched
        /// off, while DestinationBlend stays InverseSourceAlpha.
        /// </summary>
        public void Draw(
            GameTime gameTime, Matrix viewMatrix, Matrix projectionMatrix,
            Vector3 cameraPos, Vector3 cameraUpVector)
        {
            GraphicsDevice graphics = ZalteVan.Services.GetService(
                typeof (GraphicsDevice)) as GraphicsDevice;

            graphics.RenderState.AlphaBlendEnable = true;
            graphics.RenderState.SourceBlend = Blend.One;
            graphics.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            graphics.RenderState.DepthBufferWriteEnable = true;
            graphics.RenderState.DepthBufferEnable = true;

            foreach (BillboardManager manager in m_List)
                manager.Draw(gameTime, viewMatrix, projectionMatrix, cameraPos, cameraUpVector);

            graphics.RenderState.SourceBlend = Blend.SourceAlpha;
            graphics.RenderState.DepthBufferEnable = true;

            graphics.RenderState.AlphaBlendEnable = false;
        }

        /// <summary>
        /// The prefix is matched against the file name only, but the full stored TextureFilename is
        /// returned. For example, "Data\\Billboards\\Scenery\\Tree.png" matches "Tr". Managers with
        /// no TextureFilename, such as text managers, are skipped.
        /// </summary>
        public List<String> ListWithPrefix(String bbPrefix)
        {
            var temp =
                m_List.Where(
                    b =>
                    (b.TextureFilename != null) &&
                    Path.GetFileName(b.TextureFilename).StartsWith(bbPrefix)).
                    Select(bb => bb.TextureFilename);
            return temp.ToList();
        }

        // Remove all text bb's
        public void RemoveTextManagers()
        {
            // Unlike Clear, this takes the managers out of the list entirely, so indexes taken
            // before the call may shift.
            m_List.RemoveAll(x => x.BillboardOptions.IsText);
        }
    }
}
