/*
 * Drives the skeletal animation of a wagon driver piece. It starts in a crouched idle pose, then
 * switches to a sitting clip once Update picks a new clip. When the piece is dying, it cross-fades
 * to one of two crouch death clips chosen at random. Update is the only entry point: it relies on
 * the base class's controller, clip table, update gating and random generator, and calls
 * DoWeNeedInstantAnimationChange, UpdateState and GetAnimationDescription in that order whenever a
 * new clip is due.
 */
namespace ZalteVan.ViewSpace.Models3d.Animators
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using DORVADEX;
    using DORVADEX.RandomNumbers;
    using XNAnimation;
    using XNAnimation.Controllers;
    using ModelSpace.ContextSpace;
    using ModelSpace.Pieces;

    public class CohWagonDriverModelAnimator 
        : SuperModelAnimatorBase
    {
        #region Constructors and Destructors

        public CohWagonDriverModelAnimator(Piece piece, SkinnedModel skinnedModel)
            : base(piece, skinnedModel)
        {
            // Starts in the crouched idle pose so the first Update has a clip to advance and test.
            AnimationController.StartClip(SkinnedModel.AnimationClips[CrouchIdle1Name]);
        }

        #endregion

        #region Fields

        private bool Running;
        private bool Crouching;
        private bool Sitting;
        private bool CrouchToStand;
        private bool StandToCrouch;

        #endregion

        #region Other methods

        public override void Update(GameTime gameTime, Context context)
        {
            // Nothing animates on the very first call: LastUpdateTime is only assigned at the end,
            // so controller work begins from the second frame.
            if (LastUpdateTime != null)
            {
                if (AnimationController != null)
                {
                    SetUpdateAnimations();
                    if (UpdateAnimations.HasValue && UpdateAnimations.Value
                        || (HaveDoneFirstAnimation == false))
                    {
                        HaveDoneFirstAnimation = true;
                        // Idle clips randomly skip their advance on about 30% of frames, so they
                        // play at roughly 0.7 times normal speed; other clips advance on every
                        // gated frame.
                        if ((AnimationController.AnimationClip.Name.Contains("Idle")
                            && (FluffyRandGen.NextFloat() < 0.3f))
                            == false)
                        {
                            AnimationController.Update(gameTime.ElapsedGameTime, Matrix.Identity);
                        }
                    }

                    if (AnimationController.HasFinished || DoWeNeedInstantAnimationChange())
                    {
                        // A finished death clip on a dying piece is left alone, so no further clip
                        // is chosen after death.
                        if ((AnimationController.HasFinished && Dying && AnimationController.AnimationClip.Name.Contains("Die")) == false)
                        {
                            // Sets Sitting before the clip choice, so later
                            // DoWeNeedInstantAnimationChange checks compare against the sitting
                            // clip rather than the running test.
                            UpdateState(Piece, context);

                            var animationsBackwards = false;
                            var animationDescription = GetAnimationDescription(
                                out animationsBackwards);

                            AnimationController.PlaybackMode = animationsBackwards ? PlaybackMode.Backward : PlaybackMode.Forward;

                            // Blends from the current pose over 0.3 seconds; the chosen name must
                            // be a key in the model's clip table.
                            AnimationController.CrossFade(SkinnedModel.AnimationClips[animationDescription],
                                                          TimeSpan.FromSeconds(0.3f));

                            // With looping off, HasFinished becomes true at the clip's end, which
                            // is what triggers the next clip choice.
                            AnimationController.LoopEnabled = false;
                            AnimationController.Update(gameTime.ElapsedGameTime, Matrix.Identity);
                            AnimationController.Speed = 1;
                        }
                    }
                }
            }

            LastUpdateTime = gameTime;
        }

        protected override bool DoWeNeedInstantAnimationChange()
        {
            // While dying, any non-death clip forces an immediate switch; once a Die clip plays,
            // this returns false.
            if (Dying)
            {
                return AnimationController.AnimationClip.Name.Contains("Die") == false;
            }

            if (Sitting)
            {
                // Seated drivers need a switch only until the sitting clip is the one playing.
                return AnimationController.AnimationClip.Name.Contains(SitName) == false;
            }
            // Otherwise a change is needed when moving-or-animating differs from Running; for
            // example, moving true with Running false gives true.
            var needInstantAnimationChange = ((Piece.FlyPiece.IsMoving || Piece.Animator.IsAnimating()) != Running);
            return needInstantAnimationChange;
        }



        private string GetAnimationDescription(out bool animationBackwards)
        {
            // Clips are always played forward here.
            animationBackwards = false;
            string result;

            if (Dying)
            {
                var dieAnimations = new List<string>
                {
                    Die1Name, Die2Name
                };
                // Picks one of the two death clips at random.
                result = dieAnimations.GetSingleRandom(FluffyRandGen.GetRandom());
            }
            else
            {
                // Every non-dying case resolves to the sitting clip.
                result = SitName;
            }

            return result;
        }

        private void UpdateState(Piece piece, Context context)
        {
            Sitting = true;
        }


        public override HowRideVehicles HowDoWeRideVehicles()
        {
            // The driver rides in the turret position.
            return HowRideVehicles.InTurret;
        }
    
        public override bool CanDieAsCasualty()
        {
            // This piece never dies as a casualty.
            return false;
        }

        #endregion

        private const string RunName = "Run";
        private const string CrouchIdle1Name = "CrouchIdle1";
        private const string CrouchIdle2Name = "CrouchIdle2";
        private const string MaximName = "UsingMaxim";
        private const string Mg34Name = "UsingMG34";
        private const string MortarName = "UsingMortar";
        private const string Die1Name = "CrouchDie1";
        private const string Die2Name = "CrouchDie2";
        private const string SitName = "SitOnTank1";
        private const string StandingName = "StandToCrouchTransition";
        private const string CrouchingName = "CrouchToStandTransition";
    }
}
