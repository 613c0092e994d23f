/*
 * Keeps named lists of decals that are drawn flat over the terrain heightmap, one list per
 * texture, plus a serializable record of decals to recreate later. DecalManager builds a fixed
 * dictionary of Decal entries in its constructor, and LoadContent loads each entry's texture and
 * one shared effect. The add, remove and clear methods edit the lists by name. Each frame, Draw
 * goes through every Decal, which builds a grid mesh, caches it on each DecalObject and draws it
 * with the effect. LoadContent must run before Draw, because Draw uses the static effect loaded
 * there.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.DORVADEX.StringStuff;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ViewSpace.Decals
{
    /// <summary>
    /// Serializable record of decals added through AddPersistentDecal, which Restore replays onto a
    /// DecalManager.
    /// </summary>
    [System.Serializable]
    public class PersistentDecals
    {
        private readonly List<DecalData> DecalList = new List<DecalData>();
        public PersistentDecals()
        {
        }
        /// <summary>
        /// Re-adds through AddDecal rather than AddPersistentDecal, so restoring does not append to
        /// this list again.
        /// </summary>
        public void Restore(DecalManager man)
        {
            foreach (var decalData in DecalList)
            {
                man.AddDecal(decalData.DecalName, decalData.GetDecalObject());
            }
        }
        public void Add(string decalName, DecalObject decalObject )
        {
            // Copies the decal's fields at the moment it is added. Later changes to the
            // DecalObject, such as its Angle advancing as it spins, are not recorded.
            DecalList.Add(new DecalData(decalName, decalObject.WorldCoord, decalObject.Radius, decalObject.SpinRate, decalObject.UnitName, decalObject.Angle, decalObject.VisibleCoord));
        }
        public void Clear()
        {
            DecalList.Clear();
        }
    }
    [Localizable(false)]
    public class DecalManager
    {
        /// <summary>
        /// Keyed by decal name, which is also the texture asset name under Decals. Every lookup
        /// uses the indexer, so an unregistered name throws KeyNotFoundException.
        /// </summary>
        public readonly Dictionary<string,Decal> DecalDict;
        public DecalManager()
        {
            DecalDict = new Dictionary<string, Decal>();
            // The format string has no placeholder, so the key is simply Balka01.
            AddDict(string.Format("Balka01", 0));
            for (int i = 0; i < 63; i++)
            {
                // Produces keys BalkaEdge_01 to BalkaEdge_63, with {0:00} padding the number to
                // two digits.
                AddDict(string.Format("BalkaEdge_{0:00}", i + 1));
            }

            AddDict("Crater_01_diff");
            AddDict("CraterDark_01_diff");
            AddDict("Scorch01_Tank");
            AddDict("Scorch02_Mortar");
            AddDict("Scorch03_Tank");
            AddDict("Scorch04_Mortar");
            AddDict("Scorch05_OBArty");
            AddDict("Scorch06_Tank");
            AddDict("Scorch07_Tank");
            AddDict("Scorch08_Tank");
            AddDict("Scorch09_Tank");
            AddDict("Scorch10_OBArty");
            AddDict("CliffFace_01");
            for (int i = 0; i < 36; i++ )
            {
                AddDict(string.Format("FacingArrows_{0:00}", i + 1));
            }
            for (int i = 0; i < 6; i++)
            {
                // Pivot keys start at zero, Pivot_00 to Pivot_05, while the arrow keys run from
                // FacingArrows_01 to FacingArrows_36.
                AddDict(string.Format("Pivot_{0:00}", i));
            }
            AddDict("LargeShadow");
            var track = AddDict("TankTrack");
            // Tank tracks are capped at 200; Decal.Add drops the oldest once the list grows past
            // this.
            track.MaxListSize = 200;
            AddDict("GermanVicDecal");
            AddDict("RussianVicDecal");
            AddDict("GroupUnit");
            AddDict("GroupUnitMoved");
            AddDict("SelectUnit");

            AddDict("EyeballDecal");
        }

        /// <summary>
        /// Empties every list but keeps the registered names and the loaded textures.
        /// </summary>
        public void Clear()
        {
            foreach (var decal in DecalDict.Values)
            {
                decal.Clear();
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated name, so each name can be registered only once.
        /// </summary>
        private Decal AddDict(string name)
        {
            var max50 = new Decal(name);
            DecalDict.Add(name, max50);
            return max50;
        }


        public void LoadContent(ContentManager content, GraphicsDevice device)
        {
            foreach (var decal in DecalDict.Values)
            {
                decal.LoadContent(content, device);
            }
        }

        /// <summary>
        /// Adds to the live list only; nothing is recorded for Restore.
        /// </summary>
        public void AddDecal(string key, DecalObject @object)
        {
            var decal = DecalDict[key];
            decal.Add(@object);
        }

        /// <summary>
        /// Adds the decal and also records its data in persistentDecals, so a later Restore can
        /// recreate it.
        /// </summary>
        public void AddPersistentDecal(string key, DecalObject @object, PersistentDecals persistentDecals)
        {
            var decal = DecalDict[key];
            decal.Add(@object);
            persistentDecals.Add(key, @object);
        }

        public void ClearDecals(string key)
        {
            var decal = DecalDict[key];
            decal.Clear();
        }

        /// <summary>
        /// Clears the list of each Decal for which the predicate returns true.
        /// </summary>
        public void ClearDecals(System.Predicate<Decal> condition)
        {
            foreach (var key in DecalDict.Values)
            {
                if (condition(key))
                {
                    key.Clear();
                }
            }
        }

        /// <summary>
        /// Draws each Decal in dictionary order and passes los so that fog of war can hide tank
        /// tracks.
        /// </summary>
        public void Draw(Terrain terrain, GameTime gameTime, Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix, GraphicsDevice device, QuakeCamera fpsCam, LineOfSight los)
        {
            foreach (var decal in DecalDict.Values)
            {
                decal.Draw(terrain, gameTime, worldMatrix, viewMatrix, projectionMatrix, device, fpsCam, los);
            }
        }

        /// <summary>
        /// Skips the add when the list already holds a decal whose WorldCoord is equal under == to
        /// the new one.
        /// </summary>
        public void AddUnique([Localizable(false)] string name, DecalObject @object)
        {
            var decal = DecalDict[name];
            if (decal.DecalList.Any(x=> x.WorldCoord == @object.WorldCoord))
            {
                return;
            }
            AddDecal(name, @object);
        }

        /// <summary>
        /// Removes every decal in the named list that has the same WorldCoord, not only the given
        /// object.
        /// </summary>
        public void Remove(string name, DecalObject @object)
        {
            var decal = DecalDict[name];
            decal.DecalList.RemoveAll(x => x.WorldCoord == @object.WorldCoord);
        }

        /// <summary>
        /// Removes every decal in the named list that shares the object's UnitName.
        /// </summary>
        public void RemoveByUnitName([Localizable(false)] string name, DecalObject @object)
        {
            var decal = DecalDict[name];
            decal.DecalList.RemoveAll(x => x.UnitName == @object.UnitName);
        }

        /// <summary>
        /// One texture together with its list of placed DecalObjects; each DecalObject caches its
        /// own mesh arrays.
        /// </summary>
        public class Decal
        {
            private Texture2D m_Texture;
            /// <summary>
            /// Shared by all Decal instances. The first LoadContent call loads it, and Draw needs
            /// it to be loaded.
            /// </summary>
            private static Effect _decalEffect;
            /// <summary>
            /// Created on the first Draw and reused by every decal after that.
            /// </summary>
            private static VertexDeclaration _vertexDeclaration;
            public Decal(string name)
            {
                Name = name;
                DecalList = new List<DecalObject>();
            }

            public string Name { get; private set; }
            public List<DecalObject> DecalList { get; private set; }
            /// <summary>
            /// Null means the list has no limit.
            /// </summary>
            public int? MaxListSize;
            public Texture2D Texture
            {
                get { return m_Texture; }
                private set { m_Texture = value; }
            }

            public void Add(DecalObject @object)
            {
                DecalList.Add(@object);
                if(MaxListSize.HasValue)
                {
                    // Trims from the front, so the oldest entries go first. With a cap of 200 and
                    // 201 entries, over is 1 and index 0 is removed.
                    var over = DecalList.Count - MaxListSize.Value;
                    if(over > 0)
                    {
                        DecalList.RemoveRange(0, over);
                    }
                }
            }

            public void Clear()
            {
                DecalList.Clear();
            }

            public void LoadContent(ContentManager content, GraphicsDevice device)
            {
                if (_decalEffect == null)
                {
                    _decalEffect = content.Load<Effect>("Effects\\DecalEffect");
                }
                Texture = content.Load<Texture2D>("Decals\\" + Name);
            }

            /// <summary>
            /// Passing a null los skips the fog-of-war check, so every decal in the list is drawn.
            /// </summary>
            public void Draw(Terrain terrain, GameTime gameTime, Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix, GraphicsDevice device, QuakeCamera fpsCam)
            {
                Draw(terrain, gameTime, worldMatrix, viewMatrix, projectionMatrix, device, fpsCam, null);
            }

            public void Draw(Terrain terrain, GameTime gameTime, Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix, GraphicsDevice device, QuakeCamera fpsCam, LineOfSight los)
            {
                // Culling and depth testing are turned off, so the flat mesh is drawn whatever its
                // winding or depth.
                device.RenderState.CullMode = CullMode.None;
                device.RenderState.DepthBufferEnable = false;
                if (_vertexDeclaration == null)
                {
                    _vertexDeclaration = new VertexDeclaration(device, VertexPositionColor.VertexElements);
                }
                device.VertexDeclaration = _vertexDeclaration;

                // Setup the decal effect's parameters.
                _decalEffect.Parameters["xDecalTexture"].SetValue(Texture);
                _decalEffect.CurrentTechnique = _decalEffect.Techniques["DecalMapping"];

                // Draw all the decal decals.
                foreach (var decal in DecalList)
                {
                    // With fog of war on, only TankTrack decals are hidden, and only when they
                    // have a VisibleCoord that the human player cannot see.
                    if(OptionManager.Instance.FogOfWar)
                    {
                        var visibleCoord = decal.VisibleCoord;
                        if(visibleCoord.HasValue && los != null)
                        {
                            if(!los.IsHumanVisible(decal.VisibleCoord.Value) &&
                                this.Name == "TankTrack")
                            {
                                continue;
                            }
                        }
                    }

                   // Create the vertex list.
                    // Compute how large the terrain box containing the decal will be.
                    var x = (int)decal.WorldCoord.x;
                    // World z is negated to get a heightmap row index; the vertex builder negates
                    // it back when placing positions.
                    var z = -(int)decal.WorldCoord.z;
                    // Radius is truncated and 1 is added. A Radius of 2.5 gives 3, so boxSize is
                    // 8, with 64 points and 7*7*2 = 98 triangles.
                    var decalRadius = (int)decal.Radius + 1;
                    var decalRadiusF = decal.Radius;
                    // Angle advances by SpinRate on every draw call, so the spin speed is measured
                    // per frame.
                    decal.Angle += decal.SpinRate;

                    // Compute how many points will be needed to cover the decal.
                    var boxSize = 2 * decalRadius + 2;
                    // The two mesh arrays are built only while they are null on the DecalObject,
                    // so later changes to WorldCoord or Radius do not reshape them.
                    var noPoints = boxSize * boxSize;

                    // Re-create the vertex array if a different size is needed.
                    CreateVertexListForDecalIfNecessary(terrain, boxSize, z, noPoints, decal, decalRadius, x);

                    // Re-create the index list if necessary.
                    CreateIndexListIfNecessary(boxSize, decal);

                    // Setup the direction of the texture as it covers the decal.
                    var uDir = new Vector3(-(float)System.Math.Cos(decal.Angle), 0, -(float)System.Math.Sin(decal.Angle)) / (2 * decalRadiusF);
                    // Both vectors lie in the ground plane, with vDir a quarter turn ahead of
                    // uDir. Each is scaled by 1/(2*Radius), so a Radius of 2 gives a length of
                    // 0.25.
                    var vDir = new Vector3(-(float)System.Math.Cos(decal.Angle + MathHelper.PiOver2), 0, -(float)System.Math.Sin(decal.Angle + MathHelper.PiOver2)) / (2 * decalRadiusF);

                    // Draw the decal.
                    var decalCenter = new Vector3(decal.WorldCoord.x, decal.WorldCoord.y, decal.WorldCoord.z);
                    _decalEffect.Parameters["xCenter"].SetValue(decalCenter);
                    _decalEffect.Parameters["xRadius"].SetValue(decal.Radius);
                    _decalEffect.Parameters["xUVector"].SetValue(uDir);
                    _decalEffect.Parameters["xVVector"].SetValue(vDir);
                    // View and projection are combined here; the vertices are already placed in
                    // world coordinates.
                    _decalEffect.Parameters["xViewProjection"].SetValue(viewMatrix * projectionMatrix);
                    var d = _decalEffect;
                    // Each decal gets its own Begin and End, and one draw call per pass.
                    d.Begin();
                    foreach (var pass in d.CurrentTechnique.Passes)
                    {
                        pass.Begin();
                        // The triangle count is the index count divided by 3.
                        device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, decal.Vertices, 0, decal.Vertices.Length, decal.TriangleStripIndices, 0, decal.TriangleStripIndices.Length / 3);
                        pass.End();
                    }
                    d.End();
                }
            }

            /// <summary>
            /// For each grid cell with corners a (i,j), b (i+1,j), c (i,j+1) and d (i+1,j+1), emits
            /// the triangles c-b-a and c-d-b, six indices per cell.
            /// </summary>
            private static void CreateIndexListIfNecessary(int boxSize, DecalObject decal)
            {
                if (decal.TriangleStripIndices == null)
                {
                    // Indices are stored as short, so the grid of boxSize squared vertices must
                    // stay within 32768.
                    decal.TriangleStripIndices = new short[(boxSize - 1) * (boxSize - 1) * 6];
                    var index = decal.TriangleStripIndices;
                    var n = 0;
                    for (var j = 0; j < boxSize - 1; j++)
                    {
                        for (var i = 0; i < boxSize - 1; i++)
                        {
                            var a = (short)(i + j * boxSize);
                            var b = (short)(i + 1 + j * boxSize);
                            var c = (short)(i + (j + 1) * boxSize);
                            var d = (short)(i + 1 + (j + 1) * boxSize);

                            index[n++] = c;
                            index[n++] = b;
                            index[n++] = a;
                            index[n++] = c;
                            index[n++] = d;
                            index[n++] = b;
                        }
                    }
                }
            }

            /// <summary>
            /// Builds a boxSize by boxSize grid centred on cell (cx, cz), reading each point's
            /// height from the terrain.
            /// </summary>
            private static void CreateVertexListForDecalIfNecessary(Terrain terrain, int boxSize, int cz, int noPoints, DecalObject decal, int decalRadius, int cx)
            {
                if (decal.Vertices == null)
                {
                    decal.Vertices = new VertexPositionColor[noPoints];
                    var vertices = decal.Vertices;
                    for (var j = 0; j < boxSize; j++)
                    {
                        for (var i = 0; i < boxSize; i++)
                        {
                            // Grid points past the heightmap edge are clamped to the border: cx=1
                            // with decalRadius 3 starts at -2, which is clamped to 0.
                            var x = (int)MathHelper.Clamp(cx - decalRadius + i, 0, terrain.HeightMapWidth - 1);
                            var z = (int)MathHelper.Clamp(cz - decalRadius + j, 0, terrain.HeightMapHeight - 1);
                            // Each point sits 0.01 above the terrain height sample.
                            var wp = new Vector3(x, terrain.HeightData[x, z] + .01f, -z);
                            vertices[i + j * boxSize].Position = wp;
                            vertices[i + j * boxSize].Color = Color.White;
                        }
                    }
                }
            }
        }
    }
}
