/*
 * Holds the state every piece animator shares: a non-looping AnimationController over the model's
 * skeleton, the piece, and the attack and death flags that subclasses read when choosing clips.
 * Attack and Die only raise flags, and a subclass's Update turns them into clip changes. Die
 * records where the piece stood so the body can stay there, and RaiseFromDead clears both the flag
 * and the pose. Whether animations play is read once from the game options into a static flag that
 * all animators share.
 */
using Microsoft.Xna.Framework;
using ZalteVan.ModelSpace;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Pieces;
using XNAnimation;
using XNAnimation.Controllers;

namespace ZalteVan.ViewSpace.Models3d.Animators
{
    /// <summary>
    /// This class has only one responsibility:
    /// Switch animation clips as required and that's it!
    /// </summary>
    public abstract class SuperModelAnimatorBase : ISuperModelAnimator
    {
        public enum HowRideVehicles
        {
            AsPassenger,
            InTurret,
            Towed
        }

        private int ActiveAnimationClipIndex;

        public AnimationController AnimationController { get; private set; }

        protected SkinnedModel SkinnedModel;

        protected GameTime LastUpdateTime;
        protected Piece Piece;

        public Matrix? DeadWorldMatrix { get; protected set; }

        protected static bool? UpdateAnimations;
        /// <summary>
        /// Lets a subclass advance the controller once even when animations are turned off, so the
        /// starting clip is applied.
        /// </summary>
        protected bool HaveDoneFirstAnimation = false;

        protected bool Attacking;
        protected bool Dying;

        protected SuperModelAnimatorBase(Piece piece, SkinnedModel skinnedModel)
        {
            this.Piece = piece;

            this.SkinnedModel = skinnedModel;

            // Looping is off so that HasFinished turns true at the end of each clip, which
            // subclasses use as the cue to pick the next one.
            this.AnimationController = new AnimationController(this.SkinnedModel.SkeletonBones)
                                           {
                                               LoopEnabled = false,
                                               TranslationInterpolation = InterpolationMode.Linear,
                                               OrientationInterpolation = InterpolationMode.Spherical,
                                               ScaleInterpolation = InterpolationMode.Linear
                                           };
        }

        public void SetAnimation(int anim)
        {
            // Out-of-range indices are clamped rather than rejected: with five clips, 7 plays clip
            // 4 and -2 plays clip 0.
            this.ActiveAnimationClipIndex = (int)MathHelper.Clamp(anim, 0, this.SkinnedModel.AnimationClips.Count - 1);
            this.AnimationController.StartClip(this.SkinnedModel.AnimationClips.Values[this.ActiveAnimationClipIndex]);
            this.AnimationController.LoopEnabled = false;
        }

        public virtual void Attack()
        {
            this.Attacking = true;
        }

        public virtual void Die()
        {
            this.Dying = true;
            // Only the first call records the pose, so repeated Die calls keep the position from
            // the first death. RaiseFromDead clears it to allow a fresh capture.
            if (!DeadWorldMatrix.HasValue)
            {
                this.DeadWorldMatrix = Piece.WorldMatrix;
            }
        }

        public virtual bool IsDead()
        {
            return this.Dying;
        }

        protected static void SetUpdateAnimations()
        {
            // Read once from the option manager and shared by all animators through the static
            // field; this class never reads it again afterwards.
            if (!UpdateAnimations.HasValue)
            {
                UpdateAnimations = ModelSpace.GameOptions.OptionManager.Instance.ShowAnimations();
            }
        }

        /// <summary>
        /// Subclasses must override this
        /// because only they know what their animations are
        /// </summary>
        public abstract void Update(GameTime gameTime, Context context);

        /// <summary>
        /// Subclasses must override this
        /// because only they know what their animations are
        /// </summary>
        protected abstract bool DoWeNeedInstantAnimationChange();

        public void RaiseFromDead()
        {
            this.DeadWorldMatrix = null;
            this.Dying = false;
        }

        public virtual HowRideVehicles HowDoWeRideVehicles()
        {
            return HowRideVehicles.AsPassenger;
        }

        public virtual bool CanDieAsCasualty()
        {
            return true;
        }
    }
}
