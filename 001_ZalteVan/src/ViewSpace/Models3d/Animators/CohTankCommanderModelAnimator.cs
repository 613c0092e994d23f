/*
 * Animates the skinned model of a tank commander figure. Each Update advances the clip. When a
 * clip ends, or the live movement or carried state no longer fits it, the state is re-read and a
 * new clip is cross-faded in over 0.3 seconds with looping off. Clip choice follows a fixed
 * priority: turret idles for vehicles, then dying, sitting on a carrier, running, and finally a
 * random standing idle.
 */
using System;
using System.Collections.Generic;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.ModelSpace.Pieces;
using XNAnimation;
using XNAnimation.Controllers;
using Microsoft.Xna.Framework;

namespace ZalteVan.ViewSpace.Models3d.Animators
{
    public class CohTankCommanderModelAnimator : SuperModelAnimatorBase
    {
        private const string RunName = @"Run";
        private const string StandIdle1Name = @"StandIdle1";
        private const string StandIdle2Name = @"StandIdle2";
        private const string DieName = @"StandDie2";
        private const string SitName = @"SitOnTank1";
        private const string InTurret1Name = @"InTurretIdle1";
        private const string InTurret2Name = @"InTurretIdle2";
        /// <summary>
        /// These hold the state the current clip was chosen for, set by UpdateState and compared
        /// with live piece state in DoWeNeedInstantAnimationChange.
        /// </summary>
        private bool Running;
        private bool TankSitting;
        private bool InTurret;

        public CohTankCommanderModelAnimator(Piece piece, SkinnedModel skinnedModel)
            : base(piece, skinnedModel)
        {
            AnimationController.StartClip(SkinnedModel.AnimationClips[StandIdle1Name]);
        }

        public override void Update(GameTime gameTime, ZalteVan.ModelSpace.ContextSpace.Context context)
        {
            // While LastUpdateTime or AnimationController is null, a call only records the time.
            if (LastUpdateTime != null
                && AnimationController != null)
            {
                SetUpdateAnimations();
                // The first animation step runs once even when SetUpdateAnimations leaves updates
                // disabled.
                if ((UpdateAnimations != null && UpdateAnimations.Value) || !HaveDoneFirstAnimation)
                {
                    HaveDoneFirstAnimation = true;
                    // UPDATE ANIMATIONS
                    AnimationController.Update(gameTime.ElapsedGameTime, Matrix.Identity);
                }

                if (AnimationController.HasFinished || DoWeNeedInstantAnimationChange())
                {
                    // A finished death clip is never replaced, so the commander stays on it. An
                    // instant change while the death clip is still playing is still allowed.
                    if (!(AnimationController.HasFinished && Dying && AnimationController.AnimationClip.Name.Contains(DieName)))
                    {
                        UpdateState(Piece, context);
                        bool animateBackwards;
                        string newAnimation = GetAnimationDescription(out animateBackwards);

                        AnimationController.PlaybackMode = animateBackwards
                                                               ? PlaybackMode.Backward
                                                               : PlaybackMode.Forward;
                        AnimationController.CrossFade(SkinnedModel.AnimationClips[newAnimation],
                                                      TimeSpan.FromSeconds(0.3f));
                        // Looping is off for every clip, so idles also end, and the next update
                        // makes a fresh random pick.
                        AnimationController.LoopEnabled = false;

                        AnimationController.Update(gameTime.ElapsedGameTime, Matrix.Identity);

                        AnimationController.Speed = 1.0f;
                    }
                }
            }
            LastUpdateTime = gameTime;
        }

        protected override bool DoWeNeedInstantAnimationChange()
        {
            // Running is out of date when moving-or-animating differs from the snapshot in either
            // direction; sitting is out of date only when the flag is set but the sit clip is not
            // playing.
            var checkIsMoving = (Piece.FlyPiece.IsMoving || Piece.Animator.IsAnimating()) != Running;
            var checkSitting = TankSitting && !AnimationController.AnimationClip.Name.Contains(SitName);

            if (checkIsMoving)
            {
                return true;
            }
            return checkSitting;
        }

        private string GetAnimationDescription(out bool animationBackwards)
        {
            animationBackwards = false;
            string animationName;
            if (InTurret)
            {
                // The first turret idle appears once and the second five times, weighting the pick
                // toward the second.
                var names = new List<string> { InTurret1Name, InTurret2Name, InTurret2Name, InTurret2Name, InTurret2Name, InTurret2Name };
                animationName = names.GetSingleRandom(FluffyRandGen.GetRandom());
            }
            else if (Dying)
            {
                animationName = DieName;
            }
            else if (TankSitting)
            {
                animationName = SitName;
            }
            else if (Running)
            {
                animationName = RunName;
            }
            else
            {
                var names = new List<string> { StandIdle1Name, StandIdle2Name };
                animationName = names.GetSingleRandom(FluffyRandGen.GetRandom());
            }
            return animationName;
        }

        private void UpdateState(ZalteVan.ModelSpace.Pieces.Piece piece, ZalteVan.ModelSpace.ContextSpace.Context context)
        {
            // InTurret follows IsVehicle, and because it is checked first when choosing a clip, it
            // overrides dying, sitting and running.
            InTurret = Piece.IsVehicle;
            Running = piece.FlyPiece.IsMoving
                      || piece.Animator.IsAnimating();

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

        public override bool CanDieAsCasualty()
        {
            return false;
        }
    }
}
