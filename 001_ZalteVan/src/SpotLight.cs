/*
 * Plain data for one spot light: placement, strength, cone shape, and view and projection
 * matrices, with no behavior.
 */
using Microsoft.Xna.Framework;

namespace ZalteVan
{
    internal struct SpotLight
    {
        public Vector3  Position;
        public float    Strength;
        public Vector3  Direction;
        public float    ConeAngle;
        public float    ConeDecay;
        public Matrix   ViewMatrix;
        public Matrix   ProjectionMatrix;
    } // end of struct SpotLight
}
