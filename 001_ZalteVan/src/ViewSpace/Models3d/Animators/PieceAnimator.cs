/*
 * Animates a piece's facing, turret angle and barrel angle frame by frame. ChangeFace, FireAt and
 * MakeTurretForward set target values. Update moves each current value one fixed step toward its
 * target, wrapping the shorter way round the circle, and sets the flags read by IsAnimating and
 * IsAttacking. A move of this piece and the end of game loading reset the turret through static
 * events subscribed in the constructor. InfantryPieceAnimator keeps only the facing animation.
 */
using System;
using Microsoft.Xna.Framework;
using ZalteVan.Controllers.GameScene;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX.RandomNumbers;

namespace ZalteVan.ViewSpace.Models3d.Animators
{
    public class PieceAnimator : IPieceAnimator
    {
        #region Logic Members

        /// <summary>
        /// The turret or barrel counts as arrived once its angle difference falls below this.
        /// </summary>
        protected const float EPSILON = 0.01f;

        protected 
        /*        */ readonly Piece Piece;
        protected
        /*		  */Vector3? OurPos;
        protected
        /*		  */Vector3? TargetPos;
        /// <summary>
        /// Facing measured in sixth-turns, from 0 up to 6. It is null until ChangeFace runs, and
        /// UpdateFaceChanging does nothing while it is null.
        /// </summary>
        protected
        /*		  */float? Face;
        protected
        /*		  */float NewFace;
        protected
        /*		  */bool IsPieceAnimating;
        protected
        /*		  */bool IsPieceAttackAnimating;

        protected
        /*		  */float TurretAngle;
        protected
        /*		  */float NewTurretAngle;

        protected
        /*		  */float BarrelAngle;
        protected
        /*		  */float NewBarrelAngle;

        /// <summary>
        /// While true, Update keeps resetting the turret target from the facing, which replaces any
        /// aim set by FireAt.
        /// </summary>
        protected
        /*        */bool IsTurretForward = true;

        /// <summary>
        /// Step sizes per Update: facing in sixth-turns, turret and barrel in radians.
        /// </summary>
        protected
            /*      */float FaceChangeSpeed = 0.05f;
        protected
        /*        */float TurretSpeed = 0.05f;
        protected
        /*        */float BarrelSpeed = 0.02f;
        #endregion

        #region Event Definitions And Constructors

        public
            PieceAnimator(Piece piece)
        {
            Piece = piece;
            IPieceMover.PieceMovedEvent += IPieceMover_PieceMovedEvent;
            GameScene.GameDoneLoadingHandler += GameScene_GameDoneLoadingHandler;
        }

        private
            void GameScene_GameDoneLoadingHandler()
        {
            MakeTurretForward();
        }
        #endregion

        #region Physical Evidence Handling

        private
            void IPieceMover_PieceMovedEvent(Piece piece, MapCoord from)
        {
            // The static event fires for every piece, so moves of other pieces are ignored.
            if (piece != Piece)
            {
                return;
            }
            // On about half of this piece's moves (Next(100) below 50), the turret is sent back to
            // forward. From then on the turret turns faster, at 0.1 rad per Update.
            if (FluffyRandGen.Next(100) < 50)
            {
                IsTurretForward = true;
            }
            TurretSpeed = 0.1f;
        }
        #endregion


        #region Physical Evidence Set



        public
            void MakeTurretForward()
        {
            IsTurretForward = true;
            // When Face is still unset, the turn starts from facing 0.
            ChangeFace(Face ?? 0f, Piece.Face);
            SetTurretAngleForForward();
        }

