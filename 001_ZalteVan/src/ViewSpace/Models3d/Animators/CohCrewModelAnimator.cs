/*
 * Chooses and plays skeletal animation clips for a crew piece on each frame. Update advances the
 * controller. When the current clip finishes or DoWeNeedInstantAnimationChange reports a mismatch,
 * it refreshes the movement, crouch and carried flags from the piece and context. It then picks a
 * clip name in priority order (dying, sitting, running, transitions, weapon use) and cross-fades
 * to it without looping, so each clip's end drives the next choice. Derived animators can replace
 * only the weapon-use choice, through GetWeaponUsingName.
 */
namespace ZalteVan.ViewSpace.Models3d.Animators
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using ZalteVan.ModelSpace.ContextSpace;
    using ZalteVan.ModelSpace.Pieces;
    using ZalteVan.DORVADEX;
    using ZalteVan.DORVADEX.RandomNumbers;
    using Microsoft.Xna.Framework;
    using XNAnimation;
    using XNAnimation.Controllers;

    #endregion

    public class CohCrewModelAnimator : SuperModelAnimatorBase
    {
        #region Constants

        /// <summary>
        /// Matched by substring, so any clip whose name contains it, such as UsingMaxim or
        /// UsingMortar, counts as a weapon clip while attacking.
        /// </summary>
        private const string FireBaseName = "Using";

        private const string RunName = "Run";

        protected const string CrouchIdle1Name = "CrouchIdle1";

        protected const string CrouchIdle2Name = "CrouchIdle2";

        private const string MaximName = "UsingMaxim";

        private const string Mg34Name = "UsingMG34";

        private const string LmgName = "UsingLMG";

        private const string MortarName = "UsingMortar";

        private const string Die1Name = "CrouchDie1";

        private const string Die2Name = "CrouchDie2";

        private const string SitName = "SitOnTank1";

        private const string StandingName = "StandToCrouchTransition";

        private const string CrouchingName = "CrouchToStandTransition";

        #endregion

        #region Fields

        /// <summary>
        /// Cached by UpdateState and compared with live movement to detect a start or stop of
        /// motion.
        /// </summary>
        private bool Running;

        private bool Crouching;

        private bool TankSitting;

        /// <summary>
        /// One-shot flags: GetAnimationDescription clears each one after using it.
        /// </summary>
        private bool CrouchToStand;

        private bool StandToCrouch;

        #endregion

        #region Constructors and Destructors

        public CohCrewModelAnimator(Piece piece, SkinnedModel skinnedModel)
            : base(piece, skinnedModel)
        {
            // Gives the controller a clip before the first Update, which reads AnimationClip.Name.
            AnimationController.StartClip(SkinnedModel.AnimationClips[CrouchIdle1Name]);
        }

        #endregion

        #region Public Methods and Operators

        public override void Update(GameTime gameTime, Context context)
        {
            // LastUpdateTime is null on the first call, so that call only records the time at the
            // end.
            if (LastUpdateTime != null && AnimationController != null)
            {
                SetUpdateAnimations();
                // Advances when the base flag allows it, or once unconditionally so the first pose
                // is applied.
                if (UpdateAnimations != null && UpdateAnimations.Value || !HaveDoneFirstAnimation)
                {
                    HaveDoneFirstAnimation = true;
                    AnimationController.Update(gameTime.ElapsedGameTime, Matrix.Identity);
                }

                if (AnimationController.HasFinished || DoWeNeedInstantAnimationChange())
                {
                    // Skips reselection only when a death clip has finished while dying, which
                    // leaves the body on its last frame instead of replaying.
                    if (!AnimationController.HasFinished || !Dying || !AnimationController.AnimationClip.Name.Contains("Die"))
                    {
                        UpdateState(Piece, context);
                        var backwards = false;
                        var animationName = GetAnimationDescription(out backwards);

                        AnimationController.PlaybackMode = (backwards) ? PlaybackMode.Backward : PlaybackMode.Forward;
                        AnimationController.CrossFade(SkinnedModel.AnimationClips[animationName], TimeSpan.FromSeconds(0.3f));
                        // With looping off, HasFinished becomes true at the clip's end and
                        // triggers the next choice.
                        AnimationController.LoopEnabled = false;
                        AnimationController.Update(gameTime.ElapsedGameTime, Matrix.Identity);
                        AnimationController.Speed = 1;
                    }
                }
            }

            LastUpdateTime = gameTime;
        }

        #endregion

        #region Methods

        protected override bool DoWeNeedInstantAnimationChange()
        {
            // Checks follow GetAnimationDescription's priorities; while dying or sitting, only a
            // wrong clip forces a change.
            if (Dying)
            {
                return !AnimationController.AnimationClip.Name.Contains("Die");
            }

            if (TankSitting)
            {
                return !AnimationController.AnimationClip.Name.Contains(SitName);
            }

            if (Attacking)
            {
                var clipName = AnimationController.AnimationClip.Name;
                // An attack interrupts only clips outside the weapon, crouch-idle and run clips,
                // for example a sit or transition clip.
                if (!clipName.Contains(FireBaseName) && !clipName.Contains(CrouchIdle1Name) && !clipName.Contains(CrouchIdle2Name) && !clipName.Contains(RunName))
                {
                    return true;
                }
            }

            // True when movement has started or stopped since UpdateState last set Running, e.g.
            // Running false with the piece now moving gives true.
            var noChange = (Piece.FlyPiece.IsMoving || Piece.Animator.IsAnimating()) != Running;
            return noChange;
        }

        private string GetAnimationDescription(out bool animationBackwards)
        {
            // Never set true here, so Update always plays forward.
            animationBackwards = false;
            string animationName;

            if (Dying)
            {
                var dieNames = new List<string> { Die1Name, Die2Name };
                animationName = dieNames.GetSingleRandom(FluffyRandGen.GetRandom());
            }
            else if (TankSitting)
            {
                animationName = SitName;
            }
            else if (Running)
            {
                animationName = RunName;
            }
            else if (CrouchToStand)
            {
                animationName = StandingName;
                CrouchToStand = false;
            }
            else if (StandToCrouch)
            {
                animationName = CrouchingName;
                StandToCrouch = false;
            }
            else if (Crouching)
            {
                // Both branches use the weapon clip, so the crouch flag does not change the
                // choice.
                animationName = GetWeaponUsingName();
            }
            else
            {
                animationName = GetWeaponUsingName();
            }

            return animationName;
        }

        protected virtual string GetWeaponUsingName()
        {
            string animationName = null;
            if (Piece.IsMortar)
            {
                animationName = MortarName;
            }
	            else if (Piece.MasterName.Contains("Maxim"))
	            {
		            animationName = MaximName;
	            }
	            else if (Piece.MasterName.Contains("LMG"))
	            {
		            animationName = LmgName;
	            }
            else if (Piece.IsSquad)
            {
                animationName = Mg34Name;
            }
            else
            {
                var crouchingNames = new List<string>
                {
                    CrouchIdle1Name,
                    CrouchIdle2Name
                };
                animationName = crouchingNames.GetSingleRandom(FluffyRandGen.GetRandom());
            }

            AnimationClip clip;
            // Falls back to a crouch idle when the model lacks the chosen clip, e.g. a piece named
            // with Maxim on a model without UsingMaxim.
            if (animationName == null || !SkinnedModel.AnimationClips.TryGetValue(animationName, out clip))
            {
                var crouchingNames = new List<string>
                {
                    CrouchIdle1Name,
                    CrouchIdle2Name
                };
                animationName = crouchingNames.GetSingleRandom(FluffyRandGen.GetRandom());
            }

            return animationName;
        }

        private void UpdateState(Piece piece, Context context)
        {
            // Crouched when the piece hasn't moved uncautiously and isn't among the context's
            // active pieces.
            Crouching = !piece.MovedUncautiously && !context.ActivePieces.Contains(piece);

            Running = piece.FlyPiece.IsMoving || piece.Animator.IsAnimating();
            // Being carried sets sitting, which outranks running in the clip choice.
            if (piece.Carrier.IsCarried())
            {
                TankSitting = true;
            }
            else
            {
                TankSitting = false;
            }
        }

        public override HowRideVehicles HowDoWeRideVehicles()
        {
            return HowRideVehicles.InTurret;
        }

        #endregion
    }
}
