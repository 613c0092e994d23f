/*
 * Drives a perspective camera over terrain on the X-Z plane with Y up, keeping its position, yaw
 * and pitch in the shared Data record and rebuilding the view matrix and bounding frustum after
 * each change. Each frame Update picks a per-mode routine that reads mouse and keyboard and
 * compares them with the previous frame's saved states to find wheel changes and fresh key
 * presses. It turns them into yaw changes, 0..1 tilt and height parameters, or panning in the X-Z
 * plane. UpdateTiltAndHeightParameters maps those parameters to a real pitch and height through
 * SetHeight, and UpdateViewMatrix lifts the camera above the ground and clamps it inside the map.
 * Changing Mode stores the current pose for the old mode, rebuilds the pose for the new one, then
 * raises a static event. The forward direction can also be snapped to the nearest hex or cursor
 * direction.
 */
using System;
using System.Collections.Generic;
using ZalteVan.Application;
using ZalteVan.Controllers.CursorStuff;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map.Coordinates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.DORVADEX.Euclid;

namespace ZalteVan.ViewSpace.Cameras {
    [Serializable]
    public class QuakeCamera : ICamera {
//X-Z plane y is up
        public enum Modes {Standard, TopDown}

        protected Modes m_Mode;
        /// <summary>
        /// UpdateViewMatrix keeps the camera at least this far above the terrain height under it.
        /// It is also the starting Y of the short constructor.
        /// </summary>
        protected const float MinimumHeightAboveTheGround = 1f;
        /// <summary>
        /// This is the step length for edge panning. In top-down keyboard panning it only sets the
        /// length of the offset vector, and AddToCameraPositionXzOnly normalizes that away.
        /// </summary>
        protected const float PanSpeed = 1.25f;
		/// <summary>
		/// Keys are angles in radians as returned by Atan2(forward.Z, forward.X). There are six
		/// entries, at ±π/3, ±π/2 and ±2π/3, so headings near 0 or π snap to the nearest of these.
		/// </summary>
		protected readonly Dictionary<Double, Directions> AngleDirDict;
		/// <summary>
		/// Same scheme as AngleDirDict with two more entries: e at 2π/3+π/4 (about 2.88 rad) and w
		/// at -π/4.
		/// </summary>
		protected readonly Dictionary<Double, CursorDirections> AngleCursorDirDict;
        /// <summary>
        /// The frustum is left out of serialization. UpdateViewMatrix rebuilds it from the view and
        /// projection matrices.
        /// </summary>
        [NonSerialized]
        protected BoundingFrustum m_BoundingFrustum;
        /// <summary>
        /// Rewritten only by UpdateViewMatrix, so it trails Data until that method runs.
        /// </summary>
        private Matrix m_ViewMatrix;
        /// <summary>
        /// Set once in the constructor. GetPointerRay and both frustum builders read it.
        /// </summary>
        private readonly Matrix m_ProjectionMatrix;
        private readonly Terrain Terrain;
        protected readonly Application.ZalteVan Game;
        /// <summary>
        /// The live pose. Every movement writes into this one object and then calls
        /// UpdateViewMatrix.
        /// </summary>
        protected readonly CameraPositionAndRotation Data = new CameraPositionAndRotation();
        /// <summary>
        /// Holds one stored pose per mode. The constructor fills every Modes value, so the Mode
        /// setter's indexer lookup of the old mode finds an entry.
        /// </summary>
        protected readonly Dictionary<Modes, CameraPositionAndRotation> InactiveDataDict = new Dictionary<Modes,CameraPositionAndRotation>();
        /// <summary>
        /// Kept in [0,1] by every branch that changes it. SendCameraToCenter restores it to 1.
        /// </summary>
        protected float StandardTiltParameter = 1;
        protected float StandardHeightParameter = 1;
        /// <summary>
        /// Wheel zoom keeps this in [0.2,1]. SendCameraToCenter restores it to 0.5.
        /// </summary>
        protected float TopDownHeightParameter = 0.5f;
        /// <summary>
        /// The previous frame's input. It is null until the first Update finishes or after
        /// ForgetLastMouseState. Wheel, drag and rotation handling all need it.
        /// </summary>
        protected MouseState? LastMouseState;
        protected KeyboardState? LastKeyState;
        /// <summary>
        /// Set through PanWithLeftMouseButtonDown. When false, a held left button does not pan.
        /// </summary>
        protected bool PanWithLMB;

        public delegate void CameraModeChanging(QuakeCamera cam, Modes oldMode);
        /// <summary>
        /// The event is static, so it is shared by every camera instance. It fires after the new
        /// pose is built and passes the mode being left.
        /// </summary>
        public static event CameraModeChanging CameraModeChangingHandler;


        public Modes Mode {
            get { return m_Mode; }
            set {
                Modes oldMode = m_Mode;

                // Gives the live pose to the old mode's stored record through Set, so that record
                // holds the pose being left.
                InactiveDataDict[oldMode].Set(Data);

                m_Mode = value;

                CameraPositionAndRotation p;
                // p is the stored pose of the new mode. Only the Standard branch reads it.
                InactiveDataDict.TryGetValue(value,out p);
                // m_Mode has already changed, but the view matrix still shows the old pose. The
                // screen-centre ray therefore hits the ground point the user was looking at, and
                // the camera moves onto that point keeping its rotations.
                if (m_Mode == Modes.TopDown)
                {
                    GraphicsDevice gDevice = Game.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
                    WorldCoord wC = Terrain.FindMapWorldCoordAtScreenPos(gDevice.Viewport.Width/2, gDevice.Viewport.Height/2, this);
                    Data.Set(new CameraPositionAndRotation(Data.LeftrightRot, Data.UpdownRot, (Vector3)wC));
                }
                else if(m_Mode == Modes.Standard)
                {
                    // Keeps yaw and position and takes the pitch from the stored Standard pose.
                    Data.Set(new CameraPositionAndRotation(Data.LeftrightRot, p.UpdownRot, Data.CameraPosition));
                }
                // Recomputes pitch and height from the new mode's parameters, which overrides the
                // pitch set just above. SetHeight inside it also rebuilds the view matrix.
                UpdateTiltAndHeightParameters();

                //Raise Event
                if (CameraModeChangingHandler != null) { CameraModeChangingHandler(this, oldMode); }
            }
        }

