using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Cameras;

namespace ZalteVan.ModelSpace.Map.TerrainStuff
{
    /// <summary>
    /// Subdivides a Terrain into smaller grids that are more tractable.
    /// </summary>
    public class SubGrid
    {
        /// <summary>
        /// The GraphicsDevice to use for drawing subgrids.
        /// </summary>
        private readonly GraphicsDevice Device;

        /// <summary>
        /// The VertexBuffer to store the vertices needed to render the subgrid.
        /// </summary>
        private VertexBuffer TerrainVertexBuffer;

        /// <summary>
        /// The bounding box of the subgrid.
        /// </summary>
        public BoundingBox BoundingBox = new BoundingBox();

        /// <summary>
        /// The IndexBuffer that contains triangle indices used to render the
        /// subgrid.
        /// </summary>
        private IndexBuffer TerrainIndexBuffer;

        /// <summary>
        /// Stores the VertexDeclaration used to draw the subgrid.
        /// </summary>
        private readonly VertexDeclaration TerrainVertexDeclaration;

        /// <summary>
        /// The section of the world overall heightfield held by this subgrid.
        /// </summary>
        private Rectangle WorldRect;

        /// <summary>
        /// The width of the subgrid.
        /// </summary>
        private readonly int Width;

        /// <summary>
        /// The height of the subgrid.
        /// </summary>
        private readonly int Height;

        /// <summary>
        /// Ctor. Determines the subgrid's vertices and indices, builds index
        /// and vertex buffers from these values, then stores the buffers
        /// for fast rendering later.
        /// </summary>
        /// <param name="device">
        /// Stored for responsibility dissociation (SubGrid takes responsibility
        /// for building its own data).
        /// </param>
        /// <param name="startx">
        /// The topmost left-most index on 2dVertexBuffer this subgrid will use.
        /// </param>
        /// <param name="startz">
        /// The starting index along the z axis this subgrid will use.
        /// </param>
        /// <param name="width">
        /// The width of this subgrid along the x axis.
        /// </param>
        /// <param name="height">
        /// The depth along the z axis.
        /// </param>
        /// <param name="heightData">
        /// The heights the subgrid uses for its vertex positions.
        /// </param>
        /// <param name="terrainVertices2D">
        /// Builds its vertex buffer from this 2D array of vertices.
        /// </param>
        /// <param name="terrainVertexDeclaration">
        /// Stored for responsibility dissociation (SubGrid takes responsibility
        /// for building its own data).
        /// </param>
        public SubGrid(GraphicsDevice device, int startx, int startz, int width, int height,
			float[,] heightData, VertexPositionNormalTexture[,] terrainVertices2D, 
			VertexDeclaration terrainVertexDeclaration)
        {
            Device = device;
            TerrainVertexDeclaration = terrainVertexDeclaration;
            Width = width;
            Height = height;

            // build vertex and buffers
			VertexPositionNormalTexture[] vertices = CreateTerrainVertices(startx, startz, width, height, heightData, terrainVertices2D);
            int[] indices = CreateTerrainIndices(width, height, heightData);
            CreateBuffers(vertices, indices);
        }

        /// <summary>
        /// Builds vertex data according to parameters. Vertices are pulled
        /// from 'terrainVertices2D' parameter.
        /// </summary>
        private VertexPositionNormalTexture[] CreateTerrainVertices(int startx, int startz, int width, int height, 
			float[,] HeightData, VertexPositionNormalTexture[,] terrainVertices2D)
        {
            WorldRect = new Rectangle(startx, startz, width, height);
            BoundingBox.Max.X = float.MinValue;
            BoundingBox.Max.Y = float.MinValue;
            BoundingBox.Max.Z = float.MinValue;
            BoundingBox.Min.X = float.MaxValue;
            BoundingBox.Min.Y = float.MaxValue;
            BoundingBox.Min.Z = float.MaxValue;

            int terrainWidth = HeightData.GetLength(0);
            int terrainHeight = HeightData.GetLength(1);

            var vertices = new VertexPositionNormalTexture[width * height];

            int i = 0;
            for (int z = startz; z < startz + height; z++)
            {
                for (int x = startx; x < startx + width; x++)
                {
                    float h = HeightData[x, z];
                    Vector3 position = new Vector3(x, h, -z);
					Vector3 normal = terrainVertices2D[x, z].Normal;
					var textureCoordinate = new Vector2((float)(terrainWidth - 1 - x) / (terrainWidth - 1), (float)z / (terrainHeight - 1));

					vertices[i++] = new VertexPositionNormalTexture(position, normal, textureCoordinate);
                    if (BoundingBox.Min.X > x) BoundingBox.Min.X = x;
                    if (BoundingBox.Min.Z > -z) BoundingBox.Min.Z = -z;
                    if (BoundingBox.Min.Y > h) BoundingBox.Min.Y = h;
                    if (BoundingBox.Max.X < x) BoundingBox.Max.X = x;
                    if (BoundingBox.Max.Z < -z) BoundingBox.Max.Z = -z;
                    if (BoundingBox.Max.Y < h) BoundingBox.Max.Y = h;
                }
            }
            return vertices;
        }