        public virtual
            void FireAt(WorldCoord target, WorldCoord us)
        {
            TargetPos = us;
            OurPos = target;
            IsPieceAnimating = true;
            IsPieceAttackAnimating = true;

            // rotate the turret to face the enemy who is shooting.
            IsTurretForward = false;
            // Atan2 of the negated horizontal components gives the heading. Adding 2π and taking
            // the remainder maps it into [0, 2π). Example: -π/2 becomes 3π/2.
            Vector3 dist = TargetPos.Value + (Vector3) (WorldCoord.GetHexSizeInWorldCoord() * 0.5F) - OurPos.Value;
            NewTurretAngle = (float) (Math.Atan2(-dist.X, -dist.Z) + 2 * Math.PI)%((float) (2*Math.PI));

            // A target more than 1.5 units below dips the barrel to -π/12. Otherwise the elevation
            // is the range in hexes divided by 20, clamped to 0..1, times π/4. Example: 10 hexes
            // gives π/8, and 20 or more gives π/4.
            if ((target.y + 1.5f) < us.y)
            {
                NewBarrelAngle = (float) (Math.PI/-12);
            }
            else
            {
                float rangeLength;
                float movementPercent;
                var fireVec = target - us;
                rangeLength = fireVec.Length()/WorldCoord.GetHexSizeInWorldCoord().Length();
                movementPercent = rangeLength/20.0f;
                NewBarrelAngle = (float) Math.PI/4*MathHelper.Clamp(movementPercent, 0, 1);
            }
        }

        public 
            void ChangeFace(float oldFace, float newFace)
        {
            Face = oldFace;
            NewFace = newFace;
        }

        public 
            float? GetFace()
        {
            return Face;
        }
        #endregion


        #region Physical Evidence HTeller

        /// <summary>
        /// The flags are cleared each frame and set again only when something moves, so IsAnimating
        /// turns false on the first Update that changes nothing. Facing is stepped first, and a
        /// forward turret then aims from NewFace in the same frame.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            IsPieceAnimating = false;
            IsPieceAttackAnimating = false;
            UpdateFaceChanging();

            if (IsTurretForward)
            {
                SetTurretAngleForForward();
            }


            // update the turret to face a new direction.
            var delta_t = NewTurretAngle - TurretAngle;
            // Within EPSILON the turret is left alone, and within one step it snaps to the target.
            // Otherwise it steps TurretSpeed, upward when the difference is in (0, π] or at most
            // -π. Example: from 0.1 toward 6.0 the difference 5.9 exceeds π, so it steps down,
            // wraps past 0 to about 6.23 and descends to 6.0, turning about 0.38 rad instead of
            // 5.9.
            if (Math.Abs(delta_t - 0) > EPSILON)
            {
                if (Math.Abs(delta_t) <= Math.Abs(TurretSpeed))
                {
                    TurretAngle = NewTurretAngle;
                    IsPieceAnimating = true;
                    IsPieceAttackAnimating = true;
                }
                else
                {
                    // Which direction is shorter?
                    var direction = 0.0f;

                    // Depending on which condition, we set our turning accordingly
                    if ((delta_t <= Math.PI && delta_t > 0) || delta_t <= -Math.PI)
                    {
                        // turn left = positive 
                        direction = TurretSpeed;
                        TurretAngle = (TurretAngle + direction + 2*(float) Math.PI)%((float) (2*Math.PI));
                        IsPieceAnimating = true;
                        IsPieceAttackAnimating = true;
                    }
                    else
                    {
                        // just straight goes in the other direction
                        direction = -TurretSpeed;
                        TurretAngle = (TurretAngle + direction + 2*(float) Math.PI)%((float) (2*Math.PI));
                        IsPieceAnimating = true;
                        IsPieceAttackAnimating = true;
                    }
                }
            }


