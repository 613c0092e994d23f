/*
 * Builds a textured strip along a path of map coordinates that follows the terrain, either as a
 * flat road or as a wall with two side faces and a top. The constructor converts the control
 * points to vectors and smooths them with Catmull-Rom into seven points per span, with heights
 * taken from the terrain. It then builds triangle-strip vertex arrays for the top surface and, for
 * walls, each side, before loading textures and the vertex declaration. Draw renders the top
 * strip, then any side strips, with culling off. Enumerating the ribbon yields the top-strip
 * vertex positions as world coordinates.
 */
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Map.Coordinates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.DORVADEX.RandomNumbers;

namespace ZalteVan.DORVADEX._3DConstruction
{
    public class Ribbon : IEnumerable<WorldCoord>
    {
        /// <summary>
        /// The V texture coordinate is distance along the path divided by this, so with 1 the
        /// texture repeats once per world unit.
        /// </summary>
        private const float TextureLength = 1;
        /// <summary>
        /// Each span yields points at amounts 0, 1/7, ..., 6/7; amount 1 is left out because the
        /// next span's amount 0 produces the same point.
        /// </summary>
        private const int NumberNewSegmentsBetweenPoints = 7;

        public List<Vector3> ExtendedTrackPoints;

        private BasicEffect BasicEffect;
        private readonly Terrain Terrain;
        private VertexDeclaration MyVertexDeclaration;
        private readonly string RibbonTextureName = @"Textures\Ribbons\DirtRoad01";
        private readonly string WallTextureName = @"Textures\Ribbons\wall01";
        private readonly string WallTopTextureName = @"Textures\Ribbons\wall01";
        /// <summary>
        /// A random Y in [0, 0.01) per ribbon, so ribbons crossing at the same place sit at
        /// slightly different heights; only its Y is used.
        /// </summary>
        private readonly Vector3 ZFightOffset = new Vector3(0, (float) FluffyRandGen.NextDouble()/100.0f, 0);
        /// <summary>
        /// Replaced in the constructor by data.Width and then used as the centre of the clamp range
        /// for road width changes.
        /// </summary>
        private readonly float BaseHalfTrackWidth = .56f;
        private Texture2D RibbonTexture;
        private Texture2D WallTexture;
        private readonly VertexPositionNormalTexture[] TrackVertices;
        private readonly VertexPositionNormalTexture[] LeftWallVertices;
        private readonly VertexPositionNormalTexture[] RightWallVertices;
        private readonly RibbonType Type;
        private Vector3 WallHeight = new Vector3(0,1,0);
        /// <summary>
        /// Current half-width; for roads it drifts while top vertices are generated, so each
        /// point's edges use the value left by the previous step.
        /// </summary>
        private float HalfTrackWidth;

        public enum RibbonType { Road, Wall }

        /// <summary>
        /// Static, so it is loaded by the first ribbon and shared by every later one.
        /// </summary>
        private static Texture2D WallTopTexture;

        private static readonly Dictionary<string, Texture2D> _TexDict = new Dictionary<string, Texture2D>();

        public Ribbon(Terrain terrain, GraphicsDeviceManager gdm, ContentManager content, RibbonData data)
        {
            HalfTrackWidth = BaseHalfTrackWidth;
            WallHeight = new Vector3(0, data.Height, 0);
            // data.Width is a half-width: vertices are placed this far on each side of the centre
            // line.
            HalfTrackWidth = data.Width;
            BaseHalfTrackWidth = HalfTrackWidth;
            Terrain = terrain;
            WallTextureName = data.WallTextureName;
            RibbonTextureName = data.RibbonTextureName;
            WallTopTextureName = data.WallTextureTopName;
            // Type must be set before vertex generation, because GenerateTopVertices and the wall
            // branch below both read it.
            Type = data.Type;

            List<Vector3> basePoints = data.List.Select(c => (Vector3) c).ToList();
            // With n control points this yields 7 × (n − 3) points, so fewer than four control
            // points give an empty path.
            ExtendedTrackPoints = GenerateTrackPoints(basePoints);

            TrackVertices = GenerateTopVertices(ExtendedTrackPoints);
            if (Type == RibbonType.Wall)
            {
                LeftWallVertices = GenerateLeftWallVertices(ExtendedTrackPoints);
                RightWallVertices = GenerateRightWallVertices(ExtendedTrackPoints);
            }

            LoadContent(gdm, content);
        }

