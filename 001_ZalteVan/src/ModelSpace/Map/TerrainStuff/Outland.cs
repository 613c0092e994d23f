/*
 * Builds and draws one textured piece of the band around a height-mapped terrain; the section
 * number 0–7 picks one of four edge strips or four corner quads. The constructor stores the
 * section and device, then SetupOutlandVertices reads the terrain's border heights from heightData
 * and fills a vertex and index buffer for a triangle strip joining that border to a flat outer
 * edge at height 50. Draw renders the strip with an unlit, textured BasicEffect using the caller's
 * matrices, and draws nothing when the section number was outside 0–7.
 */
using ZalteVan.ViewSpace.Cameras;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Map.TerrainStuff
{
    public class Outland
    {
        /// <summary>
        /// Set only when Section is 0–7 and the buffers were built; Draw returns at once while it
        /// is false.
        /// </summary>
        private bool InitializedOk;
        private int NumVertices;
        private int PrimitiveCount;
        private readonly BasicEffect BasicEffect;
        private readonly GraphicsDevice Device;
        private readonly Texture2D Texture;
        private VertexBuffer OutlandVertexBuffer;
        private readonly VertexDeclaration OutlandVertexDeclaration;
        private IndexBuffer OutlandIndexBuffer;
        /// <summary>
        /// 0/1 are strips along rows 0 and height-1, 2/3 are strips along columns 0 and width-1,
        /// and 4–7 are corner quads.
        /// </summary>
        private readonly int Section;

        public Outland(int _section, GraphicsDevice _device, Texture2D _texture, int widthOfTerrain, int heightOfTerrain,
                       float[,] heightData)
        {
            Section = _section;
            Device = _device;
            BasicEffect = new BasicEffect(Device, null);
            Texture = _texture;
            SetupOutlandVertices(Device, widthOfTerrain, heightOfTerrain, heightData);

            OutlandVertexDeclaration = new VertexDeclaration(Device, VertexPositionTexture.VertexElements);
        }

        private void SetupOutlandVertices(GraphicsDevice aDevice, int width, int height, float[,] heightData)
        {
            // Placeholder arrays; every section 0–7 replaces them, and for other sections they are
            // never uploaded.
            int[] indices = new int[2]; // indices array for the triangle strip thats to be drawn
            VertexPositionTexture[] vert = new VertexPositionTexture[2];
            // h is the fixed height of the outer edge, and d is set to the terrain width; every
            // piece reaches d units outward, along z and x alike.
            const float h = 50;
            int d = width;
            Vector3 vpos;
            Vector2 texpos;
            Vector3 vpos2;
            Vector2 texpos2;
            if (Section == 0 || Section == 1) // outland to the -Z or +Z
            {
                vert = new VertexPositionTexture[width*2];
                indices = new int[width*2];
                int count = 0;
                // Section 0 uses row 0 with its outer vertices at z = +d; section 1 uses the last
                // row, at z = -(height-1), and reaches to z = -(height-1) - d.
                int row = Section == 1 ? height - 1 : 0;
                for (int i = 0; i < width; i++)
                {
                    if (Section == 1)
                    {
                        vpos = new Vector3(i, heightData[i, row], -row) + new Vector3(0, 0, Section == 1 ? 0 : d);
                        // v runs from 0 to 1 along the edge, e.g. width 5 gives 0, 0.25, 0.5,
                        // 0.75, 1; this needs a width of at least 2.
                        texpos = new Vector2(0, (float) i/(width - 1));
                        vpos2 = new Vector3(i, h, -row) + new Vector3(0, 0, Section == 1 ? -d : 0);
                        texpos2 =
                            new Vector2(1, (float) i/(width - 1));
                    }
                    else
                    {
                        // Section 0 lists the outer vertex before the terrain vertex, the reverse
                        // of section 1, and swapping the pair reverses the winding of every
                        // triangle in the strip.
                        vpos = new Vector3(i, h, -row) + new Vector3(0, 0, Section == 1 ? 0 : d);
                        texpos = new Vector2(0, (float) i/(width - 1));
                        vpos2 = new Vector3(i, heightData[i, row], -row) + new Vector3(0, 0, Section == 1 ? -d : 0);
                        texpos2 =
                            new Vector2(1, (float) i/(width - 1));
                    }
                    // Indices just count 0, 1, 2 and so on, so the strip follows vertex order,
                    // alternating between the terrain edge and the outer edge.
                    indices[count] = count;
                    vert[count++] = new VertexPositionTexture(vpos, texpos);

                    indices[count] = count;
                    vert[count++] = new VertexPositionTexture(vpos2, texpos2);
                }
                InitializedOk = true;
            }
            else if (Section == 2 || Section == 3)
            {
                vert = new VertexPositionTexture[height*2];
                indices = new int[height*2];
                int count = 0;
                // Section 2 uses column 0 with its outer vertices at x = -d; section 3 uses column
                // width-1 with its outer vertices at x = width-1+d.
                int col = Section == 3 ? width - 1 : 0;
                for (int i = 0; i < height; i++)
                {
                    if (Section == 3)
                    {
                        vpos = new Vector3(col, h, -i) + new Vector3(Section == 3 ? d : 0, 0, 0);
                        texpos = new Vector2(0, (float) i/(height - 1));
                        vpos2 = new Vector3(col, heightData[col, i], -i) + new Vector3(Section == 3 ? 0 : -d, 0, 0);
                        texpos2 =
                            new Vector2(1, (float) i/(height - 1));
                    }
                    else
                    {
                        // Here the terrain vertex comes first, while section 3 puts the outer
                        // vertex first.
                        vpos = new Vector3(col, heightData[col, i], -i) + new Vector3(Section == 3 ? d : 0, 0, 0);
                        texpos = new Vector2(0, (float) i/(height - 1));
                        vpos2 = new Vector3(col, h, -i) + new Vector3(Section == 3 ? 0 : -d, 0, 0);
                        texpos2 =
                            new Vector2(1, (float) i/(height - 1));
                    }
                    indices[count] = count;
                    vert[count++] = new VertexPositionTexture(vpos, texpos);

                    indices[count] = count;
                    vert[count++] = new VertexPositionTexture(vpos2, texpos2);
                }
                InitializedOk = true;
            }
            else if (Section == 4 || Section == 5 || Section == 6 || Section == 7)
            // x1, z1    x1, z2   corners of this outland square
            // x2, z1   x2, z2
            {
                // Four vertices in strip order 0,1,2,3 give two triangles, (0,1,2) and (1,2,3),
                // covering the corner square between two neighbouring strips.
                vert = new VertexPositionTexture[4];
                indices = new[] {0, 1, 2, 3};

                float x1 = 0;
                float x2 = 0;
                float z1 = 0;
                float z2 = 0;
                // Each corner vertex sits at h except the one touching the terrain's corner, which
                // takes that corner's height.
                float[] h1 = new[] {h, h, h, h}; // heightdata, if needed
                if (Section == 4)
                {
                    x1 = 0;
                    x2 = -d;
                    z1 = 0;
                    z2 = d;
                    h1[0] = heightData[(int) x1, (int) z1];
                }
                else if (Section == 5)
                {
                    x1 = width - 1 + d;
                    x2 = width - 1;
                    z1 = 0;
                    z2 = d;
                    h1[2] = heightData[(int) x2, (int) z1];
                }
                else if (Section == 6)
                {
                    x1 = width - 1 + d;
                    x2 = width - 1;
                    z1 = -height + 1 - d;
                    z2 = -height + 1;
                    // z2 is -(height-1), so -(int)z2 is the last row index; e.g. height 64 gives
                    // z2 = -63 and row 63.
                    h1[3] = heightData[(int) x2, -(int) z2];
                }
                else if (Section == 7)
                {
                    x1 = 0;
                    x2 = -d;
                    z1 = -height + 1 - d;
                    z2 = -height + 1;
                    h1[1] = heightData[(int) x1, -(int) z2];
                }
                vert[0] = new VertexPositionTexture(new Vector3(x1, h1[0], z1), new Vector2(0, 0));
                vert[1] = new VertexPositionTexture(new Vector3(x1, h1[1], z2), new Vector2(0, 1));
                vert[2] = new VertexPositionTexture(new Vector3(x2, h1[2], z1), new Vector2(1, 0));
                vert[3] = new VertexPositionTexture(new Vector3(x2, h1[3], z2), new Vector2(1, 1));
                InitializedOk = true;
            }

            if (InitializedOk)
            {
                // Indices are 32-bit ints, and the vertex buffer is sized in bytes as the vertex
                // count times the vertex stride.
                OutlandIndexBuffer = new IndexBuffer(aDevice, typeof (int), indices.Length, BufferUsage.WriteOnly);
                OutlandIndexBuffer.SetData(indices);
                OutlandVertexBuffer = new VertexBuffer(aDevice, vert.Length*VertexPositionTexture.SizeInBytes,
                                                       BufferUsage.WriteOnly);
                OutlandVertexBuffer.SetData(vert);
                NumVertices = vert.Length;
                // A triangle strip of n vertices yields n-2 triangles: a 64-wide edge has 128
                // vertices and 126 triangles, and a corner quad has 2.
                PrimitiveCount = NumVertices - 2;
            }
        }

        public void Draw(GameTime gameTime, Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix,
                         QuakeCamera fpsCam)
        {
            // Set effect variables
            if (!InitializedOk) return;
            BasicEffect.World = worldMatrix;
            BasicEffect.View = viewMatrix;
            BasicEffect.Projection = projectionMatrix;
            BasicEffect.Texture = Texture;
            // With lighting disabled the texture colour is drawn unshaded; the light and ambient
            // values set below only affect the output if LightingEnabled is turned on.
            BasicEffect.TextureEnabled = true;
            BasicEffect.LightingEnabled = false;
            Vector3 light = new Vector3(1.0f, -1.0f, 1.0f);
            light.Normalize();
            BasicEffect.DirectionalLight0.Direction = light;
            BasicEffect.DirectionalLight0.Enabled = true;
            BasicEffect.AmbientLightColor = new Vector3(0.8f, 0.8f, 0.8f);
            BasicEffect.DirectionalLight1.Enabled = false;
            BasicEffect.DirectionalLight2.Enabled = false;
            BasicEffect.SpecularColor = new Vector3(0.0f, 0.0f, 0.0f);

            // The XNA effect model calls Begin on the effect, then Begin/End around each pass's
            // draw, then End on the effect.
            BasicEffect.Begin();
            foreach (EffectPass pass in BasicEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // The stream source, index buffer and vertex declaration are set before each draw,
                // so it uses this piece's buffers whatever the device held before.
                Device.Vertices[0].SetSource(OutlandVertexBuffer, 0, VertexPositionTexture.SizeInBytes);
                Device.Indices = OutlandIndexBuffer;
                Device.VertexDeclaration = OutlandVertexDeclaration;
                Device.DrawIndexedPrimitives(PrimitiveType.TriangleStrip, 0, 0, NumVertices, 0, PrimitiveCount);
                pass.End();
            }
            BasicEffect.End();
        }
    }
}