        /// <summary>
        /// Copies the given pose and rebuilds the view. The rebuild may lift the position above the
        /// ground or clamp it to the map limits.
        /// </summary>
        public void Set(CameraPositionAndRotation value)
        {
            Data.Set(value);
            UpdateViewMatrix();
        } 

        /// <summary>
        /// True while a left-button pan or a right-button rotate is active. Standard mode skips
        /// edge panning while it is set.
        /// </summary>
        public bool IsDragging { get; protected set; }
        public BoundingFrustum BoundingFrustum { get { return m_BoundingFrustum; } }
        /// <summary>
        /// Chooses which bounds UpdateViewMatrix clamps the position to: the playable map limits,
        /// or the whole terrain.
        /// </summary>
        public bool ConfineToPlayableMap { get; set; }

        /// <summary>
        /// The chained constructor runs first, starting at (0,1,15) with zero rotations.
        /// ConfineToPlayableMap is still false while that constructor's view updates run, so those
        /// updates clamp to the whole terrain.
        /// </summary>
        public QuakeCamera(Terrain terrain, Application.ZalteVan game, Viewport viewPort) : this(terrain, game, viewPort, new Vector3(0, MinimumHeightAboveTheGround, 15), 0, 0) {
            Terrain = terrain;
            ConfineToPlayableMap = true;
        }

        public QuakeCamera(Terrain terrain, Application.ZalteVan game, Viewport viewPort, Vector3 startingPos, float lrRot, float udRot) {
            Terrain = terrain;
            Data.LeftrightRot = lrRot;
            Data.UpdownRot = udRot;
            Data.CameraPosition = startingPos;
            Game = game;

            // The projection uses a 45° vertical field of view, the viewport's aspect ratio, a
            // near plane at 0.5 and a far plane at 1000. It never changes afterwards.
            m_ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), viewPort.AspectRatio, 0.5f, 1000);
            UpdateViewMatrix();
            // Centres the hardware cursor so that the first mouse deltas start from the middle of
            // the viewport.
            Mouse.SetPosition(viewPort.Width / 2, viewPort.Height / 2);
            //Push the MouseState along so LastMouseState is populated on first update so scrollwheel is initially accurate
            Mouse.GetState();
            // Overwrites the starting pose just assigned with the centred default pose and default
            // parameters.
            SendCameraToCenter();

            AngleDirDict = new Dictionary<double, Directions>()
            {
                {Math.PI/3d, Directions.nw},
                {Math.PI/2d, Directions.n},
                {Math.PI*2d/3d, Directions.ne},
                {-Math.PI/3d, Directions.sw},
                {-Math.PI/2d, Directions.s},
                {-Math.PI*2d/3d, Directions.se}
            };

            // Has eight entries, adding e and w to the six hex directions.
            // GetCursorDirectionOfForward compares against these with wrap-around.
            AngleCursorDirDict = new Dictionary<double, CursorDirections>()
            {
                {Math.PI/3d, CursorDirections.nw},
                {Math.PI/2d, CursorDirections.n},
                {Math.PI*2d/3d, CursorDirections.ne},
                {(Math.PI*2d/3d) + (Math.PI/4), CursorDirections.e},
                {-Math.PI/3d, CursorDirections.sw},
                {-Math.PI/2d, CursorDirections.s},
                {-Math.PI*2d/3d, CursorDirections.se},
                {-Math.PI/4, CursorDirections.w}
            };

            // Gives each mode a centred starting pose, so the first switch into a mode finds an
            // entry.
            foreach (Modes m in Enum.GetValues(typeof(Modes)))
            {
                InactiveDataDict[m] = new CameraPositionAndRotation();
                InactiveDataDict[m].ToCenter();
            }