        private void LoadContent(GraphicsDeviceManager graphics, ContentManager content)
        {
            GraphicsDevice device = graphics.GraphicsDevice;

            // Each ribbon gets its own BasicEffect; the second argument is the effect pool, passed
            // as null.
            BasicEffect = new BasicEffect(device, null);

            if (! string.IsNullOrEmpty(RibbonTextureName))
            {
                // The static _TexDict is checked first; otherwise the texture is loaded through
                // the ContentManager.
                if (!_TexDict.TryGetValue(RibbonTextureName, out RibbonTexture))
                    RibbonTexture = content.Load<Texture2D>(RibbonTextureName);
            }

            if (Type == RibbonType.Wall && ! string.IsNullOrEmpty(WallTextureName))
            {
                if (!_TexDict.TryGetValue(WallTextureName, out WallTexture))
                    WallTexture = content.Load<Texture2D>(WallTextureName);
            }

            // Loaded only while the shared static is still null.
            if (WallTopTexture == null)
               WallTopTexture = content.Load<Texture2D>(@"Textures\Ribbons\Wall002Top");

            MyVertexDeclaration =  new VertexDeclaration(device,
                                                         VertexPositionNormalTexture.VertexElements);
        }

        private Vector3 CR3D(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4,
            float amount)
        {
            // Interpolates each component independently; amount 0 returns v2 and amount 1 returns
            // v3, with v1 and v4 only shaping the curve.
            Vector3 p;
            p.X = MathHelper.CatmullRom(v1.X, v2.X, v3.X, v4.X,
                amount);
            p.Y = MathHelper.CatmullRom(v1.Y, v2.Y, v3.Y, v4.Y,
                amount);
            p.Z = MathHelper.CatmullRom(v1.Z, v2.Z, v3.Z, v4.Z,
                amount);
            return p;
        }

        private IEnumerable<Vector3> InterpolateCR(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4)
        {
            List<Vector3> newPoints = new List<Vector3>();
            for (int i = 0; i < NumberNewSegmentsBetweenPoints; i++)
            {
                Vector3 temp = CR3D(v1, v2, v3, v4,
                i / (float)NumberNewSegmentsBetweenPoints);
                // Only X and Z follow the spline; the height is replaced by the terrain height at
                // that spot.
                temp.Y = Terrain.GetExactHeightAt(temp.X, temp.Z);
                newPoints.Add(temp);
            }
            return newPoints;
        }

        private List<Vector3> GenerateTrackPoints(List<Vector3> basePoints)
        {
            List<Vector3> newPoints = new List<Vector3>();
            // The first and last control points only guide the curve. For example, 5 points run i
            // = 1 and 2, giving 14 points covering spans p1–p2 and p2–p3.
            for (int i = 1; i < basePoints.Count - 2; i++)
            {
                var temp = InterpolateCR(basePoints[i - 1], basePoints[i],
                    basePoints[i + 1], basePoints[i + 2]);
                newPoints.AddRange(temp);
            }
            return newPoints;
        }

        private VertexPositionNormalTexture[] GenerateTrackVertices(List<Vector3> basePoints)
        {
            // Like GenerateTopVertices, but the pair stays at ground level with no WallHeight and
            // no width variation.
            float yPos = 0;
            List<VertexPositionNormalTexture> newPoints = new List<VertexPositionNormalTexture>();
            for (int i = 1; i < basePoints.Count - 1; i++)
            {
                Vector3 dir = basePoints[i + 1] - basePoints[i];
                if (dir.Length() == 0)
                    continue;
                Vector3 sideDir = Vector3.Cross(new Vector3(0, 1, 0), dir);
                sideDir.Normalize();
                Vector3 p1, p2;
                GetInnerAndOuterPoints(basePoints[i], sideDir, out p1, out p2);

                VertexPositionNormalTexture newVert =
                    new VertexPositionNormalTexture(p1, new Vector3(0, 1, 0),
                    new Vector2(0, yPos / TextureLength));
                newPoints.Add(newVert);

                newVert = new VertexPositionNormalTexture(p2,
                                                          new Vector3(0, 1, 0),
                                                          new Vector2(1, yPos / TextureLength));
                newPoints.Add(newVert);
                yPos += dir.Length();
            }
            return newPoints.ToArray();
        }

