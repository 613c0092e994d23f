/*
 * Moves a piece between positions over repeated Update calls, one small step per call, and keeps
 * the piece above the terrain while it travels. StartFly must run first, because it stores the
 * map, terrain, decal manager and track type that every later step uses. Each step advances a
 * progress value, eases it with SmoothStep and evaluates a quadratic Bezier whose control point is
 * the plain midpoint, so the path is a straight line. The piece is aimed at an interpolated target
 * and its world matrix is rebuilt through the Position setter. When a leg ends, the next leg
 * queued by AddToQueue starts; if none is left, IsMoving turns false and both finished events
 * fire.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ViewSpace;
using ZalteVan.ViewSpace.Cameras;
using System;
using System.Collections.Generic;
using ZalteVan.ViewSpace.Drawers;
using ZalteVan.ViewSpace.Decals;

namespace ZalteVan.ModelSpace.Pieces
{
    /// <summary>
    /// Piece that can fly around between 3d locations.
    /// </summary>
    public class FlyPiece
    {
        /// <summary>
        /// Progress through the current leg. StartFly sets it to 0 and each step adds 0.015, so a
        /// leg ends after roughly 67 steps, when the value first passes 1.
        /// </summary>
        float BezTime = 1.0f;
        int MovesBetweenTracks = 5;
        /// <summary>
        /// Counts down once per moving step, and a tank track decal drops when it reaches 0, so one
        /// decal falls every fifth step. StartFly does not reset it, so the spacing carries across
        /// legs.
        /// </summary>
        int MovesTillDropTrack = 5;
        public enum TrackTypes { No, Tank };
        const double EPSILON = 0.01f;
        IHexMap HexMap;
        Terrain Terrain;
        DecalManager DecalManager;
        TrackTypes Tracks;

        public delegate void FinishedFlying();
        /// <summary>
        /// Raised when this piece finishes its last queued leg; FinishedFlyingHandlerForAnyPiece is
        /// raised at the same moment for every piece.
        /// </summary>
        public event FinishedFlying FinishedFlyingHandler;
        public static event FinishedFlying FinishedFlyingHandlerForAnyPiece;

        /// <summary>
        /// Legs waiting to run after the current one, taken in the order they were added.
        /// </summary>
        readonly Queue<FlyData> FlyQueue = new Queue<FlyData>();
        public bool IsMoving { get; set; }

        public void Update(
            GameTime gameTime,
            QuakeCamera camera,
            FlyCamera flyCamera)
        {
            // Is this object flying?
            if (this.IsMoving)
            {
                // While the fly camera reports a blocking delay the whole step is skipped, so
                // progress and the track countdown both pause.
                if (flyCamera.IsBlockingDelay(gameTime))
                    return;

                // The hex is taken before UpdateBezier moves the piece, so each decal is tied to
                // the hex the piece stood on at the start of the step.
                MapCoord pos = (MapCoord)new WorldCoord(PiecePosition);
                UpdateBezier();

                if (Tracks == TrackTypes.Tank)
                    if (--MovesTillDropTrack <= 0)
                    { 
                        // The decal is placed at the new position and turned a quarter turn from
                        // the piece's heading.
                        DecalManager.AddDecal(
                            "TankTrack",
                            new DecalObject(new WorldCoord(PiecePosition), 1.1f) 
                            { 
                                Angle = LeftrightRot + MathHelper.PiOver2, 
                                VisibleCoord = pos 
                            }
                        );
                        MovesTillDropTrack = MovesBetweenTracks;
                    }

                return;
            }
        }

        /// <summary>
        /// One queued leg: where the piece starts and ends, and the points it looks at at each end.
        /// </summary>
        private class FlyData
        {
            public Vector3 StartPosition;
            public Vector3 StartTarget;
            public Vector3 EndPosition;
            public Vector3 EndTarget;

            public FlyData(Vector3 startPosition,
                      Vector3 startTarget,
                      Vector3 endPosition,
                      Vector3 endTarget)
            {
                StartPosition = startPosition;
                StartTarget = startTarget;
                EndPosition = endPosition;
                EndTarget = endTarget;
            }
        }

        /// <summary>
        /// Only stores the leg and does not start motion. Queued legs are taken when a running leg
        /// finishes, so on an idle piece they wait until StartFly is called. The map and terrain
        /// are replaced at once, and the running leg also uses them.
        /// </summary>
        public void AddToQueue(IHexMap hexMap, Terrain terrain,
                      Vector3 startPosition,
                      Vector3 startTarget,
                      Vector3 endPosition,
                      Vector3 endTarget)
        {
            this.HexMap = hexMap;
            this.Terrain = terrain;
            this.FlyQueue.Enqueue(new FlyData(startPosition, startTarget, endPosition, endTarget));
        }

        // Arc Between two points.
        // Actually it is a Linear Interp at 0.5 for the mid, so it is a straight line.
        public void StartFly(IHexMap hexMap, Terrain terrain, DecalManager decalManager, TrackTypes tracks,
                      Vector3 startPosition,
                      Vector3 startTarget,
                      Vector3 endPosition,
                      Vector3 endTarget)
        {
            this.HexMap = hexMap;
            this.Terrain = terrain;
            this.DecalManager = decalManager;
            this.Tracks = tracks;
            BezStartPosition = startPosition;
            BezEndPosition = endPosition;
            // When the control point is the exact midpoint, the quadratic Bezier reduces to
            // straight-line interpolation. Start (0,0,0), end (2,0,0) and mid (1,0,0) at t 0.5
            // give 0 + 2·(1,0,0)·0.25 + (2,0,0)·0.25 = (1,0,0).
            BezMidPosition = (BezStartPosition + BezEndPosition)/2.0f;
            Vector3 diffPos = endPosition - startPosition;
            Vector3 diffTarget = endTarget - startTarget;
            // Both inputs are flattened to the XZ plane, so their cross product points along ±Y or
            // is zero.
            Vector3 cross = Vector3.Cross(
                        new Vector3(diffTarget.X, 0, diffTarget.Z),  // Make them a plane
                        new Vector3(diffPos.X, 0, diffPos.Z));       // Make them a plane
            Vector3 tan = Vector3.Cross(cross, diffPos);
            // The tangent is zero when the two vectors are parallel or either one is zero;
            // straight up is used then, so that Normalize has a non-zero length to divide by.
            if (tan == default(Vector3))
                tan = new Vector3(0, 1, 0);
            tan.Normalize(); // Might not need this, since we normalize done the line, but can't hurt?

            Vector3 dir = new Vector3(0, 1, 0) + tan;
            // Scaling by zero leaves the midpoint where it is, whatever tan holds.
            BezMidPosition = BezMidPosition + diffPos.Length() * dir * 0.0f;
            BezStartTarget = startTarget;
            BezEndTarget = endTarget;
            // Restarts progress at 0 for the new leg; its first position is computed on the next
            // step.
            BezTime = 0;
            this.IsMoving = true;
        }


        // Update the matrices with latest values
        private Matrix m_WorldMatrix;
        /// <summary>
        /// Filled in by UpdateViewMatrix through a ref argument each time Position is set.
        /// </summary>
        public Matrix WorldMatrix { get { return m_WorldMatrix; } set { m_WorldMatrix = value; } }


        // State variables on the piece's position and orientation.
        // Values are in radians.
        private float UpdownRot;
        public float UpDownRot { get { return UpdownRot; } set { UpdownRot = value; } }

        private float LeftrightRot;
        /// <summary>
        /// Setting either rotation alone does not rebuild the matrix. That is why UpdateBezier sets
        /// both angles before it assigns Position.
        /// </summary>
        public float LeftRightRot { get { return LeftrightRot; } set { LeftrightRot = value; } }

        private Vector3 PiecePosition; // The position of the Piece? by default it is 0,0,0
        public Vector3 Position 
        { 
            get { return PiecePosition; } 
            set
            {
                // Every assignment rebuilds the world matrix from the current angles.
                PiecePosition = value;
                // Update the view matrix.
                UpdateViewMatrix();
            }
        }

        // Recomputes the piece's world matrix when its position or
        // orientation are changed with their respective property
        // accessors.
        private void UpdateViewMatrix()
        {
            Matrix UpDownMatrix = Matrix.CreateRotationX(UpdownRot);
            Matrix LeftRightMatrix = Matrix.CreateRotationY(LeftrightRot);
            Matrix rotationMatrix = UpDownMatrix * LeftRightMatrix;

            Vector3 originalReference = new Vector3(0, 0, -10000);
            Vector3 originalUp = new Vector3(0, 1, 0);

            Vector3 transformedReference = Vector3.Transform(originalReference,
                                                              rotationMatrix);
            Vector3 cameraLookAtVector = PiecePosition + transformedReference;
            Vector3 cameraUp = Vector3.Transform(originalUp, rotationMatrix);

            // Only the left/right angle goes into the world matrix, negated and turned by pi. The
            // up/down angle and the look-at vectors above do not reach the call.
            PieceDrawer.CalcWorldMatrixFromAngle(true, 0, ref m_WorldMatrix, -LeftrightRot + MathHelper.Pi, new WorldCoord(PiecePosition.X, PiecePosition.Y, PiecePosition.Z), Terrain);
        }



        // Bez states.
        Vector3 BezStartPosition;
        Vector3 BezMidPosition;
        Vector3 BezEndPosition;
        Vector3 BezStartTarget;
        Vector3 BezEndTarget;
        private void UpdateBezier()
        {
            // A fixed step per call, so the speed depends on how often Update runs and not on
            // elapsed game time.
            BezTime += 0.015f;

            // On the step that passes 1, no position is set: either the next leg starts or the
            // flight ends.
            if (BezTime > 1) // Done!
            {
                // If there are any more in the queue, then do the next one.
                if (FlyQueue.Count > 0)
                {
                    FlyData v = FlyQueue.Dequeue();
                    this.StartFly(this.HexMap, this.Terrain, this.DecalManager, this.Tracks, v.StartPosition, v.StartTarget, v.EndPosition, v.EndTarget);
                    return;
                }
                else
                {
                    // IsMoving is cleared before the events fire, so a handler sees the piece as
                    // stopped and can start a new flight.
                    this.IsMoving = false;
                    if (FinishedFlyingHandler != null)
                        FinishedFlyingHandler();
                    if (FinishedFlyingHandlerForAnyPiece != null)
                        FinishedFlyingHandlerForAnyPiece();
                    return;
                }
            }
            // Eases in and out: 3t²−2t³, so progress 0.25 becomes 0.15625 and 0.5 stays 0.5.
            float smoothTime = MathHelper.SmoothStep(0, 1, BezTime);

            Vector3 position = Bezier(BezStartPosition, BezMidPosition, BezEndPosition, smoothTime);
            Vector3 target = Vector3.Lerp(BezStartTarget, BezEndTarget, smoothTime);

            
            float updown, leftright;
            // The heading points from the new position toward the interpolated target.
            AnglesFromDirection(target - position, out updown, out leftright);
            this.UpDownRot = updown;
            this.LeftRightRot = leftright;

            var pos = (WorldCoord)this.Position;
            // The height is sampled at the position from before this step, and the piece is lifted
            // to 0.05 above it. Terrain 2.0 with a new Y of 1.9 gives 2.05.
            float terrainHeight = HexMap.GetExactTerrainHeight(pos) + 0.05f;
            if (position.Y < terrainHeight)
                position.Y = terrainHeight;

            this.Position = position;
        }

        /// <summary>
        /// Quadratic Bezier. At time 0.5 the weights are 0.25, 0.5 and 0.25 for start, mid and end.
        /// </summary>
        static Vector3 Bezier(Vector3 startPoint, Vector3 midPoint, Vector3 endPoint, float time)
        {
            float t = 1.0f - time;
            float t_2 = (float)(Math.Pow(time, 2));
            float t_prime_2 = (float)(Math.Pow(t, 2));
            // B(t) = P0 * (1-t)^2 + 2 * P1 * t * (1-t) + P2 * t^2 where 0 <= t <= 1

            Vector3 returnValue = startPoint * t_prime_2;
            returnValue += 2f * midPoint * time * t;
            returnValue += endPoint * t_2;

            return returnValue;
        }

        /// <summary>
        /// Pitch is the angle of the direction above its horizontal part. Yaw is measured from −Z,
        /// so (0,0,−1) gives 0 and (1,0,0) gives −π/2.
        /// </summary>
        static void AnglesFromDirection(
            Vector3 direction,
            out float updownAngle,
            out float leftrightAngle
        )
        {
            // Compute up/down angle:
            // First get the length of the left/right vector.
            Vector3 leftright = new Vector3(direction.X, 0, direction.Z);
            float leftrightLength = leftright.Length();

            // Get the angle between (dir.X, 0, dir.Z) and (dir.X, dir.Y, dir.Z).
            updownAngle = (float)Math.Atan2(direction.Y, leftrightLength);

            // Compute left/right angle:
            // We want the angle between (dir.X, 0, dir.Z) and the 
            // -Z axis on the XZ plane.
            leftrightAngle = -(float)Math.Atan2(direction.X, -direction.Z);
        }


    }
}
