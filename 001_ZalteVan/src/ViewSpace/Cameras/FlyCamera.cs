/*
 * Moves the camera automatically when pieces move or attack and when the turn changes. The
 * constructor subscribes to static events, and their handlers only enqueue CoordOrDelay entries.
 * Update, called each frame, waits out any active pause, takes one entry once the previous flight
 * has finished, and advances the current flight. Each flight follows a quadratic Bezier path with
 * eased timing and lasts about 100 Update calls, whatever the elapsed time. Other code can poll
 * AnyEventsInQueue and IsBlockingDelay to hold the game flow while the camera is busy.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Command;
using System.Linq;
using ZalteVan.ModelSpace.Map.Coordinates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.DORVADEX.Euclid;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.GameOptions;

namespace ZalteVan.ViewSpace.Cameras
{
    public class FlyCamera
    {

        private readonly Application.ZalteVan ZalteVan;
        private Vector3 BezStartPosition;
        private Vector3 BezMidPosition;
        private Vector3 BezEndPosition;
        private Vector3 BezStartTarget;
        private Vector3 BezEndTarget;
        /// <summary>
        /// Flight progress runs from 0 to 1; the starting value of 1 means no flight is in
        /// progress, so the first Update goes straight to the queue.
        /// </summary>
        private float BezTime = 1.0f;
        private readonly Queue<CoordOrDelay> FlyQueue = new Queue<CoordOrDelay>();
        private readonly DelayState Delay = new DelayState();


        public FlyCamera(Application.ZalteVan zalteVan)
        {
            ZalteVan = zalteVan;
            CohAttacker.PieceAttackingHandler += CohAttacker_PieceAttackingHandler;
            MovePiece_Command.ExecutingHandler += MovePieceCommandOnExecutingHandler;
            GroupMovePiece_Command.ExecutingHandler += MovePieceCommandOnExecutingHandler;
            NextPlayer_Command.ExecutingHandler += NextPlayer_Command_ExecutingHandler;
        }

        private void MovePieceCommandOnExecutingHandler(Context context)
        {

            Context_PieceMovingPieceSetting(context.MovingPiece, context.GameTime);
        }



        private void NextPlayer_Command_ExecutingHandler(Context context)
        {
            if (!OptionManager.Instance.AutoMoveCameraToStartingPiece())
                return;
            // Queues a flight to the moving piece only when its owner is a local human, and the
            // flight is skipped if the piece is already in view.
            if ((context.MovingPiece != null) && (context.PlayerManager[context.MovingPiece.PlayerName].IsHumanAndLocal))
            {
                var piece = context.MovingPiece;
                var lookAtCoord = piece.MapPos;

                FlyQueue.Enqueue(new CoordOrDelay(lookAtCoord,true));
            }

        }

        private void Context_PieceMovingPieceSetting(Piece piece, GameTime gameTime)
        {
            if (!OptionManager.Instance.AutoMoveCameraToStartingPiece())
                return;
            if (piece == null)
                return;
            if (!piece.HumanVisible)
                return;
            var lookAtCoord = piece.MapPos;

                // Queues a flight to the piece unless it is already visible, then a non-blocking
                // pause of half the game delay, for example 500 ms for a GameDelayInMs of 1000.
                FlyQueue.Enqueue(new CoordOrDelay(lookAtCoord, true));
                FlyQueue.Enqueue(
                    new CoordOrDelay(new TimeSpan(0, 0, 0, 0, (OptionManager.Instance.GameDelayInMs / 2)),
                                     CoordOrDelay.Type.NonBlocking));
        }

      private void CohAttacker_PieceAttackingHandler(GameTime gameTime, Piece attacker, Piece target, MapCoord targetCoord)
        {
            if (!OptionManager.Instance.AutoMoveCameraToTargetPiece())
                return;
            var quakeCamera = ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
            // Uses the target piece's position when there is one and otherwise the attacked hex;
            // with no attacker, the source point equals the destination.
            MapCoord mapCoord = (target != null) ? target.MapPos : targetCoord;
            MapCoord destCoord = mapCoord;

            Vector3 worldCoord = (Vector3)(WorldCoord)destCoord;
            Vector3 fromCoord = (Vector3)((attacker != null) ? (WorldCoord)attacker.MapPos : (WorldCoord)destCoord);

            // When both ends of the attack are already visible, the camera stays put and only a
            // non-blocking pause of the full game delay is queued, and nothing is queued at all
            // when gameTime is null.
            if ((quakeCamera.BoundingFrustum.Contains(worldCoord) == ContainmentType.Contains) &&
                (quakeCamera.BoundingFrustum.Contains(fromCoord) == ContainmentType.Contains))
            {
                if (gameTime == null)
                    return;
                FlyQueue.Enqueue(
                    new CoordOrDelay(new TimeSpan(0, 0, 0, 0, OptionManager.Instance.GameDelayInMs), CoordOrDelay.Type.NonBlocking));
                return;
            }

            var isInView = true;
            // Tries a camera placed over the midpoint between attacker and target; if its frustum
            // would hold both ends, a single flight to the midpoint shows the whole attack.
            var midCoord = (worldCoord + fromCoord) / 2;
            var lookAtCoord = CalcLookAt((MapCoord)(WorldCoord)midCoord);
            var frustumAt = quakeCamera.FrustumFrom(lookAtCoord, midCoord);
            if ((frustumAt.Contains(worldCoord) == ContainmentType.Contains) &&
                (frustumAt.Contains(fromCoord) == ContainmentType.Contains))
            {
                destCoord = (MapCoord)(WorldCoord)midCoord;
                // With isInView false, the flight to the midpoint always runs, and its blocking
                // pause runs only if the midpoint is already visible when that pause is dequeued.
                isInView = false;
            }
            else
            {
                // Otherwise the camera first flies to the attacker, skipped if that is visible,
                // then pauses (blocking) and then flies to the target, again skipped if visible.
                if (attacker != null)
                    FlyQueue.Enqueue(new CoordOrDelay(attacker.MapPos, true));
                destCoord = mapCoord;
            }

            if (isInView)
                FlyQueue.Enqueue(
                    new CoordOrDelay(new TimeSpan(0, 0, 0, 0, OptionManager.Instance.GameDelayInMs / 2), CoordOrDelay.Type.Blocking));
            else
                FlyQueue.Enqueue(
                    new CoordOrDelay(
                        new TimeSpan(0, 0, 0, 0, OptionManager.Instance.GameDelayInMs / 2), CoordOrDelay.Type.Blocking,destCoord));
            FlyQueue.Enqueue(new CoordOrDelay(destCoord, isInView));
            // Adds a final non-blocking pause of half the game delay, for example 400 ms for 800,
            // only when a game time was supplied.
            if (gameTime != null)
                FlyQueue.Enqueue(
                    new CoordOrDelay(new TimeSpan(0, 0, 0, 0, OptionManager.Instance.GameDelayInMs / 2), CoordOrDelay.Type.NonBlocking));



        }



        private void Update_Queue_FlyToLookAt(MapCoord lookAtCoord)
        {
            var quakeCamera = ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
            var worldTarget = (WorldCoord)lookAtCoord;

            var lookat = CalcLookAt(lookAtCoord);
            StartFlyby(quakeCamera.Position, quakeCamera.TargetPosition, lookat, (Vector3)worldTarget, quakeCamera.Forward);
        }

        /// <summary>
        /// Starts the same flight that a dequeued coordinate would, but at once, bypassing the
        /// queue and any pause; it still animates over later Update calls and replaces any flight
        /// in progress.
        /// </summary>
        public void ImmediatelyLookAt(MapCoord lookAtCoord)
        {
            var quakeCamera = ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
            var worldTarget = (WorldCoord)lookAtCoord;

            var lookat = CalcLookAt(lookAtCoord);
            StartFlyby(quakeCamera.Position, quakeCamera.TargetPosition, lookat, (Vector3)worldTarget, quakeCamera.Forward);
        }

        /// <summary>
        /// Keeps the current view direction and finds the camera point whose vertical offset above
        /// the target equals GetHeight, by stepping back along the reversed forward vector. For
        /// example, a forward of (0, -0.6, -0.8) and a height of 10 give a step length of 10 / 0.6
        /// ≈ 16.67, so the offset is (0, 10, 13.33).
        /// </summary>
        private Vector3 CalcLookAt(MapCoord lookAtCoord)
        {
            var quakeCamera = ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
            WorldCoord worldTarget = (WorldCoord) lookAtCoord;
            Vector3 cameraTargetPos = new Vector3(worldTarget.x, worldTarget.y, worldTarget.z);
            float height = quakeCamera.GetHeight();
            Vector3 cdir = quakeCamera.Forward;
            Vector3 tmp = -cdir;
            tmp.Normalize();
            var dist = height/tmp.Y;

            tmp *= dist;
            var lookAt = cameraTargetPos + tmp;
            return lookAt;
        }

        public void Update(GameTime gameTime)
        {
            // Any active pause, blocking or not, also stops the flight animation for that frame.
            if (Delay.AreDelaying(gameTime))
                return;
            if (BezTime >= 1.0)
                Update_Queue(gameTime);
            Update_Bezier(gameTime);

        }
        private void Update_Queue(GameTime gameTime)
        {
            if (FlyQueue.Count > 0)
            {
                var quakeCamera = ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
                // Only one entry is consumed per call; a skipped flight or a dropped pause still
                // uses up the call, and the next entry is handled on the next frame.
                CoordOrDelay coordOrDelay = FlyQueue.Dequeue();
                if (coordOrDelay.MapCoord != null)
                {
                    if (coordOrDelay.CancelIfCoordInFrustum)
                    {
                        if (quakeCamera.BoundingFrustum.Contains((Vector3)(WorldCoord) coordOrDelay.MapCoord.Value) ==
                            ContainmentType.Contains)
                            return;
                    }
                    Update_Queue_FlyToLookAt(coordOrDelay.MapCoord.Value);
                    return;
                }
                if (coordOrDelay.Delay != null)
                {
                    // The test here is the opposite of the one for flights: a pause with a cancel
                    // coordinate is kept only when that coordinate is visible.
                    if (coordOrDelay.CancelCoord != null)
                        if (quakeCamera.BoundingFrustum.Contains((Vector3)(WorldCoord) coordOrDelay.CancelCoord.Value) !=
                            ContainmentType.Contains)
                            return;

                    Delay.Begin(gameTime, coordOrDelay.Delay.Value, coordOrDelay.DelayType);
                    return;
                }
            }
        }

        public bool AnyEventsInQueue(GameTime gameTime)
        {
            return BezTime < 1.0 || FlyQueue.Count > 0 || Delay.AreDelaying(gameTime);
        }

        /// <summary>
        /// A running flight always blocks, and an active non-blocking pause releases the caller
        /// even with entries still queued; otherwise any queued entry blocks, so an active blocking
        /// pause with an empty queue returns false.
        /// </summary>
        public bool IsBlockingDelay(GameTime gameTime)
        {
            if (BezTime < 1.0)
                return true;
            if (Delay.AreNonBlockingDelaying(gameTime))
                return false;
            if (FlyQueue.Count > 0)
                return true;
            return false;
        }

        public void StartFlyby(Vector3 startPosition, Vector3 startTarget,
            Vector3 endPosition, Vector3 endTarget, Vector3 cameraForward)
        {
            BezStartPosition = startPosition;
            BezEndPosition = endPosition;
            // The Bezier control point is the midpoint raised by a fifth of the travel distance,
            // which gives an arc. For example, from (0,10,0) to (20,10,0) the control point is
            // (10,14,0), and the path peaks at (10,12,0) halfway.
            BezMidPosition = (BezStartPosition + BezEndPosition) / 2;
            var a = endPosition - startPosition;
            BezMidPosition += 0.2f * a.Length() * new Vector3(0, 1, 0);
            BezStartTarget = startTarget;
            BezEndTarget = endTarget;
            BezTime = 0.0f;
        }
        private void Update_Bezier(GameTime gameTime)
        {
            var quakeCamera = ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
            // Adds 0.01 per call before the range check, so the first frame after StartFlyby
            // already uses 0.01 and the flight ends after about 100 calls.
            BezTime += 0.01f;
            if (BezTime > 1.0)
                return;
            // SmoothStep eases the start and end of the flight; the target is blended linearly
            // with the same eased time, so position and view direction stay in step.
            float smoothTime = MathHelper.SmoothStep(0.0f, 1.0f, BezTime);
            Vector3 newPosition = Bezier(BezStartPosition, BezMidPosition, BezEndPosition, smoothTime);
            Vector3 newTarget = Vector3.Lerp(BezStartTarget, BezEndTarget, smoothTime);
            float updown;
            float leftright;
            AnglesFromDirection(newTarget - newPosition, out updown, out leftright);
            quakeCamera.Set(new CameraPositionAndRotation(leftright, updown, newPosition));
        }

        /// <summary>
        /// Quadratic Bezier: (1-t)² start + 2t(1-t) mid + t² end, so t = 0 gives the start and t =
        /// 1 the end.
        /// </summary>
        private Vector3 Bezier(Vector3 startPoint, Vector3 midPoint, Vector3 endPoint, float time)
        {
            float oneMinusTime = 1.0f - time;
            var time2 = (float)Math.Pow(time, 2);
            var oneMinusTime2 = (float)Math.Pow(oneMinusTime, 2);
            Vector3 result = startPoint * oneMinusTime2;
            result += 2 * midPoint * time * oneMinusTime;
            result += endPoint * time2;
            return result;
        }

        private void AnglesFromDirection(Vector3 direction, out float updownAngle, out float leftrightAngle)
        {
            // Pitch comes from height against horizontal length, and yaw is measured so that a
            // direction along -Z gives 0; for example, (0,-1,1) gives a pitch of -π/4 and (1,0,0)
            // gives a yaw of -π/2.
            Vector3 l = new Vector3(direction.X, 0, direction.Z);
            float lLen = l.Length();

            updownAngle = (float)Math.Atan2(direction.Y, lLen);
            leftrightAngle = -(float)Math.Atan2(direction.X, -direction.Z);
        }


        private class DelayState
        {
            /// <summary>
            /// Null until the first Begin, so no pause is reported before then; after that it holds
            /// the absolute game time at which the pause ends.
            /// </summary>
            private TimeSpan? Till;
            private CoordOrDelay.Type Type;

            #region External

            internal void Begin(GameTime gameTime, TimeSpan lengthOfDelay, CoordOrDelay.Type delayType)
            {
                Till = gameTime.TotalGameTime + lengthOfDelay;
                Type = delayType;
            }
            internal bool AreDelaying(GameTime gameTime)
            {
                if (Till == null)
                    return false;
                return gameTime.TotalGameTime < Till.Value;
            }
            #endregion

            public bool AreBlockingDelaying(GameTime gameTime)
            { 
                return AreDelaying(gameTime) && Type == CoordOrDelay.Type.Blocking;
            }
            public bool AreNonBlockingDelaying(GameTime gameTime)
            {
                return AreDelaying(gameTime) && Type == CoordOrDelay.Type.NonBlocking;
            }
        }
    }
}