        private void GetInnerAndOuterPoints(Vector3 basePoint, Vector3 sideDir,
                                            out Vector3 innerPoint, out Vector3 outerPoint)
        {
            // sideDir is a horizontal unit vector, so the two edge points lie HalfTrackWidth on
            // either side of the centre point.
            outerPoint = basePoint + sideDir * HalfTrackWidth;
            innerPoint = basePoint - sideDir * HalfTrackWidth;
            // Each edge is re-sampled from the terrain, plus the per-ribbon offset and 0.1, so the
            // strip follows cross-slope and sits just above the ground.
            outerPoint.Y = Terrain.GetExactHeightAt(outerPoint.X, outerPoint.Z) + ZFightOffset.Y + .1f;
            innerPoint.Y = Terrain.GetExactHeightAt(innerPoint.X, innerPoint.Z) + ZFightOffset.Y + .1f;
        }

        private VertexPositionNormalTexture[] GenerateTopVertices(List<Vector3> basePoints)
        {
            float yPos = 0;
            List<VertexPositionNormalTexture> newPoints = new List<VertexPositionNormalTexture>();
            // Point 0 and the last point get no vertices; the last has no successor to give a
            // direction.
            for (int i = 1; i < basePoints.Count - 1; i++)
            {
                Vector3 dir = basePoints[i + 1] - basePoints[i];
                // Repeated points give a zero direction, whose cross product cannot be normalised
                // into a side direction, so they are skipped.
                if (dir.Length() == 0)
                    continue;
                // Up × dir has no Y component: dir (1,0,0) gives (0,0,−1), a horizontal
                // perpendicular.
                Vector3 sideDir = Vector3.Cross(new Vector3(0, 1, 0), dir);
                sideDir.Normalize();
                Vector3 p1, p2;
                GetInnerAndOuterPoints(basePoints[i], sideDir, out p1, out p2);

                 // The top is lifted by WallHeight, which comes from data.Height. U is 0 on the
                 // inner edge and 1 on the outer edge; V grows with path distance.
                 VertexPositionNormalTexture newVert =
                    new VertexPositionNormalTexture(p1 + WallHeight, new Vector3(0, 1, 0),
                    new Vector2(0, yPos / TextureLength));
                newPoints.Add(newVert);

                newVert = new VertexPositionNormalTexture(p2 + WallHeight,
                                                          new Vector3(0, 1, 0),
                                                          new Vector2(1, yPos / TextureLength));
                // Each path point adds an inner/outer pair, so a strip of k pairs has 2k vertices
                // and 2k − 2 triangles.
                newPoints.Add(newVert);
                yPos += dir.Length();

                if (Type == RibbonType.Road)
                {
                    // A 10% chance shrinks the width by 0.9 and another 10% grows it by about
                    // 1/0.9, clamped to 0.7–1.3 × base (0.392–0.728 for base 0.56).
                    double coin = FluffyRandGen.NextDouble();
                    if (coin < .10f)
                        HalfTrackWidth = MathHelper.Clamp(.90f*HalfTrackWidth, BaseHalfTrackWidth*.7f, BaseHalfTrackWidth*1.3f);
                    else if (coin < .20f)
                        HalfTrackWidth = MathHelper.Clamp(1.111111f*HalfTrackWidth, BaseHalfTrackWidth*.7f, BaseHalfTrackWidth*1.3f);
                }
            }
            return newPoints.ToArray();
        }

        private VertexPositionNormalTexture[] GenerateLeftWallVertices(List<Vector3> basePoints)
        {
            float yPos = 0;
            List<VertexPositionNormalTexture> newPoints = new List<VertexPositionNormalTexture>();
            for (int i = 1; i < basePoints.Count - 1; i++)
            {
                Vector3 dir = basePoints[i + 1] - basePoints[i];
                if (dir.Length() == 0)
                    continue;
                Vector3 sideDir = Vector3.Cross(new Vector3(0, 1, 0), dir);
                sideDir.Normalize();
                Vector3 p1, p2;
                GetInnerAndOuterPoints(basePoints[i], sideDir, out p1, out p2);

                // The left face stands on the outer edge p2, with normal sideDir facing outward; V
                // runs from 1 at the ground to 0 at the top.
                VertexPositionNormalTexture newVert =
                    new VertexPositionNormalTexture(p2, sideDir,
                    new Vector2(yPos / TextureLength, 1));
                newPoints.Add(newVert);

                newVert = new VertexPositionNormalTexture(p2 + WallHeight,
                                                          sideDir,
                                                          new Vector2(yPos / TextureLength, 0));
                newPoints.Add(newVert);

                yPos += dir.Length();
            }
            return newPoints.ToArray();
        }