            // Sends the camera back to centre whenever a game or a scenario finishes loading.
            ZalteVan.Controllers.GameScene.GameScene.GameDoneLoadingHandler += GameScene_GameDoneLoadingHandler;
            ZalteVan.Controllers.GameScene.GameScene.ScenarioDoneLoadingHandler += GameScene_ScenarioDoneLoadingHandler;
        }

        void GameScene_ScenarioDoneLoadingHandler(ModelSpace.Scenarios.Scenario scenario, bool openForEditor, bool loadingGameDuringGame)
        {
            SendCameraToCenter();
        }

        void GameScene_GameDoneLoadingHandler()
        {
            SendCameraToCenter();
        }

        public void SendCameraToCenter()
        {
            // Resets the live pose and all three parameters. With the defaults in non-free mode,
            // Standard gets pitch -(0.4+0.6·1) = -1 rad and height 5+65·(0.1+0.9·1) = 70. TopDown
            // at 0.5 gives 5+130·0.5 = 70.
            Data.ToCenter();
            StandardTiltParameter= 1;
            StandardHeightParameter = 1;
            TopDownHeightParameter = 0.5f;
            UpdateTiltAndHeightParameters();
        }

        /// <summary>
        /// This method is to give the phenom a copy, because phenom will remain between scenarios.
        /// </summary>
        /// <returns></returns>
        public CameraPositionAndRotation GetCameraPositionAndRotation()
        {
            // Builds a new object from the current values, so the caller never holds the live Data
            // instance.
            return new CameraPositionAndRotation(Data.LeftrightRot, Data.UpdownRot, Data.CameraPosition);
        }

        public void SetCameraPositionAndRotation(CameraPositionAndRotation cpr)
        {
            // Copies the three fields one by one and rebuilds the view. The tilt and height
            // parameters stay as they were, so the next call to UpdateTiltAndHeightParameters
            // overrides this pitch and height.
            Data.LeftrightRot = cpr.LeftrightRot;
            Data.UpdownRot = cpr.UpdownRot;
            Data.CameraPosition  = cpr.CameraPosition;
            UpdateViewMatrix();
        }

        protected void UpdateStandardCamera(GameTime gameTime, int fullReportHeight)
        {
            MouseState mouseState = Mouse.GetState();
            KeyboardState keyState = Keyboard.GetState();
            GraphicsDevice gDevice = Game.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
            // With Alt held, the arrow keys rotate in 45° steps instead of panning, and the wheel
            // changes only the tilt.
            bool altKeyDown = keyState.IsKeyDown(Keys.LeftAlt) || keyState.IsKeyDown(Keys.RightAlt);

            // Skipped on the first frame after construction or ForgetLastMouseState. The frame
            // still records the input states at the end.
            if(LastMouseState.HasValue)
            {
                #region GetMouseScrollDelta

                // The wheel is ignored only when the cursor is both in the bottom fullReportHeight
                // pixels and in the left half. For example, with 1280×720 and a height of 200, it
                // is ignored when Y > 520 and X < 640.
                if (mouseState.Y <= gDevice.Viewport.Height - fullReportHeight || mouseState.X >= gDevice.Viewport.Width/2)
                {
                    //zoom
                    float zoomDelta = -mouseState.ScrollWheelValue + LastMouseState.Value.ScrollWheelValue;
                    //User may be using keyboard to zoom
                    if (LastKeyState.HasValue)
                    {
                        // Only the frame on which a key goes down counts, with a fixed one-step
                        // delta of ±120. Holding the key does not repeat. PageDown is checked
                        // second, so it wins if both go down together.
                        if (keyState.IsKeyDown(Keys.PageUp)){if (!LastKeyState.Value.IsKeyDown(Keys.PageUp)) { zoomDelta = -120; } }
                        if (keyState.IsKeyDown(Keys.PageDown)) { if (!LastKeyState.Value.IsKeyDown(Keys.PageDown)) { zoomDelta = 120; } }
                    }
                    if (zoomDelta != 0)
                    {
                        // Ctrl turns the wheel into yaw: 0.05π per 120 units. For example, a delta
                        // of -120 adds 0.05π (9°) to LeftrightRot.
                        if (keyState.IsKeyDown(Keys.LeftControl) || keyState.IsKeyDown(Keys.RightControl))
                        {
                            Data.LeftrightRot -= (float)((zoomDelta/120)*Math.PI*0.05);
                            UpdateViewMatrix();
                        }
                        else if (keyState.IsKeyDown(Keys.LeftShift) || keyState.IsKeyDown(Keys.RightShift))
                        {
                            // Shift changes only the height parameter. A delta of 120 adds 0.1, or
                            // 0.01 under the free camera, and the result is clamped to [0,1].
                            if (GodMode.FreeCamera) { StandardHeightParameter += zoomDelta/12000; }
                            else { StandardHeightParameter += zoomDelta/1200; }
                            if (StandardHeightParameter < 0) { StandardHeightParameter = 0; }
                            if (StandardHeightParameter > 1) { StandardHeightParameter = 1; }
                            UpdateTiltAndHeightParameters();
                        }
                        else if (altKeyDown)
                        {
                            // Alt changes only the tilt, at 0.1 per 120 units, clamped to [0,1].
                            StandardTiltParameter += zoomDelta/1200;
                            if (StandardTiltParameter < 0) { StandardTiltParameter = 0; }
                            if (StandardTiltParameter > 1) { StandardTiltParameter = 1; }
                            UpdateTiltAndHeightParameters();
                        }
                        else
                        {
                            // With no modifier, tilt and height move together. The clamped tilt is
                            // copied into the height, so one wheel step lowers the view and
                            // flattens it at the same time.
                            if (GodMode.FreeCamera) { StandardTiltParameter += zoomDelta / 12000; }
                            else {StandardTiltParameter += zoomDelta/1200;}
                            if (StandardTiltParameter < 0) { StandardTiltParameter = 0; }
                            if (StandardTiltParameter > 1) { StandardTiltParameter = 1; }
                            StandardHeightParameter = StandardTiltParameter;
                            UpdateTiltAndHeightParameters();
                        }

                    }
                }
                #endregion
                #region Calculate isDraggingWithRMB
                bool isDraggingWithRMB = false;
                // The timestamp is refreshed on every frame the right button is up. Only a hold
                // lasting longer than TimeSpanForRmbCamera (500 ms) turns on rotate-dragging, so a
                // short right click never rotates.
                if (mouseState.RightButton != ButtonState.Pressed) { LastTimeWhenRightMouseButtonNotDown = gameTime.TotalGameTime; }
                if (gameTime.TotalGameTime - LastTimeWhenRightMouseButtonNotDown > TimeSpanForRmbCamera)
                {
                    isDraggingWithRMB = true;
                }
                #endregion
                #region Rotation
                // Right is checked first, so Alt+Right wins over Alt+Left on the same frame. A
                // rotation also skips the whole drag and pan block for that frame.
                bool rotationDone = false;
                if (LastKeyState.HasValue && keyState.IsKeyDown(Keys.Right) && !LastKeyState.Value.IsKeyDown(Keys.Right))
                {
                    if (altKeyDown)
                    {
                        // One 45° yaw step per fresh key press. The tilt and height are reapplied
                        // before the view is rebuilt.
                        if (Data != null) { Data.LeftrightRot += MathHelper.PiOver4; }
                        UpdateTiltAndHeightParameters();
                        UpdateViewMatrix();
                        rotationDone = true;
                    }
                }
                if (!rotationDone && LastKeyState.HasValue && keyState.IsKeyDown(Keys.Left) && !LastKeyState.Value.IsKeyDown(Keys.Left))
                {
                    if (altKeyDown)
                    {
                        if (Data != null) { Data.LeftrightRot -= MathHelper.PiOver4; }
                        UpdateTiltAndHeightParameters();
                        UpdateViewMatrix();
                        rotationDone = true;
                    }
                }
                #endregion
                #region Drag - Pan

                if (!rotationDone)
                {
                    #region LMB Pan

                    // Pans by the mouse movement since the last frame, opposite to the pointer's
                    // motion in camera space. The step is the pixel distance divided by 10: moving
                    // 30 by 40 pixels covers 50, so the camera moves 5 units.
                    if (PanWithLMB && mouseState.LeftButton == ButtonState.Pressed)
                    {
                        Vector3 movedVector = new Vector3(LastMouseState.Value.X - mouseState.X, 0,
                                                           LastMouseState.Value.Y - mouseState.Y);
                        // A zero vector returns early inside AddToCameraPositionXzOnly, so holding
                        // the button without moving still counts as dragging.
                        AddToCameraPositionXzOnly(movedVector, movedVector.Length() / 10);
                        IsDragging = true;
                        CursorManager.Instance.DraggingMap = true;
                        CursorManager.Instance.Camera = false;
                    }
                    #endregion
                    else if (PanWithRMB && mouseState.RightButton == ButtonState.Pressed && isDraggingWithRMB)
                    {
                        {
                            // Horizontal movement yaws by 0.05π per 120 pixels. Vertical movement
                            // changes the tilt by 1/900 per pixel, clamped to [0,1], and leaves
                            // the height parameter alone.
                            float deltaX = LastMouseState.Value.X - mouseState.X;
                            Data.LeftrightRot += (float)((deltaX / 120) * Math.PI * 0.05);
                            float deltatilt = LastMouseState.Value.Y - mouseState.Y;
                            StandardTiltParameter = MathHelper.Clamp(StandardTiltParameter + (deltatilt / (900)), 0f, 1f);
                            UpdateTiltAndHeightParameters();
                            UpdateViewMatrix();
                            IsDragging = true;
                            CursorManager.Instance.Camera = true;
                            CursorManager.Instance.DraggingMap = false;
                        }
                    }
                    else
                    {
                        // With neither drag active, all drag flags are cleared. This lets edge
                        // panning below run again.
                        IsDragging = false;
                        CursorManager.Instance.DraggingMap = false;
                        CursorManager.Instance.Camera = false;
                    }
                }
                #endregion
            }
            #region camera Pan on mouse at edge
            // Edge panning runs even on the first frame, but not while a drag is active.
            if (OptionManager.Instance.CameraPanAtScreensEdge() && IsDragging != true)
            {
                gDevice = Game.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
                bool cameraIsPanning = false;
                // Each check is independent, so a corner within 5 pixels of two edges pans
                // diagonally. The cursor flags set here are cleared only on a frame with no edge.
                if (mouseState.X < 5)
                {
                    AddToCameraPositionXzOnly(new Vector3(-1, 0, 0), PanSpeed);
                    CursorManager.Instance.West = true;
                    cameraIsPanning = true;
                }
                if (mouseState.X > gDevice.Viewport.Width - 5)
                {
                    AddToCameraPositionXzOnly(new Vector3(1, 0, 0), PanSpeed);
                    CursorManager.Instance.East = true;
                    cameraIsPanning = true;
                }
                if (mouseState.Y < 5)
                {
                    AddToCameraPositionXzOnly(new Vector3(0, 0, -1), PanSpeed);
                    CursorManager.Instance.North = true;
                    cameraIsPanning = true;
                }
                if (mouseState.Y > gDevice.Viewport.Height - 5)
                {
                    AddToCameraPositionXzOnly(new Vector3(0, 0, 1), PanSpeed);
                    CursorManager.Instance.South = true;
                    cameraIsPanning = true;
                }
                if (!cameraIsPanning)
                {
                    CursorManager.Instance.ClearNSEW();
                }
            }
            #endregion
            #region Pan From Keyboard
            // The keys pan 0.5 units per frame along the camera's flattened forward or right
            // direction for as long as they are held. There is no fresh-press check here.
            if (!altKeyDown)
            {
                if (keyState.IsKeyDown(Keys.Up) || keyState.IsKeyDown(Keys.W))
                {
                    AddToCameraPositionXzOnly(new Vector3(0, 0, -2), 0.5f);
                }
                if (keyState.IsKeyDown(Keys.Down) || keyState.IsKeyDown(Keys.S))
                {
                    AddToCameraPositionXzOnly(new Vector3(0, 0, 2), 0.5f);
                }
                if (keyState.IsKeyDown(Keys.Right) || keyState.IsKeyDown(Keys.D))
                {
                    AddToCameraPositionXzOnly(new Vector3(2, 0, 0), 0.5f);
                }
                if (keyState.IsKeyDown(Keys.Left) || keyState.IsKeyDown(Keys.A))
                {
                    AddToCameraPositionXzOnly(new Vector3(-2, 0, 0), 0.5f);
                }
            }
            #endregion
            // Saved last, so that the next frame's wheel deltas and key-press edges compare
            // against this frame.
            LastMouseState = mouseState;
            LastKeyState = keyState;
        }

        protected void UpdateTopDownCamera(GameTime gameTime, int fullReportHeight)
        {
            MouseState mouseState = Mouse.GetState();
            KeyboardState keyState = Keyboard.GetState();
            GraphicsDevice gDevice = Game.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;

            if (LastMouseState.HasValue)
            {
                #region GetMouseScrollDelta

                if (mouseState.Y <= gDevice.Viewport.Height - fullReportHeight || mouseState.X >= gDevice.Viewport.Width / 2)
                {
                    //zoom
                    float zoomDelta = mouseState.ScrollWheelValue - LastMouseState.Value.ScrollWheelValue;
                    //User may be using keyboard to zoom
                    if (LastKeyState.HasValue)
                    {
                        if (keyState.IsKeyDown(Keys.PageUp)) { if (!LastKeyState.Value.IsKeyDown(Keys.PageUp)) { zoomDelta = 120; } }
                        if (keyState.IsKeyDown(Keys.PageDown)) { if (!LastKeyState.Value.IsKeyDown(Keys.PageDown)) { zoomDelta = -120; } }
                    }
                    if (zoomDelta != 0)
                    {
                        if (keyState.IsKeyDown(Keys.LeftControl) || keyState.IsKeyDown(Keys.RightControl))
                        {
                            Data.LeftrightRot -= (float)((zoomDelta / 120) * Math.PI * 0.05);
                            UpdateViewMatrix();
                        }
                        else
                        {
                            // Rolling the wheel up by 120 lowers the parameter by 0.1. The floor
                            // of 0.2 keeps the non-free height at or above 5+130·0.2 = 31.
                            TopDownHeightParameter += (-zoomDelta/1200);
                            if (TopDownHeightParameter < 0.2f) { TopDownHeightParameter = 0.2f;}
                            if (TopDownHeightParameter > 1) { TopDownHeightParameter = 1; }
                            UpdateTiltAndHeightParameters();
                        }
                    }
                }

                #endregion
                    #region Calculate isDraggingWithRMB
                    // Uses the same 500 ms rule as the Standard routine for right-button rotation.
                    bool isDraggingWithRMB = false;
                    if (mouseState.RightButton != ButtonState.Pressed) { LastTimeWhenRightMouseButtonNotDown = gameTime.TotalGameTime; }
                    if (gameTime.TotalGameTime - LastTimeWhenRightMouseButtonNotDown > TimeSpanForRmbCamera)
                    {
                        isDraggingWithRMB = true;
                    }
                    #endregion
                    #region Drag - Pan

                    #region LMB Pan

                    // Uses the yaw-only mover. Rotating by the almost vertical pitch would turn
                    // the drag's Z part into Y, which the flattening step then throws away.
                    if (PanWithLMB && mouseState.LeftButton == ButtonState.Pressed)
                    {
                        Vector3 movedVector = new Vector3(LastMouseState.Value.X - mouseState.X, 0,
                                                           LastMouseState.Value.Y - mouseState.Y);
                        // Skipping zero movement means a still cursor does not move the camera,
                        // while IsDragging stays set.
                        if (movedVector != Vector3.Zero) { AddToCameraPositionXzOnlyForTopDownCamera(movedVector, movedVector.Length() / 10); }
                        IsDragging = true;
                        CursorManager.Instance.DraggingMap = true;
                    }
                    #endregion
                    else if (PanWithRMB && mouseState.RightButton == ButtonState.Pressed && isDraggingWithRMB)
                    {
                        {
                            // The tilt change goes into StandardTiltParameter, which the TopDown
                            // branch of UpdateTiltAndHeightParameters does not read. Only the yaw
                            // change shows while this mode is active.
                            float deltaX = LastMouseState.Value.X - mouseState.X;
                            Data.LeftrightRot += (float)((deltaX / 120) * Math.PI * 0.05);
                            float deltatilt = LastMouseState.Value.Y - mouseState.Y;
                            StandardTiltParameter = MathHelper.Clamp(StandardTiltParameter + (deltatilt / (900)), 0f, 1f);
                            UpdateTiltAndHeightParameters();
                            UpdateViewMatrix();
                            IsDragging = true;
                            CursorManager.Instance.Camera = true;
                            CursorManager.Instance.DraggingMap = false;
                        }
                    }
                    else
                    {
                        IsDragging = false;
                        CursorManager.Instance.DraggingMap = false;
                        CursorManager.Instance.Camera = false;
                    }
                    #endregion
            }
            #region camera Pan on mouse at edge
            // Unlike Standard, edge panning here is not suspended while dragging.
            if (OptionManager.Instance.CameraPanAtScreensEdge())
            {
                gDevice = Game.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
                bool cameraIsPanning = false;
                if (mouseState.X < 5)
                {
                    AddToCameraPositionXzOnly(new Vector3(-1, 0, 0), PanSpeed);
                    CursorManager.Instance.West = true;
                    cameraIsPanning = true;
                }
                if (mouseState.X > gDevice.Viewport.Width - 5)
                {
                    AddToCameraPositionXzOnly(new Vector3(1, 0, 0), PanSpeed);
                    CursorManager.Instance.East = true;
                    cameraIsPanning = true;
                }
                if (mouseState.Y < 5)
                {
                    AddToCameraPositionXzOnly(new Vector3(0, 0, -1), PanSpeed);
                    CursorManager.Instance.North = true;
                    cameraIsPanning = true;
                }
                if (mouseState.Y > gDevice.Viewport.Height - 5)
                {
                    AddToCameraPositionXzOnly(new Vector3(0, 0, 1), PanSpeed);
                    CursorManager.Instance.South = true;
                    cameraIsPanning = true;
                }
                if (!cameraIsPanning)
                {
                    CursorManager.Instance.ClearNSEW();
                }
            }
            #endregion
            #region Pan From Keyboard
            // Not gated by Alt. PanSpeed sets only the vector's length, which is normalized, so
            // every held key moves the camera 0.5 units per frame.
            if (keyState.IsKeyDown(Keys.Up) || keyState.IsKeyDown(Keys.W))
            {
                AddToCameraPositionXzOnly(new Vector3(0, 0, -PanSpeed), 0.5f);
            }
            if (keyState.IsKeyDown(Keys.Down) || keyState.IsKeyDown(Keys.S))
            {
                AddToCameraPositionXzOnly(new Vector3(0, 0, PanSpeed), 0.5f);
            }
            if (keyState.IsKeyDown(Keys.Right) || keyState.IsKeyDown(Keys.D))
            {
                AddToCameraPositionXzOnly(new Vector3(PanSpeed, 0, 0), 0.5f);
            }
            if (keyState.IsKeyDown(Keys.Left) || keyState.IsKeyDown(Keys.A))
            {
                AddToCameraPositionXzOnly(new Vector3(-PanSpeed, 0, 0), 0.5f);
            }
            #endregion
            LastMouseState = mouseState;
            LastKeyState = keyState;
        }

        /// <summary>
        /// 500 ms: how long the right button must stay down before right-drag rotation starts.
        /// </summary>
        private readonly TimeSpan TimeSpanForRmbCamera = new TimeSpan(0,0,0,0,500);
        protected bool PanWithRMB = true;
        protected TimeSpan LastTimeWhenRightMouseButtonNotDown;
        /// <summary>
        /// Runs one mode's input routine per frame. The default case does nothing for values
        /// outside the enum.
        /// </summary>
        public void Update(GameTime gameTime, int fullReportHeight) {
            switch (Mode)
            {
                default: return;
                case Modes.Standard: UpdateStandardCamera(gameTime, fullReportHeight); return;
                case Modes.TopDown: UpdateTopDownCamera(gameTime, fullReportHeight); return;
            }

        }
        /// <summary>
        /// Maps the parameters of the current mode to a pitch and a height. Both change together,
        /// and SetHeight rebuilds the view matrix.
        /// </summary>
        protected void UpdateTiltAndHeightParameters()
        {
            switch (Mode)
            {
                default: return;
                case Modes.Standard:
                    // In free-camera mode the pitch is -π·t, so t = 0.5 looks straight down.
                    // Otherwise the pitch runs from -0.4 rad at t = 0 to -1.0 rad at t = 1.
                    if (GodMode.FreeCamera) { Data.UpdownRot = MathHelper.Pi*StandardTiltParameter * -1; }
					else { Data.UpdownRot = (0.4f + (StandardTiltParameter * 0.6f)) * -1; }
                    // The free-camera height is 650·h. Otherwise it is 5+65·(0.1+0.9·h), which
                    // runs from 11.5 at h = 0 to 70 at h = 1. UpdateViewMatrix may still raise it
                    // to ground height plus 1.
                    if (GodMode.FreeCamera) SetHeight(65*10*StandardHeightParameter);
                    else SetHeight(5+(65*(0.1f+(StandardHeightParameter*0.9f))));
                    return;
                case Modes.TopDown:
					// Just off straight down. Vectors rotated through this pitch keep a small
					// horizontal part, which AddToCameraPositionXzOnly's normalization scales back
					// to unit length.
					Data.UpdownRot = -MathHelper.PiOver2 + 0.001f;//TopDown = (theta/2) - fixed
                    if (GodMode.FreeCamera) SetHeight(5 + (270 * (TopDownHeightParameter)));
                    else SetHeight(5 + (130 * (TopDownHeightParameter))); 
                    return;
            }
        }

        /// <summary>
        /// Moves along the fully rotated vector, including any vertical part, by half its length.
        /// The vector is not normalized.
        /// </summary>
        protected void AddToCameraPosition(Vector3 vectorToAdd) {
            Matrix rotationMatrix = Matrix.CreateRotationX(Data.UpdownRot) * Matrix.CreateRotationY(Data.LeftrightRot);
            Vector3 newVector = Vector3.Transform(vectorToAdd, rotationMatrix);
            Data.CameraPosition += 0.5f * newVector;
            UpdateViewMatrix();
        }

        /// <summary>
        /// Rotates by pitch and yaw, drops the vertical part and normalizes. Each call then moves
        /// exactly moveSpeed units on the ground plane, whatever the input's length. The early
        /// return on zero avoids normalizing a zero vector.
        /// </summary>
        protected void AddToCameraPositionXzOnly(Vector3 vectorToAdd, float moveSpeed) {
            if (vectorToAdd == Vector3.Zero) { return; }
            Matrix rotationMatrix = Matrix.CreateRotationX(Data.UpdownRot) * Matrix.CreateRotationY(Data.LeftrightRot);
            Vector3 newVector = Vector3.Transform(vectorToAdd, rotationMatrix);
            newVector.Y = 0;
            newVector.Normalize();
            Data.CameraPosition += moveSpeed * newVector;
            UpdateViewMatrix();
        }

        /// <summary>
        /// Applies yaw only, so the drag direction does not depend on the near-vertical top-down
        /// pitch.
        /// </summary>
        protected void AddToCameraPositionXzOnlyForTopDownCamera(Vector3 vectorToAdd, float moveSpeed) {
            if (vectorToAdd == Vector3.Zero) { return; }
            Matrix rotationMatrix = Matrix.CreateRotationY(Data.LeftrightRot);
            Vector3 newVector = Vector3.Transform(vectorToAdd, rotationMatrix);
            newVector.Y = 0;
            newVector.Normalize();
            Data.CameraPosition += moveSpeed * newVector;
            UpdateViewMatrix();
        }

        /// <summary>
        /// Defaults the step to 0.5 units.
        /// </summary>
        protected void AddToCameraPosition_YOnly(Vector3 vectorToAdd) {
            AddToCameraPosition_YOnly(vectorToAdd, 0.5f);
        }
        /// <summary>
        /// Keeps only the vertical part of the rotated vector and normalizes it. Each call moves
        /// moveSpeed units up or down.
        /// </summary>
        protected void AddToCameraPosition_YOnly(Vector3 vectorToAdd, float moveSpeed) {
            Matrix rotationMatrix = Matrix.CreateRotationX(Data.UpdownRot) * Matrix.CreateRotationY(Data.LeftrightRot);
            Vector3 newVector = Vector3.Transform(vectorToAdd, rotationMatrix);
            newVector.X = 0;
            newVector.Z = 0;
            newVector.Normalize();
            Data.CameraPosition += moveSpeed*newVector;
            UpdateViewMatrix();
        }

        protected void UpdateViewMatrix() {
            // Without a terrain the position is neither lifted nor clamped, and only the matrices
            // are rebuilt.
            if (Terrain != null) {
                //keep above terrain 
                float groundHeight = Terrain.GetExactHeightAt(new WorldCoord(Data.CameraPosition));
                // The ground height is sampled at the position before the X-Z clamp below.
                Data.CameraPosition.Y = Math.Max(Data.CameraPosition.Y, groundHeight + MinimumHeightAboveTheGround);
                
                WorldCoord up, bL;
                // up holds the larger X and smaller Z of the playable limits, and bL the reverse.
                // A 40-unit margin applies on each side. For example, limits with X from 0 to 100
                // let the camera X range from -40 to 140.
                if (ConfineToPlayableMap && Terrain.GetMapLimitsInWorldCoord(out up, out bL)) {
                    Data.CameraPosition.X = MathHelper.Clamp(Data.CameraPosition.X, bL.x - 40,
                                                           up.x + 40);
                    Data.CameraPosition.Z = MathHelper.Clamp(Data.CameraPosition.Z, up.z - 40,
                                                              bL.z + 40);
                } else {
                    // Falls back to the terrain corners with the same 40-unit margin. It also
                    // applies when confinement is on but GetMapLimitsInWorldCoord returns false.
                    Data.CameraPosition.X = MathHelper.Clamp(Data.CameraPosition.X, Terrain.UpperRight.X - 40,
                                                           Terrain.BottomLeft.X + 40);
                    Data.CameraPosition.Z = MathHelper.Clamp(Data.CameraPosition.Z, Terrain.BottomLeft.Z - 40,
                                                              Terrain.UpperRight.Z + 40);
                }
            }

            // Pitch about X first, then yaw about Y, applied to the default forward (0,0,-1) and
            // up (0,1,0).
            Matrix cameraRotation = Matrix.CreateRotationX(Data.UpdownRot) * Matrix.CreateRotationY(Data.LeftrightRot);

            Vector3 cameraOriginalTarget = new Vector3(0, 0, -1);
            Vector3 cameraOriginalUpVector = new Vector3(0, 1, 0);

            Vector3 cameraRotatedTarget = Vector3.Transform(cameraOriginalTarget, cameraRotation);
            Vector3 cameraFinalTarget = Data.CameraPosition + cameraRotatedTarget;

            Vector3 cameraRotatedUpVector = Vector3.Transform(cameraOriginalUpVector, cameraRotation);
            // The up vector is rotated too, so it stays at right angles to the view direction even
            // at steep pitch. The target is one unit ahead.
            m_ViewMatrix = Matrix.CreateLookAt(Data.CameraPosition, cameraFinalTarget, cameraRotatedUpVector);
            // Rebuilt together with the view matrix, so culling always matches the last view.
            m_BoundingFrustum = new BoundingFrustum(ViewMatrix * ProjectionMatrix);
        }

        /// <summary>
        /// Builds a frustum for any eye and target with the current projection and the current
        /// view's up vector. The camera's own state is left unchanged.
        /// </summary>
        public BoundingFrustum FrustumFrom(Vector3 cameraPos, Vector3 targetPos) {
            Matrix viewMatrix = Matrix.CreateLookAt(cameraPos, targetPos, m_ViewMatrix.Up);
            return new BoundingFrustum(viewMatrix * ProjectionMatrix);
        }

        /// <summary>
        /// Returns null in case of error.
        /// </summary>
        public Directions? GetHexMapDirectionOfForward()
        {
            float deltaX = Forward.X;
            float deltaZ = Forward.Z;
            // Atan2(z, x) gives an angle in (-π, π]. For example, a forward with x = 0 and
            // negative z gives -π/2, which maps to s.
            double angle = Math.Atan2(deltaZ, deltaX);
            Directions? closestDir = null;
            double minAngleDelta = 99999d;
            foreach (double d in AngleDirDict.Keys)
            {
                double d2 = d;
                // Differences are not wrapped around ±π. A forward along -X (angle π) is closest
                // to the 2π/3 key and gives ne. The result stays null only if no comparison
                // succeeds, as with a NaN angle.
                if (Math.Abs(d2 - angle) < minAngleDelta)
                {
                    closestDir = AngleDirDict[d2];
                    minAngleDelta = Math.Abs(d2 - angle);
                }
            }
            return closestDir;
        }

        /// <summary>
        /// Returns null in case of error.
        /// </summary>
		public CursorDirections? GetCursorDirectionOfForward()
        {
            float deltaX = Forward.X;
            float deltaZ = Forward.Z;
            double angle = Math.Atan2(deltaZ, deltaX);
            CursorDirections? closestDir = null;
            double minAngleDelta = 99999d;
            foreach (double d in AngleCursorDirDict.Keys)
            {
                double d2 = d;
                double delta = Math.Abs(d2 - angle);
                // Wraps differences above π into the shorter way round the circle. At angle 3.0,
                // the se key (-2.094) is 5.094 away, which becomes about 1.19. The e key (2.880)
                // is 0.12 away and wins.
                if (delta > Math.PI) { delta = 2d * Math.PI - delta; }
                if (delta < minAngleDelta)
                {
                    closestDir = AngleCursorDirDict[d2];
                    minAngleDelta = delta;
                }
            }
            return closestDir;
        }

        /// <summary>
        /// Writes Data directly without rebuilding the view matrix. The change shows only after a
        /// later call that runs UpdateViewMatrix.
        /// </summary>
        public float UpdownRot
        {
            get { return Data.UpdownRot; }
            set { Data.UpdownRot = value; }
        }

        public float LeftrightRot
        {
            get { return Data.LeftrightRot; }
            set { Data.LeftrightRot = value; }
        }
        public Matrix ProjectionMatrix {
            get { return m_ProjectionMatrix; }
        }

        public Matrix ViewMatrix {
            get { return m_ViewMatrix; }
        }
            
        /// <summary>
        /// The setter rebuilds the view, so the assigned value may come back lifted or clamped.
        /// </summary>
        public Vector3 Position {
            get { return Data.CameraPosition; }
            set {
                Data.CameraPosition = value;
                UpdateViewMatrix();
            }
        }

        /// <summary>
        /// Y is set and then possibly raised by the terrain floor in UpdateViewMatrix.
        /// </summary>
        public void SetHeight(float height) {
            Data.CameraPosition.Y = height;
            UpdateViewMatrix();
        }

        public float GetHeight() {
            return Data.CameraPosition.Y;
        }

        /// <summary>
        /// One unit ahead along Forward, worked out from Data and not from the view matrix. It
        /// therefore includes rotation changes not yet applied to the view.
        /// </summary>
        public Vector3 TargetPosition {
            get {
                Matrix cameraRotation = Matrix.CreateRotationX(Data.UpdownRot) * Matrix.CreateRotationY(Data.LeftrightRot);
                Vector3 cameraOriginalTarget = new Vector3(0, 0, -1);
                Vector3 cameraRotatedTarget = Vector3.Transform(cameraOriginalTarget, cameraRotation);
                Vector3 cameraFinalTarget = Data.CameraPosition + cameraRotatedTarget;
                return cameraFinalTarget;
            }
        }

        /// <summary>
        /// A unit vector, because a pure rotation of (0,0,-1) keeps its length.
        /// </summary>
        public Vector3 Forward {
            get {
                Matrix cameraRotation = Matrix.CreateRotationX(Data.UpdownRot) * Matrix.CreateRotationY(Data.LeftrightRot);
                Vector3 cameraOriginalTarget = new Vector3(0, 0, -1);
                Vector3 cameraRotatedTarget = Vector3.Transform(cameraOriginalTarget, cameraRotation);
                return cameraRotatedTarget;
            }
        }

        /// <summary>
        /// The camera's right-hand direction: +X rotated by pitch and yaw.
        /// </summary>
        public Vector3 SideVector {
            get {
                Matrix cameraRotation = Matrix.CreateRotationX(Data.UpdownRot) * Matrix.CreateRotationY(Data.LeftrightRot);
                Vector3 cameraOriginalTarget = new Vector3(1, 0, 0);
                Vector3 cameraRotatedTarget = Vector3.Transform(cameraOriginalTarget, cameraRotation);
                return cameraRotatedTarget;
            }
        }

        /// <summary>
        /// The same up vector that UpdateViewMatrix passes to CreateLookAt.
        /// </summary>
        public Vector3 UpVector {
            get {
                Matrix cameraRotation = Matrix.CreateRotationX(Data.UpdownRot) * Matrix.CreateRotationY(Data.LeftrightRot);
                Vector3 cameraOriginalTarget = new Vector3(0, 1, 0);
                Vector3 cameraRotatedTarget = Vector3.Transform(cameraOriginalTarget, cameraRotation);
                return cameraRotatedTarget;
            }
        }

        /// <summary>
        /// Unprojects the pointer at depth 0 and depth 1 to get points on the near and far planes.
        /// The ray starts on the near plane. Its direction is not normalized and spans the
        /// near-to-far distance. The last built view matrix is used.
        /// </summary>
        public Ray GetPointerRay(Vector2 pointerPosition) {
            GraphicsDevice gDevice = Game.Services.GetService(typeof (GraphicsDevice)) as GraphicsDevice;
            // create 2 positions of the mouse on the screen, one far and one near 
            Vector3 nearPoint = new Vector3(pointerPosition.X, pointerPosition.Y, 
                                            0);
            Vector3 farPoint = new Vector3(pointerPosition.X, pointerPosition.Y,
                                            1);

            // use Viewport.Unproject to tell what those two screen space 
            // positions would be in world space. we'll need the projection 
            // matrix and view matrix, which we have saved as member variables. 
            // We also need a world matrix, which can just be identity.

            Vector3 nearPointWorld = gDevice.Viewport.Unproject(nearPoint, ProjectionMatrix, ViewMatrix, Matrix.Identity);
            Vector3 farPointWorld = gDevice.Viewport.Unproject(farPoint, ProjectionMatrix, ViewMatrix, Matrix.Identity);

            Vector3 direction = farPointWorld - nearPointWorld;
            Ray ray = new Ray(nearPointWorld,direction);
            return ray;
        }

        #region ICamera Members

        /// <summary>
        /// Explicit interface members that forward to the public properties.
        /// </summary>
        Vector3 ICamera.GetPosition() {
            return Position;
        }

        Vector3 ICamera.GetForward() {
            return Forward;
        }

        Vector3 ICamera.GetUp() {
            return UpVector;
        }

        /// <summary>
        /// Compares position, forward and up with exact floating-point equality, so any tiny
        /// difference gives false.
        /// </summary>
        public bool AreEqual(ICamera a)
        {
            return (a.GetPosition() == ((ICamera)this).GetPosition() && a.GetForward() == ((ICamera)this).GetForward() &&
                    a.GetUp() == ((ICamera)this).GetUp());
        }
        #endregion

        /// <summary>
        /// The next Update skips wheel, drag and rotation handling and only records fresh states. A
        /// wheel change made meanwhile is therefore not applied as one large jump.
        /// </summary>
        public void ForgetLastMouseState() { LastMouseState = null; }
        /// <summary>
        /// When false, a held left button falls through to the right-button rotation branch or to
        /// clearing the drag flags.
        /// </summary>
        public void PanWithLeftMouseButtonDown(bool shouldPan)
        {
            PanWithLMB = shouldPan;
        }
    }
}
