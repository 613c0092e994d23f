/*
 * Keeps a list of billboard placements for one texture and draws the visible ones as textured
 * quads. The Add, Place and Remove methods change the list and mark it dirty. Update then runs
 * Refresh, which filters the list by line of sight into the shown set that Draw reads. Draw builds
 * a fresh vertex array from that shown set on every call, so list changes appear only after a
 * Refresh. Initialize must run before LoadContent or CreateBillboardFromText, because both use the
 * device it stores. Device objects and the shown set are marked NonSerialized, so only the list,
 * filenames and options are serialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalteVan.Controllers;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.DORVADEX.Serializers;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ViewSpace.Cameras;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ViewSpace.Billboards
{
    /// <summary>
    /// Holds and draws the billboards of one texture. Its options are read from an .xml file
    /// beside the texture when there is one. Refresh picks the billboards to show (unless the
    /// mesh is locked); Draw turns each into a quad facing the camera, or lying on its normal.
    /// </summary>
    [Serializable]
    public class BillboardManager : IPlacer, IEnumerable<BillboardLocation>
    {
        /// <summary>
        /// Used only to find the QuakeCamera service in the Draw overload that takes no camera.
        /// </summary>
        [NonSerialized] private readonly Game Game;
        public readonly string TextureFilename;
        public readonly string NormalFilename;
        public BillboardOptions BillboardOptions = new BillboardOptions();
        /// <summary>
        /// Every placement, shown or not; the enumerator walks this list.
        /// </summary>
        private List<BillboardLocation> Locations = new List<BillboardLocation>();

        /// <summary>
        /// The subset of Locations picked by the last Refresh. It is null until then, and Draw
        /// draws nothing while it is null or empty.
        /// </summary>
        [NonSerialized] private List<BillboardLocation> Shown;
        /// <summary>
        /// Set by every change to Locations; Update calls Refresh only while this is set.
        /// </summary>
        [NonSerialized] private bool Dirty;
        [NonSerialized] private GraphicsDevice Device;
        [NonSerialized] private VertexDeclaration VertexDeclaration;
        [NonSerialized] private BasicEffect Effect;
        [NonSerialized] private Texture2D Texture;

        /// <summary>
        /// While true, Refresh returns at once and leaves Dirty set. The shown set stays frozen,
        /// and Update retries the refresh every frame until the lock is lifted.
        /// </summary>
        public bool MeshRebuildLocked { get; set; }

        public BillboardManager(Game game) : this(game, null, null)
        {
        }

        public BillboardManager(Game game, string textureFile, string normalFile)
        {
            Game = game;
            TextureFilename = textureFile;
            NormalFilename = normalFile;
        }

        public string GetName()
        {
            return TextureFilename;
        }

        public void Initialize(GraphicsDevice device, VertexElement[] vertexElements)
        {
            Device = device;
            // Draw sets this declaration before each pass, so these elements must describe
            // VertexPositionTexture, the vertex type Draw builds.
            VertexDeclaration = new VertexDeclaration(device, vertexElements);
            Effect = new BasicEffect(device, null) { TextureEnabled = true };
        }

        public void LoadContent(ContentManager content)
        {
            Texture = Texture2D.FromFile(Device, TextureFilename);
            // The options file has the texture's name with an .xml extension, e.g. trees\pine.png
            // gives trees\pine.xml. Backslashes are swapped for the platform separator only for
            // the existence check.
            string optionsFile = Path.ChangeExtension(TextureFilename, ".xml");
            // If the file is missing, or Read returns null, the current options stay.
            if (File.Exists(optionsFile.Replace('\\', Path.DirectorySeparatorChar)))
                BillboardOptions = new XmlSerializer<BillboardOptions>().Read(optionsFile) ?? BillboardOptions;
        }

        /// <summary>
        /// Makes the texture from the text, drawn with an outline and a margin of border pixels.
        /// </summary>
        public void CreateBillboardFromText(string text, SpriteFont font, Color color, int border, ContentManager content)
        {
            Vector2 size = font.MeasureString(text);
            // The texture is the measured text plus the border on every side: text measuring
            // 100×20 with a border of 2 gives a 104×24 texture.
            var target = new RenderTarget2D(Device, (int)size.X + 2 * border, (int)size.Y + 2 * border, 1, SurfaceFormat.Color);
            var batch = new SpriteBatch(Device);
            Device.SetRenderTarget(0, target);
            // Cleared to transparent black, so only the outlined glyphs are opaque once Draw turns
            // alpha blending on.
            Device.Clear(new Color(0, 0, 0, 0));
            batch.Begin();
            batch.DrawStringOutline(font, text, new Vector2(border), color);
            batch.End();
            // The target is unbound before its texture is taken, which XNA requires.
            Device.SetRenderTarget(0, (RenderTarget2D)null);
            Texture = target.GetTexture();
        }

        public Vector2 GetTextureSize()
        {
            return new Vector2(Texture.Width, Texture.Height);
        }

        public BillboardLocation AddBillboardByOptions(Vector3 position)
        {
            return AddBillboardByOptions(position, Vector3.Up, null);
        }

        public BillboardLocation AddBillboardByOptions(Vector3 position, Vector3 normal)
        {
            return AddBillboardByOptions(position, normal, null);
        }

        public BillboardLocation AddBillboardByOptions(Vector3 position, MapViewAssociation association)
        {
            return AddBillboardByOptions(position, Vector3.Up, association);
        }

        /// <summary>
        /// Size and tints are the options' base values plus a random roll between their two roll values.
        /// </summary>
        public BillboardLocation AddBillboardByOptions(Vector3 position, Vector3 normal, MapViewAssociation association)
        {
            BillboardOptions o = BillboardOptions;
            // Each roll uses its own random number. E.g. BaseSize (2,3), SizeRoll1 (0,0),
            // SizeRoll2 (1,2) and a draw of 0.5 give a size of (2.5,4).
            var size = o.BaseSize + Vector2.Lerp(o.SizeRoll1, o.SizeRoll2, FluffyRandGen.NextFloat());
            return Add(new BillboardLocation(position, normal, size, association)
                       {
                           RedTint = o.BaseRedTint + MathHelper.Lerp(o.RedTintRoll1, o.RedTintRoll2, FluffyRandGen.NextFloat()),
                           GreenTint = o.BaseGreenTint + MathHelper.Lerp(o.GreenTintRoll1, o.GreenTintRoll2, FluffyRandGen.NextFloat())
                       });
        }

        public BillboardLocation AddBillboard(WorldCoord position, Vector3 normal, float width, float height, float redTint, float greenTint)
        {
            // Uses the exact size and tints with no random roll, and the billboard gets no map
            // association.
            return Add(new BillboardLocation(position, normal, new Vector2(width, height), null) { RedTint = redTint, GreenTint = greenTint });
        }

        private BillboardLocation Add(BillboardLocation location)
        {
            Locations.Add(location);
            MakeDirty();
            return location;
        }

        public void Remove(BillboardLocation location)
        {
            // Only a removal that actually happened marks the set dirty, so removing an absent
            // entry causes no refresh.
            if (Locations.Remove(location))
                MakeDirty();
        }

        public int Remove(Vector3 position, float radius)
        {
            // The distance test is inclusive: a billboard exactly radius away is removed. Returns
            // how many were removed.
            return Remove(location => Vector3.Distance(location.Position, position) <= radius);
        }

        public int Remove(Predicate<BillboardLocation> criterion)
        {
            int removed = Locations.RemoveAll(criterion);
            if (removed > 0)
                MakeDirty();
            return removed;
        }

        public void Clear()
        {
            Locations.Clear();
            MakeDirty();
        }

        public void MakeDirty()
        {
            Dirty = true;
        }

        /// <summary>
        /// With a line of sight, a billboard whose association limits who may see it is shown
        /// only on a hex the human player sees.
        /// </summary>
        public void Refresh(LineOfSight los)
        {
            if (MeshRebuildLocked)
                return;
            // With no line of sight, every billboard is shown. Otherwise a billboard is hidden
            // only when it has an association with a player or team limit and its hex is not
            // visible to the human player.
            Shown = Locations.Where(l => los == null || l.MapViewAssociation == null
                                         || (!l.MapViewAssociation.PlayerViewLimitation.HasValue && !l.MapViewAssociation.TeamViewLimitation.HasValue)
                                         || los.IsHumanVisible(l.MapViewAssociation.Coord)).ToList();
            Dirty = false;
        }

        public void Update(GameTime gameTime, LineOfSight los)
        {
            if (Dirty)
                Refresh(los);
        }

        /// <summary>
        /// A copy with the same texture and options that holds only the billboards placed by
        /// hand, i.e. those not associated with a map tile.
        /// </summary>
        public BillboardManager MakeCopyWithOnlyUnassociatedBillboards()
        {
            // MemberwiseClone copies fields by reference, so the copy shares the texture, effect,
            // device and options object with this manager, and it keeps the lock flag.
            var copy = (BillboardManager)MemberwiseClone();
            // Only the list is new; it holds this manager's unassociated entries.
            copy.Locations = Locations.Where(l => l.MapViewAssociation == null).ToList();
            // The copy draws nothing until its first Update refreshes it, which it skips if it
            // inherited a lock.
            copy.Shown = null;
            copy.Dirty = true;
            return copy;
        }

        public void Draw(GameTime gameTime)
        {
            // Needs a QuakeCamera registered in the game's services.
            var camera = (QuakeCamera)Game.Services.GetService(typeof(QuakeCamera));
            Draw(gameTime, camera.ViewMatrix, camera.ProjectionMatrix, camera.Position, camera.UpVector);
        }

        public void Draw(GameTime gameTime, Matrix viewMatrix, Matrix projectionMatrix, Vector3 cameraPos, Vector3 cameraUpVector)
        {
            if (Shown == null || Shown.Count == 0 || Texture == null)
                return;

            // Each billboard takes two triangles, six vertices; the array is rebuilt on every
            // call.
            var vertices = new VertexPositionTexture[Shown.Count * 6];
            int i = 0;
            foreach (BillboardLocation location in Shown)
            {
                Vector3 side, up, bottom = location.Position;
                // Flat billboards lie in the plane across their normal: side is normal × Forward
                // and up is side × normal, so both are perpendicular to the normal.
                if (BillboardOptions.IsFlatOnGround)
                {
                    side = Vector3.Cross(location.Normal, Vector3.Forward);
                    up = Vector3.Cross(side, location.Normal);
                }
                else
                {
                    // Facing billboards turn toward the camera. Cylindrical ones keep world Up and
                    // turn only about the vertical axis. The others take side from the camera's up
                    // and up from the camera direction, so they face the camera fully.
                    Vector3 toCamera = cameraPos - location.Position;
                    side = Vector3.Cross(BillboardOptions.IsCylindrical ? Vector3.Up : cameraUpVector, toCamera);
                    up = BillboardOptions.IsCylindrical ? Vector3.Up : Vector3.Cross(toCamera, side);
                }
                // Size.X is the full width, so side holds half of it; Size.Y is the full height.
                side = Vector3.Normalize(side) * location.Size.X / 2;
                up = Vector3.Normalize(up) * location.Size.Y;
                // Standing billboards rise from their position. Flat ones are moved back half
                // their height, so their position is the quad's centre.
                if (BillboardOptions.IsFlatOnGround)
                    bottom -= up / 2;

                // Texture v = 0 is the top edge. The corners are top-left, top-right, bottom-left,
                // then top-right, bottom-right, bottom-left.
                vertices[i++] = new VertexPositionTexture(bottom - side + up, new Vector2(0, 0));
                vertices[i++] = new VertexPositionTexture(bottom + side + up, new Vector2(1, 0));
                vertices[i++] = new VertexPositionTexture(bottom - side, new Vector2(0, 1));
                vertices[i++] = new VertexPositionTexture(bottom + side + up, new Vector2(1, 0));
                vertices[i++] = new VertexPositionTexture(bottom + side, new Vector2(1, 1));
                vertices[i++] = new VertexPositionTexture(bottom - side, new Vector2(0, 1));
            }

            // The three render states changed below are saved here and restored after drawing, so
            // later drawing sees the old values.
            RenderState renderState = Device.RenderState;
            CullMode cullMode = renderState.CullMode;
            bool depthBufferEnable = renderState.DepthBufferEnable;
            bool alphaBlendEnable = renderState.AlphaBlendEnable;
            // No culling, so the quad is visible from both sides whatever its winding.
            renderState.CullMode = CullMode.None;
            // With DoesIgnoreDepth set, billboards draw over nearer geometry.
            renderState.DepthBufferEnable = !BillboardOptions.DoesIgnoreDepth;
            renderState.AlphaBlendEnable = true;

            // World is identity because the corners are already in world space.
            Effect.World = Matrix.Identity;
            Effect.View = viewMatrix;
            Effect.Projection = projectionMatrix;
            Effect.Texture = Texture;
            Effect.Begin();
            foreach (EffectPass pass in Effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                Device.VertexDeclaration = VertexDeclaration;
                // The primitive count is in triangles, two per billboard.
                Device.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, Shown.Count * 2);
                pass.End();
            }
            Effect.End();

            renderState.CullMode = cullMode;
            renderState.DepthBufferEnable = depthBufferEnable;
            renderState.AlphaBlendEnable = alphaBlendEnable;
        }

        #region IPlacer

        public void Place(Vector3 location)
        {
            // Placements made through IPlacer get the random, option-based size and tints.
            AddBillboardByOptions(location);
        }

        public void Place(Vector3 location, MapViewAssociation assoc)
        {
            AddBillboardByOptions(location, assoc);
        }

        public void Lock()
        {
            MeshRebuildLocked = true;
        }

        public void Unlock()
        {
            MeshRebuildLocked = false;
        }

        public void Rebuild()
        {
            // No line of sight is passed, so every billboard is shown.
            Refresh(null);
        }

        public void Rebuild(LineOfSight los)
        {
            Refresh(los);
        }

        #endregion

        public IEnumerator<BillboardLocation> GetEnumerator()
        {
            // Enumerates all placements, including those Refresh hides.
            return Locations.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
