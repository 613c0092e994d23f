/*
 * A game-scene state that lets a player choose one hex or one piece while refusing targets listed
 * as invalid. Callers set the pick kind, the network flag and a callback with PrepareToSwitchTo,
 * then enter with SwitchTo, which records the invalid targets, flags invalid pieces, shows a
 * Cancel button and clears earlier picks. Each Update turns a mouse release over a valid target
 * either into a UserInterface network message or into a direct call of the matching handler; the
 * handlers store PickHex or PickPiece, run the callback and pop the state. Between clicks, Update
 * drives the mouse-over tooltip and the cursor's Select and Invalid flags, and
 * SwitchFromPickSomethingState undoes the piece and cursor flags on exit.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using ZalteVan.Controllers.CursorStuff;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.Network;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Models3d;
using ZalteVan.DORVADEX.Buttons;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.XNA;

namespace ZalteVan.Controllers.GameStates
{
    // =================================================================================
    // PickSomethingState
    // =================================================================================
    public class PickSomethingState : GameSceneState
    {

        private readonly UserInterface UserInterface;

        /// <summary>
        /// This is an optional headline that Draw centers at the top of the screen; null draws
        /// nothing.
        /// </summary>
        private string Message;

        //========================
        // tells what kind of object a click picks
        //========================
        private WhatPick WhatPickType;

        //========================
        // This field tells whether the user input event handlers send the names of the objects
        // as messages over the network, or simply call a method in the pickstace to
        // handle directly
        //========================
        private bool AreUsingNetworkMessages;

        /// <summary>
        /// Selects which branch of Update is active: Hex checks the pointer's map coordinate, while
        /// Piece ray-picks a model under the mouse.
        /// </summary>
        public enum WhatPick
        {
            Hex,
            Piece
        };

        //========================
        // delegate
        //========================
        private DoWhenClickOnValid DoWhenClickOnValidHandler;
        /// <summary>
        /// Receives the game time and the picked location as a WorldCoord; for a piece this is the
        /// piece's map position converted.
        /// </summary>
        public delegate void DoWhenClickOnValid(GameTime gameTime, WorldCoord worldCoord);

        /// <summary>
        /// Null when the state is entered through the parameterless SwitchTo, in which case no
        /// Cancel button is built and no player symbol is drawn.
        /// </summary>
        protected Player Player;

        /// <summary>
        /// Holds the result of the last pick. Both fields are reset to null on entering the state
        /// and on cancel, so after the pop they hold only a value picked during this visit.
        /// </summary>
        public MapCoord? PickHex;
        public Piece PickPiece;

        /// <summary>
        /// These lists are never null after SwitchTo, which substitutes empty lists, so Update can
        /// call Contains without a null check; before any SwitchTo they are null.
        /// </summary>
        private List<MapCoord> InvalidHexList;
        private List<Piece> InvalidPieceList;

        ////////////////////////////////////////// End of Fields

        //============================================
        // PickSomethingState
        //============================================
        public PickSomethingState(GameScene.GameScene gameScene, Context context, GameSceneStateMachine machine, int nextState)
            : base(gameScene, context, machine, nextState)
        {
            this.UserInterface = gameScene.UserInterface;

            // The constructor subscribes once for the life of the object, so each handler first
            // checks that this state is the machine's current one and ignores UI events otherwise.
            UserInterface.PickSomethingStateHexPickingHandler
                += new UserInterface.PickSomethingStateHexPicking(UserInterface_PickSomethingStateHexPickingHandler);
            UserInterface.PickSomethingStatePiecePickingHandler
                += new UserInterface.PickSomethingStatePiecePicking(UserInterface_PickSomethingStatePiecePickingHandler);
            UserInterface.PickSomethingStateCancelingHandler
                += new UserInterface.PickSomethingStateCanceling(UserInterface_PickSomethingStateCancelingHandler);
        }

        //============================================
        // UserInterface_PickSomethingStateCancelingHandler
        //============================================
        private void UserInterface_PickSomethingStateCancelingHandler()
        {
            if (this.Machine.GameSceneState != this)
            {
                return;
            }

            // Clearing the headline and mouse-over reports removes the prompt and the tooltip
            // before leaving; the callback is not called on cancel.
            ICommand.HeadlineSubject.Report(new ObserverMsg { DoClear = true });
            GameSceneState.MouseOverSubject.Report(new ObserverMsg() { DoClear = true });

            PickHex = null;
            PickPiece = null;
            // Canceling leaves the state through the same pop command as a successful pick.
            new PopPickSomethingState_Command().Execute();
        }

        //============================================
        // UserInterface_PickSomethingStatePiecePickingHandler
        //============================================
        private void UserInterface_PickSomethingStatePiecePickingHandler(Piece piece)
        {
            if (this.Machine.GameSceneState != this)
            {
                return;
            }
            // The pick is stored before the callback runs, so the callback and anything reading
            // PickPiece afterwards see the chosen piece.
            this.PickPiece = piece;
            //========================
            // call any given delegate, if the input is a valid one
            //========================
            if (DoWhenClickOnValidHandler != null)
            {
                // The callback runs while this state is still current; the pop command follows
                // only after it returns.
                DoWhenClickOnValidHandler(Context.GameTime, (WorldCoord)piece.MapPos);
            }

            new PopPickSomethingState_Command().Execute();
        }

        //============================================
        // UserInterface_PickSomethingStateHexPickingHandler
        //============================================
        void UserInterface_PickSomethingStateHexPickingHandler(MapCoord coord)
        {
            if (this.Machine.GameSceneState != this)
            {
                return;
            }
            // Same order as the piece handler: store the hex, run the callback, then pop.
            this.PickHex = coord;

            //========================
            // call any given delegate, if the input is a valid one
            //========================
            if (DoWhenClickOnValidHandler != null)
            {
                DoWhenClickOnValidHandler(Context.GameTime, (WorldCoord)coord);
            }

            new PopPickSomethingState_Command().Execute();
        }

        //============================================
        // PrepareToSwitchTo
        // - different options for WhatPick - need to supply relevant objects for highlighting etc
        //============================================
        public void PrepareToSwitchTo(WhatPick what, bool areUsingNetworkMessages,
            DoWhenClickOnValid doWhenClickOnValidHandler)
        {
            // This only stores settings. It must come before the Update calls that read them,
            // because SwitchTo sets neither the pick kind nor the callback.
            this.WhatPickType = what;
            this.AreUsingNetworkMessages = areUsingNetworkMessages;
            this.DoWhenClickOnValidHandler = doWhenClickOnValidHandler;
        }

        //============================================
        // DrawSelections
        //============================================
        public override bool DrawSelections()
        {
            return false;
        }

        //============================================
        // SwitchTo
        //============================================
        public override void SwitchTo()
        {
            // Entering without arguments means no player, no invalid targets and no message: every
            // hex or piece is accepted and no Cancel button appears.
            this.SwitchTo(null, null, null, null);
        }

        //============================================
        // SwitchTo
        //============================================
        public void SwitchTo(Player player, List<MapCoord> invalidHexList, List<Piece> invalidPieceList, string message)
        {
            this.Player = player;
            // Null lists become empty ones, so passing null and passing an empty list behave the
            // same.
            this.InvalidHexList = invalidHexList ?? new List<MapCoord>();
            this.InvalidPieceList = invalidPieceList ?? new List<Piece>();

            this.Message = message;

            // Each invalid piece is flagged so it can be shown as not selectable; the flags stay
            // set until SwitchFromPickSomethingState clears them.
            foreach (Piece piece in this.InvalidPieceList)
            {
                piece.InvalidSelection = true;
            }
            // Buttons are rebuilt after Player is assigned, because RefreshButtons decides from it
            // whether to offer Cancel.
            this.RefreshButtons();

            this.PickHex = null;
            this.PickPiece = null;

            // Keyboard state is cleared on entry, and line of sight is rebuilt with no piece
            // given.
            KeyboardManager.Clear();
            Context.RebuildLOS(null);
        }

        //============================================
        // SwitchFromPickSomethingState
        //============================================
        public void SwitchFromPickSomethingState()
        {
            // Guards the case where the state is left before any SwitchTo has set the list.
            if (this.InvalidPieceList != null)
            {
                foreach (Piece piece in this.InvalidPieceList)
                {
                    piece.InvalidSelection = false;
                }
            }

            // Both cursor flags are cleared so the select or invalid cursor set by Update does not
            // persist after leaving.
            CursorManager.Instance.Select = false;
            CursorManager.Instance.Invalid = false;
        }

        //============================================
        // RefreshButtons
        //============================================
        public void RefreshButtons()
        {
            // Clearing happens before the player check, so for a missing, remote or non-human
            // player the button row is left empty.
            this.GameScene.Button4Manager.Clear();

            if (this.Player == null || !this.Player.IsHumanAndLocal)
                return;

            Vector2 buttonPos = new Vector2(5, 128);
            Vector2 buttonOffsetPos = new Vector2(0, 128);

            // Adds a single Cancel button at (5, 128), wired to
            // UserInterface.CancelPickSomethingState.
            Button4 button = this.GameScene.Button4Manager.AddButton(@"Buttons\MenuButton", buttonPos, 1.0f);
            button.ButtonText = Resources.Cancel;
            button.ButtonPressingTokensHandler += UserInterface.CancelPickSomethingState;
            buttonPos = buttonPos + buttonOffsetPos;
        }

        //============================================
        // Update
        //============================================
        public override void Update(GameTime gameTime, XnaInput input)
        {

            // the UI messages are handled here
            this.GameScene.ZalteVan.UserInterfaceReceiver.Update();


            base.Update(gameTime, input);
            // Camera and device come from the game services and are used to ray-pick pieces under
            // the mouse.
            var fpsCam = this.GameScene.ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
            var device = this.GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;

            KeyboardManager.Update(gameTime, input.KeyState, input.LastKeyState);

            // A frame in which a button was pressed does no picking, so the click that hits Cancel
            // cannot also pick the hex or piece beneath it.
            if (this.GameScene.Button4Manager.WasButtonPressedThisUpdate)
                return;

            // UnitSelect is reset on every frame that reaches this point.
            CursorManager.Instance.UnitSelect = false;

            //========================
            // mouse click determines if input is valid and if so calls the handler delegate
            //========================
            if (input.MouseState.LeftButton != ButtonState.Pressed && input.LastMouseState.LeftButton == ButtonState.Pressed)
            {
                // The click acts on the release edge (the button is up now and was down in the
                // previous frame), so one click acts once. In hex mode any pointer hex not in
                // InvalidHexList is accepted.
                if (this.WhatPickType == WhatPick.Hex && !InvalidHexList.Contains(Context.GameScene.Terrain.PointerMapCoord))
                {
                    if (this.AreUsingNetworkMessages)
                    {
                        // Over the network the coordinate is sent as its U and V numbers in string
                        // form instead of calling the handler here.
                        this.UserInterface.PickHexInPickSomethingState(Convert.ToString(Context.GameScene.Terrain.PointerMapCoord.U), Convert.ToString(Context.GameScene.Terrain.PointerMapCoord.V));
                    }
                    else
                    {
                        UserInterface_PickSomethingStateHexPickingHandler(Context.GameScene.Terrain.PointerMapCoord);
                    }
                }
                if (WhatPickType == WhatPick.Piece)
                {
                    // A click on empty space or on an invalid piece does nothing, and the state
                    // stays active.
                    Piece piece = ModelCollider.PickPieceFromList(this.GameScene.PieceManager.GetEnumerable(), input.MouseState, device, fpsCam);
                    if (piece != null && !InvalidPieceList.Contains(piece))
                    {
                        if (this.AreUsingNetworkMessages)
                        {
                            // Over the network, pieces are identified by UnitName.
                            this.UserInterface.PickPieceInPickSomethingState(piece.UnitName);
                        }
                        else
                        {
                            UserInterface_PickSomethingStatePiecePickingHandler(piece);
                        }
                    }
                }
                // A click frame returns early, so the tooltip and cursor are not updated on that
                // frame.
                return;
            }

            if (WhatPickType == WhatPick.Hex)
            {
                // Each tooltip update clears the previous text, moves the tooltip 25 pixels right
                // of and 50 pixels above the mouse, then reports the new text; e.g. a mouse at
                // (300, 400) puts the tooltip at (325, 350).
                if (InvalidHexList.Contains(Context.GameScene.Terrain.PointerMapCoord))
                {
                    GameSceneState.MouseOverSubject.Report(new ObserverMsg() { DoClear = true });
                    // set the position of the tooltip
                    GameSceneState.MouseOverSubject.Report(new ObserverMsg() { SetPosition = new Vector2(input.MouseState.X + 25, input.MouseState.Y - 50) });
                    GameSceneState.MouseOverSubject.Report(Resources.PickSomethingState_Update_Invalid_Hex);
                    CursorManager.Instance.Select = false;
                    // An invalid hex shows the invalid cursor rather than the select cursor.
                    CursorManager.Instance.Invalid = true;
                }
                else
                {
                    GameSceneState.MouseOverSubject.Report(new ObserverMsg() { DoClear = true });
                    // set the position of the tooltip
                    GameSceneState.MouseOverSubject.Report(new ObserverMsg() { SetPosition = new Vector2(input.MouseState.X + 25, input.MouseState.Y - 50) });
                    GameSceneState.MouseOverSubject.Report(Resources.PickSomethingState_Update_Valid_Hex);
                    CursorManager.Instance.Select = true;
                    CursorManager.Instance.Invalid = false;
                }
            }
            if (WhatPickType == WhatPick.Piece)
            {
                // Hover reruns the ray pick every frame and gives three cases: an invalid piece, a
                // valid piece, or no piece under the mouse.
                var hitPiece = ModelCollider.PickPieceFromList(this.GameScene.PieceManager.GetEnumerable(), input.MouseState, device, fpsCam);
                if (hitPiece != null)
                {
                    if (InvalidPieceList.Contains(hitPiece))
                    {
                        GameSceneState.MouseOverSubject.Report(new ObserverMsg() { DoClear = true });
                        // set the position of the tooltip
                        GameSceneState.MouseOverSubject.Report(new ObserverMsg() { SetPosition = new Vector2(input.MouseState.X + 25, input.MouseState.Y - 50) });
                        GameSceneState.MouseOverSubject.Report(Resources.PickSomethingState_Update_Invalid_Unit);
                        CursorManager.Instance.Select = false;
                        CursorManager.Instance.Invalid = true;
                        return;
                    }

                    GameSceneState.MouseOverSubject.Report(new ObserverMsg() { DoClear = true });
                    // set the position of the tooltip
                    GameSceneState.MouseOverSubject.Report(new ObserverMsg() { SetPosition = new Vector2(input.MouseState.X + 25, input.MouseState.Y - 50) });
                    GameSceneState.MouseOverSubject.Report(Resources.PickSomethingState_Update_Valid_Unit);
                    CursorManager.Instance.Select = true;
                    CursorManager.Instance.Invalid = false;
                    return;
                }
                else
                {
                    GameSceneState.MouseOverSubject.Report(new ObserverMsg() { DoClear = true });
                    // set the position of the tooltip
                    GameSceneState.MouseOverSubject.Report(new ObserverMsg() { SetPosition = new Vector2(input.MouseState.X + 25, input.MouseState.Y - 50) });
                    GameSceneState.MouseOverSubject.Report(Resources.PickSomethingState_Update_Select_a_Unit);
                    // With no piece under the mouse both cursor flags are off, and the tooltip
                    // prompts the player to select a unit.
                    CursorManager.Instance.Select = false;
                    CursorManager.Instance.Invalid = false;
                    return;
                }
            }
        }


        //============================================
        // Draw
        //============================================
        public override void Draw(GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam, SpriteBatch spriteBatch, BillboardManagerManager billboardManagerManager, bool drawUnitTooltip)
        {
            // The base state draws first, then the buttons, then the headline and player symbol in
            // one batch; the observer reports are drawn after everything else.
            base.Draw(gameTime, device, fpsCam, spriteBatch, billboardManagerManager, drawUnitTooltip);

            this.GameScene.Button4Manager.Draw(gameTime, spriteBatch, device);


            spriteBatch.Begin();

            float y = 5;

            if (this.Message != null)
            {
                string s = this.Message;

                Vector2 v = FontManager.StencilLarge.MeasureString(s);

                // The headline is centered horizontally 5 pixels from the top; e.g. a 1280-pixel
                // viewport and a 400-pixel-wide message give x = 440.
                spriteBatch.DrawStringOutline(FontManager.StencilLarge, s, new Vector2(
                    (device.Viewport.Width - v.X) / 2, y), Color.AntiqueWhite);

                y += v.Y;

                y += 25;
            }

            if (this.Player != null)
            {
                this.Player.DrawSymbol(true, spriteBatch);
            }

            spriteBatch.End();

            this.GameScene.GameObserverManager.Draw(gameTime);
        }
    }
}
