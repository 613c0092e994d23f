/*
 * Computes aimed particle motion for tracers and arc heights for mortar shots. TargetVelocity
 * turns a start and target point into a velocity and a lifetime, with small random jitter on the
 * aim, speed and age; EmitterLibrary hands its Calculator and MaxAge to emitters. Parabola gives a
 * height along a path that is zero at both ends and peaks midway.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using ZalteVan.ModelSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ViewSpace.Particles;
using ZalteVan.DORVADEX.RandomNumbers;

namespace ZalteVan.Controllers
{
    #region Tracers
    internal class TargetVelocity
    {
        #region Attributes
        protected WorldCoord Velocity;
        #endregion
        #region Properties
        private float m_MaxAge;
        /// <summary>
        /// Each read rescales the stored age by (1 - TracerSpread) + draw * TracerSpread; with a
        /// spread of 0.2 and a draw of 0.5 that is 0.9 of it.
        /// </summary>
        public float MaxAge
        {
            get
            {
                float barrel = SceneEmitterRefresh.Settings.TracerSpread;
                return ((1 - barrel) + FluffyRandGen.NextFloat() * barrel) * m_MaxAge;
            }
            private set
            {
                this.m_MaxAge = value;
            }
        }
        #endregion
        #region Construction/Destruction/Initialization
        public TargetVelocity(HexMapMeasure mapMeasure, WorldCoord from, WorldCoord to, float speed, float lengthFactor)
        {
            const float offSetFactor = 0.1f;

            // The aim point is half a tile across and down, jittered by (draw - 0.5) times a tenth
            // of the half-size; for width 64 a draw of 1 gives 32 + 1.6.
            WorldCoord offset = new TexCoord(
                (float)((FluffyRandGen.NextDouble() - 0.5) * (mapMeasure.HexTileWidth / 2) * offSetFactor + mapMeasure.HexTileWidth / 2),
                (float)((FluffyRandGen.NextDouble() - 0.5) * (mapMeasure.HexTileHeight / 2) * offSetFactor + mapMeasure.HexTileHeight / 2));
            offset.y = 0;
            Vector3 distance = to + offset - from;
            distance *= lengthFactor;
            this.Velocity = (WorldCoord)distance;
            // Dividing by lengthFactor undoes the scaling above, so for a positive factor the
            // lifetime depends only on the true distance and speed: distance 12 at speed 1.5 gives
            // 12 / 1.5 / 0.06 ≈ 133.3. A factor of 0 makes this 0/0.
            this.MaxAge = distance.Length() / speed / 0.06f / lengthFactor;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Returns the stored velocity scaled by 0.97 plus 0.03 times a draw, so a draw of 0.5
        /// scales it by 0.985.
        /// </summary>
        public virtual void Calculator(out float x, out float y, out float z)
        {
            const float speedOffset = 0.97f;

            float numberOffset = speedOffset + FluffyRandGen.NextFloat() * (1 - speedOffset);
            x = Velocity.x * numberOffset;
            y = Velocity.y * numberOffset;
            z = Velocity.z * numberOffset;
        }

        #endregion
    }
    #endregion

    public static class Parabola
    {
        /// <summary>
        /// Peak height is half the full 3D distance, capped at 20: distance 10 gives 5, distance 60
        /// gives 20.
        /// </summary>
        public static float GetMaxHeight(WorldCoord start, WorldCoord end)
        {
            float distance = (end - start).Length();
            float height = System.Math.Min(20.0f, distance / 2.0f);
            return height;
        }
        /// <summary>
        /// The path fraction comes from horizontal distance, or from param itself when start and
        /// end share x and z. It is folded to p = 2|0.5 - fraction|, and the result is maxHeight *
        /// (1 - p²). With peak 20, fraction 0.25 gives p 0.5 and height 15, and fractions 0 and 1
        /// give 0. Start and end heights are not added in.
        /// </summary>
        public static float HeightAt(WorldCoord start, WorldCoord end, float maxHeight, float param)
        {
            WorldCoord actual = (end - start) * param + start;
            float definiteDistance = (float)System.Math.Sqrt((end.x - start.x) * (end.x - start.x) + (end.z - start.z) * (end.z - start.z));
            float currentDistance = (float)System.Math.Sqrt((actual.x - start.x) * (actual.x - start.x) + (actual.z - start.z) * (actual.z - start.z));
            float controlParameter = definiteDistance > 0 ? currentDistance / definiteDistance : param;
            param = 2 * System.Math.Abs(0.5f - controlParameter);
            float dif = maxHeight * param * param;
            float height = maxHeight - dif;
            return height;
        }


    }

}
