using System;
using Microsoft.Xna.Framework;

namespace ZalteVan.ViewSpace.Instancing
{
    /// <summary>
    /// One drawn copy of an instanced model: its world matrix, and its tint (x, y, z) with the
    /// angle offset of its sway (w).
    /// </summary>
    [Serializable]
    public struct InstancedSceneryWorldMatrixTintSway
    {
        public Matrix InstanceTransform;
        public Vector4 TintSway;
    }
}