        private VertexPositionNormalTexture[] GenerateRightWallVertices(List<Vector3> basePoints)
        {
            float yPos = 0;
            List<VertexPositionNormalTexture> newPoints = new List<VertexPositionNormalTexture>();
            for (int i = 1; i < basePoints.Count - 1; i++)
            {
                Vector3 dir = basePoints[i + 1] - basePoints[i];
                if (dir.Length() == 0)
                    continue;
                Vector3 sideDir = Vector3.Cross(new Vector3(0, 1, 0), dir);
                sideDir.Normalize();
                Vector3 p1, p2;
                GetInnerAndOuterPoints(basePoints[i], sideDir, out p1, out p2);

                // The right face stands on the inner edge p1, with normal −sideDir so it also
                // faces away from the centre line.
                VertexPositionNormalTexture newVert =
                    new VertexPositionNormalTexture(p1, -sideDir,
                    new Vector2(yPos / TextureLength, 1));
                newPoints.Add(newVert);

                newVert = new VertexPositionNormalTexture(p1 + WallHeight,
                                                          -sideDir,
                                                          new Vector2(yPos / TextureLength, 0));
                newPoints.Add(newVert);

                yPos += dir.Length();
            }
            return newPoints.ToArray();
        }

        public void Draw(GraphicsDevice device, GameTime gameTime, 
                         QuakeCamera fpsCam, Vector3 skyLightDirection)
        {
            // A triangle strip needs at least three vertices to draw anything.
            if (TrackVertices.Length < 3)
                return;
            BasicEffect.World = Matrix.Identity;
            BasicEffect.View = fpsCam.ViewMatrix;
            BasicEffect.Projection = fpsCam.ProjectionMatrix;
            BasicEffect.TextureEnabled = true;
            BasicEffect.VertexColorEnabled = false;
            BasicEffect.EnableDefaultLighting();
            BasicEffect.DirectionalLight0.Direction = skyLightDirection;
            BasicEffect.DirectionalLight0.Enabled = true;
            BasicEffect.SpecularColor = Vector3.Zero;  // because otherwise, the road is a bit too bright
            BasicEffect.AmbientLightColor = new Vector3(.3f, .3f, .3f); // otherwise too dark
            CullMode saveCullMode = device.RenderState.CullMode;
            // Culling is turned off so strips show from both sides; the saved mode is restored at
            // the end.
            device.RenderState.CullMode = CullMode.None;

            // Roads texture their only strip with RibbonTexture; walls texture their top with the
            // shared WallTopTexture.
            BasicEffect.Texture = (Type == RibbonType.Road) ? RibbonTexture : WallTopTexture;
            BasicEffect.Begin();

            foreach (EffectPass pass in BasicEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                device.VertexDeclaration = MyVertexDeclaration;
                // A triangle strip of n vertices holds n − 2 triangles.
                device.DrawUserPrimitives(PrimitiveType.TriangleStrip, TrackVertices, 0,
                                          TrackVertices.Length - 2);
                pass.End();
            }

            BasicEffect.End();

            // Side pass: for roads both side arrays are null, so this pass draws nothing.
            BasicEffect.Texture = (Type == RibbonType.Road) ? RibbonTexture : WallTexture;
            BasicEffect.Begin();
            foreach (EffectPass pass in BasicEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                device.VertexDeclaration = MyVertexDeclaration;
                BasicEffect.Texture = (Type == RibbonType.Road) ? RibbonTexture : WallTexture;
                if (LeftWallVertices != null)
                    device.DrawUserPrimitives(PrimitiveType.TriangleStrip, LeftWallVertices, 0,
                                              TrackVertices.Length - 2);
                if (RightWallVertices != null)
                    device.DrawUserPrimitives(PrimitiveType.TriangleStrip, RightWallVertices, 0,
                                              TrackVertices.Length - 2);


                pass.End();
            }
            BasicEffect.End();
            device.RenderState.CullMode = saveCullMode;
        }

        public IEnumerator<WorldCoord> GetEnumerator()
        {
            // Yields both edge vertices of every pair, including the WallHeight lift, rather than
            // centre-line points.
            foreach (var v in TrackVertices)
            {
                WorldCoord c = new WorldCoord(v.Position.X, v.Position.Y, v.Position.Z);
                yield return c;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
