/*
 * Describes one particle vertex: a position plus two four-component texture-coordinate channels,
 * which Emitter fills with corner, birth time and maximum age, and with velocity and end velocity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ViewSpace.Particles
{
    public struct VertexParticle
    {
        public Vector3 Position { get; private set; }
        public Vector4 TexCoord { get; private set; }
        public Vector4 AdditionalInfo { get; private set; }

        public VertexParticle(Vector3 _Position, Vector4 _TexCoord, Vector4 _AdditionalInfo)
            : this()
        {
            Position = _Position;
            TexCoord = _TexCoord;
            AdditionalInfo = _AdditionalInfo;
        }

        /// <summary>
        /// Offsets follow the field sizes: 12 bytes for the Vector3, then 16 for each Vector4,
        /// ending at 44, which SizeInBytes must match.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, 28, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1)
        };

        public static readonly int SizeInBytes = 44;
    }
}
