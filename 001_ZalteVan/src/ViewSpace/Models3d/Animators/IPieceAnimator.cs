/*
 * Animates a piece's model: it fires from its own world position at a target and turns between
 * facings. It also exposes turret and barrel angles, hatch state, and animating or attacking flags
 * that can be checked after each Update.
 */
using ZalteVan.ModelSpace.Map.Coordinates;
using Microsoft.Xna.Framework;
namespace ZalteVan.ViewSpace.Models3d.Animators
{
    public interface IPieceAnimator
    {
        /// <summary>
        /// Coordinates of target and attacker.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="us"></param>
        void FireAt(WorldCoord target, WorldCoord us);

        void ChangeFace(float oldFace, float newFace);

        /// <summary>
        /// GetFace returns a nullable float, so callers must handle the case where no facing is
        /// available.
        /// </summary>
        float? GetFace();

        void Update(GameTime gameTime);

        bool IsAnimating();

        bool IsAttacking();

        void StopRotate();

        float GetTurretAngle();

        float GetBarrelAngle();

        void MakeTurretForward();

        bool IsTankHatchOpen();
    }
}