            // update the barrel to a new angle.
            var delta_b = NewBarrelAngle - BarrelAngle;
            // FireAt only sets barrel targets between -π/12 and π/4, so the differences stay under
            // π and the direction follows the sign of delta_b.
            if (Math.Abs(delta_b - 0) > EPSILON)
            {
                if (Math.Abs(delta_b) <= Math.Abs(BarrelSpeed))
                {
                    BarrelAngle = NewBarrelAngle;
                    IsPieceAnimating = true;
                    IsPieceAttackAnimating = true;
                }
                else
                {
                    // Which direction is shorter?
                    var direction = 0.0f;

                    // Depending on which condition, we set our turning accordingly
                    if ((delta_b <= Math.PI && delta_b > 0) || delta_b <= -Math.PI)
                    {
                        // turn left = positive 
                        direction = BarrelSpeed;
                        BarrelAngle = (BarrelAngle + direction + 2 * (float)Math.PI) % ((float)(2 * Math.PI));
                        IsPieceAnimating = true;
                        IsPieceAttackAnimating = true;
                    }
                    else
                    {
                        // just straight goes in the other direction
                        direction = -BarrelSpeed;
                        BarrelAngle += direction;
                        IsPieceAnimating = true;
                        IsPieceAttackAnimating = true;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the turret rule on the 0..6 facing scale, where 3 is a half turn, and takes at most
        /// one step per call. Example: from 5.9 toward 0.2 the difference -5.7 is at most -3, so it
        /// steps up through 5.95 and wraps to 0. Snapping within one step lets the exact equality
        /// test end the turn.
        /// </summary>
        protected
        /*      */void UpdateFaceChanging()
        {
            if (Face != null)
            {
                float delta2, direction;
                if (Face != NewFace)
                {
                    delta2 = NewFace - Face.Value;
                    direction = 0.0f;

                    if (Math.Abs(delta2) <= Math.Abs(FaceChangeSpeed))
                    {
                        Face = NewFace;
                        IsPieceAnimating = true;
                        IsPieceAttackAnimating = true;
                        return;
                    }

                    // Depending on which condition, we set our turning accordingly
                    if ((delta2 <= 3 && delta2 > 0) || delta2 <= -3)
                    {
                        // turn left = positive 
                        direction = FaceChangeSpeed;
                        Face = (Face.Value + direction + 6)%6;
                        IsPieceAnimating = true;
                        IsPieceAttackAnimating = true;
                        return;
                    }

                    // just straight goes in the other direction
                    direction = -FaceChangeSpeed;
                    Face = (Face.Value + direction + 6)%6;
                    IsPieceAnimating = true;
                    IsPieceAttackAnimating = true;
                }
            }
        }

        /// <summary>
        /// The cast truncates before the remainder. Example: NewFace 2.7 gives (int)8.7 = 8, then 8
        /// % 6 = 2, which is 240°. The headings go 0°, 300°, 240°, 180°, 120°, 60° for facings 0 to
        /// 5, so they run opposite to the facing index.
        /// </summary>
        protected
        /*        */void SetTurretAngleForForward()
        {
            switch ((int)(NewFace+6)%6)
            {
                case 0:
                    NewTurretAngle = MathHelper.ToRadians(0f);
                    break;
                case 1:
                    NewTurretAngle = MathHelper.ToRadians(720f-360f-60f);
                    break;
                case 2:
                    NewTurretAngle = MathHelper.ToRadians(600f-360f);
                    break;
                case 3:
                    NewTurretAngle = MathHelper.ToRadians(360f-180f);
                    break;
                case 4:
                    NewTurretAngle = MathHelper.ToRadians(240f-120f);
                    break;
                case 5:
                    NewTurretAngle = MathHelper.ToRadians(360f-300f);
                    break;
            }
        }

        public
        /*      */bool IsAnimating()
        {
            return IsPieceAnimating;
        }

        public
        /*        */bool IsAttacking()
        {
            return IsPieceAttackAnimating;
        }

        /// <summary>
        /// Ends any facing turn at once. The turret and barrel keep stepping as before.
        /// </summary>
        public
        /*        */void StopRotate()
        {
            Face = NewFace;
        }

        public
        /*        */float GetTurretAngle()
        {
            return TurretAngle;
        }

        public
        /*        */float GetBarrelAngle()
        {
            return BarrelAngle;
        }

        /// <summary>
        /// The hatch counts as open while the piece's mover reports action points above zero.
        /// </summary>
        public
        /*      */bool IsTankHatchOpen()
        {
            return Piece.Mover.GetAPs() > 0;
        }
        #endregion
    }

    /// <summary>
    /// Animator for pieces with no turret or barrel, which only turn their facing.
    /// </summary>
    public class InfantryPieceAnimator : PieceAnimator
    {
        #region Event Definitions And Constructors

        public
            InfantryPieceAnimator(Piece piece) : base(piece)
        {
        }
        #endregion

        #region Physical Evidence Set



        /// <summary>
        /// Records the positions and raises the attack flag. The next Update clears the flag again,
        /// so IsAttacking reports true only until then.
        /// </summary>
        public override
        /*      */void FireAt(WorldCoord target, WorldCoord us)
        {
            TargetPos = us;
            OurPos = target;
            IsPieceAttackAnimating = true;
        }
        #endregion

        #region Physical Evidence HTeller

        public override
            void Update(GameTime gameTime)
        {
            IsPieceAnimating = false;
            IsPieceAttackAnimating = false;
            UpdateFaceChanging();
        }
        #endregion
    }
}
