using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan
{
    /// <summary>
    /// A custom vertex declaration type that uses three components for position, two for
    /// the texture coordinates, three for the normal and three for the tangent vector.
    /// Tangent vectors are needed for normal mapping.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct VertPosTexNormTan
    {
        #region VertPosTexNormTan Members

        // Position, normal and tangent are 3D vectors.  Normal mapping requires that
        // we also access the tangent vectors for each vertex.
        public Vector3 Position;
        public Vector2 TexCoords;           
        public Vector3 Normal;
        public Vector3 Tangent;

        // Define the VertexElements that make up this vertex declaration:
        public static readonly VertexElement[] VertexElements = new[]
        {
            // Stream 0, Offset 0, 3 floats, Position in Usage Index 0
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            // Stream 0, Offset 12, 2 floats, TextureCoordinate in Usage Index 0
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            // Stream 0, Offset 20, 3 floats, Normal in Usage Index 0
            new VertexElement(0, 20, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            // Stream 0, Offset 32, 3 floats, Tangent in Usage Index 0
            new VertexElement(0, 32, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Tangent, 0)
        };

        public static readonly int SizeInBytes = sizeof(float) * (3 + 2 + 3 + 3);

        public VertPosTexNormTan(Vector3 position, Vector2 texCoords, Vector3 normal, Vector3 tangent)
        {
            Position = position;
            Normal = normal;
            TexCoords = texCoords;
            Tangent = tangent;
        }

        #endregion VertNormTexTan Members
    }
}
