/*
 * Defines the vertex format for billboards: position, texture coordinate, a four-float extra value
 * and a normal, laid out in declaration order. VertexElements and SizeInBytes describe the same
 * layout to the graphics device, so they must change together with the fields.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.InteropServices;

namespace ZalteVan.ViewSpace.Billboards
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexBillboard
    {
        public Vector3 Position;
        public Vector2 TexCoord;
        public Vector4 AdditionalInfo;
        public Vector3 Normal;

        public VertexBillboard(Vector3 position, Vector2 texCoord, Vector4 additionalInfo, Vector3 normal)
        {
            this.Position = position;
            this.TexCoord = texCoord;
            this.AdditionalInfo = additionalInfo;
            this.Normal = normal;
        }

        /// <summary>
        /// Offsets follow the field sizes: position 0 (12 bytes), texture coordinate 12 (8), extra
        /// value 20 (16), normal 36 (12). The extra value and the normal are passed as texture
        /// coordinate channels 1 and 2.
        /// </summary>
        public readonly static VertexElement[] VertexElements = new VertexElement[]
        {
   		    new VertexElement( 0,  0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position,      0),
   		    new VertexElement( 0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate,      0),
   		    new VertexElement( 0, 20, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate,      1),
   		    new VertexElement( 0, 36, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate,      2),
        };

        /// <summary>
        /// Equals the last offset plus its size: 36 + 12 = 48.
        /// </summary>
        public readonly static int SizeInBytes = 48;
    };
}
