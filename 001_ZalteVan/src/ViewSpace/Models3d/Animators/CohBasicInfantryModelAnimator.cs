/*
 * Chooses which clip an infantry model plays from the piece's movement, carrying, activity and
 * caution state. Update advances the controller. When the current clip ends or no longer matches
 * the state, it refreshes the state through UpdateState, gets a clip name from
 * GetAnimationDescription and starts that clip. Both the instant-change test and the clip choice
 * check dying, riding a carrier, firing, running, stance transitions and idling in that priority
 * order. One-shot flags such as Attacking and the crouch transitions are cleared once their clip
 * is chosen.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX.RandomNumbers;
using XNAnimation;
using XNAnimation.Controllers;

namespace ZalteVan.ViewSpace.Models3d.Animators
{
    /// <summary>
    /// This class has only one responsibility:
    /// Switch animation clips as required and that's it!
    /// </summary>
    public class CohBasicInfantryModelAnimator : SuperModelAnimatorBase
    {
        private const string FireBaseName = "Fire";

        private const string DieName = "Die";

        private const string StandIdle1Name = "StandIdle1";

        private const string CrouchDie1Name = "CrouchDie1";

        private const string CrouchDie2Name = "CrouchDie2";

        private const string StandDie2 = "StandDie2";

        private const string StandDie3 = "StandDie3";

        private const string CrouchFireName = "CrouchFire";

        private const string StandFireName = "StandFire";

        private const string SitName = "SitOnTank1";

        private const string RunName = "Run";

        private const string CrouchToStandTransitionName = "CrouchToStandTransition";
        private const string StandToCrouchTransitionName = "StandToCrouchTransition";
        private const string CrouchIdle1Name = "CrouchIdle1";
        private const string CrouchIdle2Name = "CrouchIdle2";
        private const string CrouchIdle3Name = "CrouchIdle3";
        private const string StandIdle2Name = "StandIdle2";
        private const string StandIdle3Name = "StandIdle3";
        private const string StandIdle4Name = "StandIdle4";
        private const string StandIdle5Name = "StandIdle5";

        private bool Running;

        private bool Crouching;

        private bool TankSitting;

        private bool CrouchToStand;

        private bool StandToCrouch;

        public CohBasicInfantryModelAnimator(Piece piece, SkinnedModel skinnedModel) :
            base(piece, skinnedModel)
        {
            // Starts the standing idle clip directly. LastUpdateTime is still null, so the first
            // Update only records the time, and clip switching begins with the second call.
            AnimationController.StartClip(SkinnedModel.AnimationClips[StandIdle1Name]);
        }

        public override void Update(GameTime gameTime, Context context)
        {
            if (LastUpdateTime != null && AnimationController != null)
            {
                SetUpdateAnimations();
                // The controller advances only when animations are enabled, except on the very
                // first pass, so the initial pose gets applied.
                if ((UpdateAnimations.HasValue && UpdateAnimations.Value) || !this.HaveDoneFirstAnimation)
                {
                    this.HaveDoneFirstAnimation = true;
                    this.AnimationController.Update(gameTime.ElapsedGameTime, Matrix.Identity);
                }

                // A Die clip that has finished while dying is left alone, so with looping off its
                // last frame holds as the corpse pose.
                if (AnimationController.HasFinished || this.DoWeNeedInstantAnimationChange())
                {
                    // If it IS dying, don't KEEP switching the animation
                    if (!((this.AnimationController.HasFinished && this.Dying) && AnimationController.AnimationClip.Name.Contains(DieName)))
                    {
                        // UpdateState recomputes Crouching from the piece on every pass, so the
                        // occasional switch to standing below affects only the clip chosen now. On
                        // the next pass, if the piece still qualifies, Crouching turns true again
                        // against a false wasCrouching and queues a StandToCrouch transition.
                        UpdateState(this.Piece, context);

                        // set to standing if we're crouching
                        if (this.Crouching && FluffyRandGen.NextFloat() < 0.05f)
                        {
                            this.Crouching = false;
                        }

                        bool backwards;
                        string action = GetAnimationDescription(out backwards);

                        // GetAnimationDescription always reports false here, so playback stays
                        // forward.
                        AnimationController.PlaybackMode = backwards ? PlaybackMode.Backward : PlaybackMode.Forward;
                        AnimationController.StartClip(this.SkinnedModel.AnimationClips[action]);
                        AnimationController.LoopEnabled = false;
                        // Advancing right after StartClip shows the new clip in this same pass
                        // instead of keeping the old pose until the next Update.
                        AnimationController.Update(gameTime.ElapsedGameTime, Matrix.Identity);

                        AnimationController.Speed = 1.0f;
                    }
                }
            }

            // Recorded even on the first call, which is what enables the branch above from the
            // second call onward.
            LastUpdateTime = gameTime;
        }

        protected override bool DoWeNeedInstantAnimationChange()
        {
            // True when the current clip no longer fits the top-priority state; while dying, any
            // clip whose name lacks Die, such as StandFire, is cut off at once.
            if (this.Dying)
            {
                return !AnimationController.AnimationClip.Name.Contains(DieName);
            }
            else if (this.TankSitting)
            {
                return !AnimationController.AnimationClip.Name.Contains(SitName);
            }
            else if (this.Attacking)
            {
                return !AnimationController.AnimationClip.Name.Contains(FireBaseName);
            }
            else
            {
                // Otherwise a change is needed when movement has started or stopped since
                // UpdateState last set Running: moving with Running false, or stopped with Running
                // true.
                var b = !((Piece.FlyPiece.IsMoving || Piece.Animator.IsAnimating()) == this.Running);
                return b;
            }
        }

        /// <summary>
        /// Picks the clip by the same priority as the instant-change test and clears the one-shot
        /// flags it uses. A fire or transition clip therefore plays once, and the next finish falls
        /// through to running or idle. Running outranks the transitions, so a stance change flagged
        /// while moving waits until movement stops.
        /// </summary>
        private string GetAnimationDescription(out bool animationBackwards)
        {
            animationBackwards = false;

            string animationString;
            if (this.Dying)
            {
                // The death clip matches the stance held when dying and is drawn at random from
                // two variants.
                if (this.Crouching)
                {
                    var list = new List<string>() {CrouchDie1Name, CrouchDie2Name};
                    animationString = list.GetSingleRandom(FluffyRandGen.GetRandom());
                }
                else
                {
                    var list = new List<string>() {StandDie2, StandDie3};
                    animationString = list.GetSingleRandom(FluffyRandGen.GetRandom());
                }
            }
            else if (TankSitting)
            {
                animationString = SitName;
            }
            else if (Attacking)
            {
                animationString = this.Crouching ? CrouchFireName : StandFireName;
                this.Attacking = false;
            }
            else if (this.Running)
            {
                animationString = RunName;
            }
            else if (CrouchToStand)
            {
                animationString = CrouchToStandTransitionName;
                CrouchToStand = false;
            }
            else if (StandToCrouch)
            {
                animationString = StandToCrouchTransitionName;
                StandToCrouch = false;
            }
            else if (this.Crouching)
            {
                var list = new List<string>() {CrouchIdle1Name, CrouchIdle2Name, CrouchIdle3Name};
                animationString = list.GetSingleRandom(FluffyRandGen.GetRandom());
            }
            else
            {
                var list = new List<string>() {StandIdle1Name, StandIdle2Name, StandIdle5Name};
                animationString = list.GetSingleRandom(FluffyRandGen.GetRandom());
            }

            return animationString;
        }

        private void UpdateState(Piece piece, Context context)
        {
            // Either flying movement or an active piece animator counts as running.
            this.Running = piece.FlyPiece.IsMoving || piece.Animator.IsAnimating();

            var wasCrouching = this.Crouching;
            // Crouch only when the piece has not moved uncautiously and no player has it active;
            // once any player has it active, the model stands.
            this.Crouching = (!piece.MovedUncautiously && 
                              !context.AnyPlayerHasActive(piece));

            // A change of stance queues the matching transition clip, which
            // GetAnimationDescription plays after any higher-priority state.
            if (wasCrouching != this.Crouching)
            {
                if (this.Crouching)
                {
                    this.StandToCrouch = true;
                }
                else
                {
                    this.CrouchToStand = true;
                }
            }

            // Carried pieces use the sitting clip, which outranks firing and running.
            if (piece.Carrier.IsCarried())
            {
                this.TankSitting = true;
            }
            else
            {
                this.TankSitting = false;
            }
        }
    }
}
