/*
 * Converts a rotation, given as a matrix or a quaternion, into an angle vector. Forward and up are
 * rotated by the quaternion. The rotated forward gives the X and Y angles. The up vector, with
 * those two rotations undone, gives the Z angle.
 */
using System;
using Microsoft.Xna.Framework;

namespace ZalteVan.DORVADEX.Euclid
{
    internal class AngleCalculator
    {
        /// <summary>
        /// X is the elevation of the normalized direction (asin of its Y). Y is its heading, where
        /// Vector3.Forward (0,0,-1) gives atan2(0,1) = 0. Z stays 0.
        /// </summary>
        private static Vector3 AngleTo(Vector3 from, Vector3 location)
        {
            Vector3 angle = new Vector3();
            Vector3 v3 = Vector3.Normalize(location - from);
            angle.X = (float) Math.Asin(v3.Y);
            angle.Y = (float) Math.Atan2(-v3.X, -v3.Z);
            return angle;
        }

        public static Vector3 QuaternionToEulerAngleVector3(Quaternion rotation)
        {
            Vector3 v = Vector3.Transform(Vector3.Forward, rotation);
            Vector3 h = Vector3.Transform(Vector3.Up, rotation);
            Vector3 p = AngleTo(new Vector3(), v);
            // This branch only runs when forward points exactly straight up. Heading then comes
            // from the up vector and roll is 0.
            if (p.X == MathHelper.PiOver2)       //Looking straight up or down
            {
                p.Y = (float) Math.Atan2(h.X, h.Z);
                p.Z = 0;
            }
            else if (p.X == -MathHelper.PiOver2)
            {
                p.Y = (float) Math.Atan2(-h.X, -h.Z);
                p.Z = 0;
            }
            else
            {
                // Yaw is undone first, then pitch, so that the remaining tilt of the up vector is
                // the roll.
                h = Vector3.Transform(h, Matrix.CreateRotationY(-p.Y));
                h = Vector3.Transform(h, Matrix.CreateRotationX(-p.X));
                p.Z = (float)Math.Atan2(-h.Z, h.Y);
            }
            return p;
        }

        public static Vector3 MatrixToEulerAngleVector3(Matrix Rotation)
        {
            Vector3 pos;
            Quaternion quat;
            // Scale and translation are both written into pos and thrown away. Only the quaternion
            // is used.
            Rotation.Decompose(out pos, out quat, out pos);
            Vector3 v = QuaternionToEulerAngleVector3(quat);
            return v;
        }
    }
}
