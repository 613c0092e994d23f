/*
 * Holds this frame's and last frame's gamepad, mouse and keyboard states, so callers can detect
 * presses as changes between the two. Update polls the devices, reading the gamepad for player one
 * only, and EndUpdate copies the current states into the Last ones. Each frame must therefore run
 * Update, then all readers, then EndUpdate; calling EndUpdate earlier makes both states equal and
 * hides every change.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ZalteVan.DORVADEX.XNA
{
    public class XnaInput
    {
        public GamePadState GamePadState { get; private set; }

        public MouseState MouseState { get; private set; }

        public KeyboardState KeyState { get; private set; }

        public GamePadState LastGamePadState { get; private set; }

        public MouseState LastMouseState { get; private set; }

        public KeyboardState LastKeyState { get; private set; }

        public XnaInput() { }

        public void Update(GameTime gameTime)
        {
            this.GamePadState = GamePad.GetState(PlayerIndex.One);
            this.MouseState = Mouse.GetState();
            this.KeyState = Keyboard.GetState();
        }

        public void EndUpdate(GameTime gameTime)
        {
            this.LastGamePadState = this.GamePadState;
            this.LastMouseState = this.MouseState;
            this.LastKeyState = this.KeyState;
        }

        /// <summary>
        /// Either the left or the right key counts.
        /// </summary>
        public bool IsShiftDown()
        {
            return KeyState.IsKeyDown(Keys.LeftShift) || KeyState.IsKeyDown(Keys.RightShift);
        }

        public bool IsAltDown()
        {
            return KeyState.IsKeyDown(Keys.LeftAlt) || KeyState.IsKeyDown(Keys.RightAlt);
        }

        public bool IsControlDown()
        {
            return KeyState.IsKeyDown(Keys.LeftControl) || KeyState.IsKeyDown(Keys.RightControl);
        }
    }
}