        /// <summary>
        /// Builds an index data for the supplided dimensions and named params.
        /// </summary>
        /// <returns>
        /// An integer array that provides the triangle strip draw surface for
        /// the subgrid.
        /// </returns>
        private static int[] CreateTerrainIndices(int width, int height, float[,] heightData)
        {
            heightData.GetLength(0);
            heightData.GetLength(1);

            int numIndices = width * 2 * (height - 1);
            var indices = new int[numIndices];
            int i = 0;
            for (int x = 0; x < height - 1; x++)
            {
                for (int z = 0; z < width; z++)
                {
                    indices[i++] = z + x * width;
                    indices[i++] = z + (x + 1) * width;
                }
                x++;
                if (x < height - 1)
                {
                    for (int z = width - 1; z >= 0; z--)
                    {
                        indices[i++] = z + (x + 1) * width;
                        indices[i++] = z + x * width;
                    }
                }
            }
            return indices;
        }

        /// <summary>
        /// Generates vertex normals on-the-fly, without the help of a library.
        /// </summary>
        /// <param name="vertices">
        /// Array of vertices for which to build normals.
        /// </param>
        /// <param name="indices">
        /// An array of indices for which to build normals.
        /// </param>
        /// <returns>
        /// The vertices with their normals set.
        /// </returns>
        private static VertexPositionNormalTexture[] GenerateNormalsForTriangleStrip(VertexPositionNormalTexture[] vertices, int[] indices)
        {
            for (int i = 0; i < vertices.Length; i++)
                vertices[i].Normal = new Vector3(0, 0, 0);

            bool IsEven = false;

            for (int i = 2; i < indices.Length; i++)
            {
                Vector3 firstVec = vertices[indices[i - 1]].Position - vertices[indices[i]].Position;
                Vector3 secondVec = vertices[indices[i - 2]].Position - vertices[indices[i]].Position;
                Vector3 normal = Vector3.Cross(firstVec, secondVec);
                normal.Normalize();
                if (IsEven)
                    normal *= -1;

                if (!float.IsNaN(normal.X))
                {
                    vertices[indices[i]].Normal += normal;
                    vertices[indices[i - 1]].Normal += normal;
                    vertices[indices[i - 2]].Normal += normal;
                }
                IsEven = !IsEven;
            }

            for (int i = 0; i < vertices.Length; i++)
                vertices[i].Normal.Normalize();

            return vertices;
        }

        /// <summary>
        /// Builds vertex and index buffers for SubGrid using data built in
        /// SubGrid's constructor. These buffers are stored as members so that
        /// they may be used by the draw method.
        /// </summary>
        private void CreateBuffers(VertexPositionNormalTexture[] vertices, int[] indices)
        {
            TerrainVertexBuffer = new VertexBuffer(Device, VertexPositionNormalTexture.SizeInBytes * vertices.Length,
                BufferUsage.WriteOnly);
            TerrainVertexBuffer.SetData(vertices);

            TerrainIndexBuffer = new IndexBuffer(Device, typeof(int), indices.Length, BufferUsage.WriteOnly);
            TerrainIndexBuffer.SetData(indices);
        }

        /// <summary>
        /// Draws the subgrid as a triangle strip with the given effect.
        /// </summary>
        /// <param name="useEffect">
        /// The Effect to use for drawing the subgrid.
        /// </param>
        /// <param name="gameTime">
        /// Not used.
        /// </param>
        /// <param name="worldMatrix">
        /// Not used.
        /// </param>
        /// <param name="viewMatrix">
        /// Not used.
        /// </param>
        /// <param name="projectionMatrix">
        /// Not used.
        /// </param>
        /// <param name="device">
        /// The graphics device to use with TerrainVertexBuffer and
        /// TerrainIndexBuffer.
        /// </param>
        /// <param name="fpsCam">
        /// Not used.
        /// </param>
        /// <param name="shadowList">
        /// Not used.
        /// </param>
        public void Draw(Effect useEffect, GameTime gameTime, Matrix worldMatrix, Matrix viewMatrix, 
			Matrix projectionMatrix, GraphicsDevice device, QuakeCamera fpsCam, Vector2[] shadowList)
        {
            useEffect.Begin();

            foreach (EffectPass pass in useEffect.CurrentTechnique.Passes)
            {
                pass.Begin();

                // Need in order
                device.Vertices[0].SetSource(TerrainVertexBuffer, 0, VertexPositionNormalTexture.SizeInBytes);
                device.Indices = TerrainIndexBuffer;
                device.VertexDeclaration = TerrainVertexDeclaration;
                device.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleStrip, 0, 0, Width * Height,
                    0, Width * 2 * (Height - 1) - 2);

                pass.End();
            }
            useEffect.End();
        }
    }
}
