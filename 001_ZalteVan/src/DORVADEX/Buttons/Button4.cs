/*
 * Implements a clickable textured menu button that can own hidden child buttons laid out below it
 * or to its right. The constructors only store settings, and Initialize must run next because it
 * sets the size and the per-state source rectangles that Update and Draw depend on. Each frame,
 * Update reads the mouse, sets the hover, pressed or normal state, and on a left-button release
 * fires the handlers, reports to a static subject and toggles and positions the children. Draw
 * then picks the texture band for that state and recurses into the children. The shared
 * Button4Manager receives flags that record whether any button was hovered or pressed during the
 * update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ZalteVan.Controllers;
using ZalteVan.Controllers.CursorStuff;
using ZalteVan.Controllers.Reports;
using ZalteVan.Controllers.Reports.Observers;
using ZalteVan.ModelSpace;
using ZalteVan.ModelSpace.Command;
using ZalteVan.DORVADEX.Buttons;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZalteVan.DORVADEX.Buttons
{
    /// <summary>
    /// Makes the debugger show the button's text instead of the type name.
    /// </summary>
    [DebuggerDisplay("Name = {ButtonText}")]
    public class Button4 : IButtonSize, ISpaceSounder
    {
        /// <summary>
        /// Both subjects are static, so every button reports tooltips and clicks to the same two
        /// observers.
        /// </summary>
        public static Subject MouseOverSubject = new Subject();
        public static Subject GameButtonSubject = new Subject();

        private readonly Button4Manager Button4Manager;
        /// <summary>
        /// State is cast to an int in Draw to index SourceRectanglesByState, so the enum order must
        /// match the texture band order.
        /// </summary>
        private Button4State State;
        private Rectangle[] SourceRectanglesByState;
        private Rectangle ValidButtonRect;
        private Texture2D Texture;
        private readonly string TextureName;
        public bool IsVisible;
        public bool IsEnabled;
        public bool IsGhosted;
        private bool DrawRectangleForMouseState;
        private bool OnlyOneImage;
        /// <summary>
        /// Defaults to NoCommand; Update still checks for null because the field is public and can
        /// be set to null.
        /// </summary>
        public ZalteVan.ModelSpace.Command.ICommand Command = new NoCommand();
        public Vector2 Position { get; set; }
        public bool Selected { get; set; }
        public Texture2D OverlayTexture { get; set; }
        public Texture2D MouseoverOverlayTexture { get; set; }
        public string ButtonText { get; set; }
        public string ButtonTextToSide { get; set; }
        public string TooltipText { get; set; }
        public Texture2D TooltipTexture { get; set; }

        public float Scale { get; private set; }
        public List<Button4> SubButtonsVertical;
        public List<Button4> SubButtonsHorizontal;

        /// <summary>
        /// The values Normal 0, Mouse 1, Pressed 2 and Gray 3 map to the four bands of a stacked
        /// button texture, from top to bottom.
        /// </summary>
        private enum Button4State { Normal, Mouse, Pressed, Gray }

        public delegate void ButtonPressing(ButtonPressData buttonPressData);

        public delegate void ButtonMousing();

        public delegate void ButtonPressingTokens(string[] tokens);

        public event ButtonPressing ButtonPressHandler;
        public event ButtonPressingTokens ButtonPressingTokensHandler;
        public event ButtonMousing ButtonMousingHandler;
        public ButtonPressData ButtonPressData;
        private int m_Width;
        private int m_Height;
        private bool WasOverButtonLastTime;

        /// <summary>
        /// Reports the unscaled size; the setter discards its value, so the size comes only from
        /// Initialize.
        /// </summary>
        Vector2 IButtonSize.Size
        {
            get { return new Vector2(Width, Height); }
            set { }
        }

        /// <summary>
        /// A button built from a texture name stays zero-sized until Initialize loads the texture
        /// and splits it into bands.
        /// </summary>
        public Button4(Button4Manager _button4Manager, string _textureName, Vector2 _position, float _scale, Rectangle validButtonRect)
        {
            TextureName = _textureName;
            ValidButtonRect = validButtonRect;
            State = Button4State.Normal;
            Position = _position;
            Scale = _scale;
            IsVisible = true;
            IsEnabled = true;
            Button4Manager = _button4Manager;
            ButtonPressData = new ButtonPressData();

            SubButtonsVertical = new List<Button4>();
            SubButtonsHorizontal = new List<Button4>();
        }

        /// <summary>
        /// Passing a texture directly leaves TextureName null, which makes Initialize use the whole
        /// image for every state and outline hover with an orange tint.
        /// </summary>
        public Button4(Button4Manager _button4Manager, Texture2D texture, Vector2 _position, float _scale, Rectangle validButtonRect)
        {
            TextureName = null;
            Texture = texture;
            ValidButtonRect = validButtonRect;
            State = Button4State.Normal;
            Position = _position;
            Scale = _scale;
            IsVisible = true;
            IsEnabled = true;
            Button4Manager = _button4Manager;
            ButtonPressData = new ButtonPressData();


            SubButtonsVertical = new List<Button4>();
            SubButtonsHorizontal = new List<Button4>();
        }

        /// <summary>
        /// Chains to the full constructor with onlyOneImage set to false.
        /// </summary>
        public Button4(Button4Manager _button4Manager, string _textureName, Vector2 _position, float _scale, string _buttonText, Rectangle validButtonRect)
            : this(_button4Manager, _textureName, _position, _scale, _buttonText, validButtonRect, false)
        {
        }

        public Button4(Button4Manager _button4Manager, string _textureName, Vector2 _position, float _scale, string _buttonText, Rectangle validButtonRect, bool onlyOneImage)
        {
            TextureName = _textureName;
            ValidButtonRect = validButtonRect;
            OnlyOneImage = onlyOneImage;
            State = Button4State.Normal;
            Position = _position;
            Scale = _scale;
            IsVisible = true;
            IsEnabled = true;
            Button4Manager = _button4Manager;
            ButtonText = _buttonText;
            ButtonPressData = new ButtonPressData();


            SubButtonsVertical = new List<Button4>();
            SubButtonsHorizontal = new List<Button4>();
        }

        public Button4(Button4Manager _button4Manager, Texture2D texture, Vector2 _position, float _scale, string _buttonText, Rectangle validButtonRect, bool onlyOneImage)
        {
            Texture = texture;
            ValidButtonRect = validButtonRect;
            OnlyOneImage = onlyOneImage;
            State = Button4State.Normal;
            Position = _position;
            Scale = _scale;
            IsVisible = true;
            IsEnabled = true;
            Button4Manager = _button4Manager;
            ButtonText = _buttonText;
            ButtonPressData = new ButtonPressData();

            SubButtonsVertical = new List<Button4>();
            SubButtonsHorizontal = new List<Button4>();
        }

        /// <summary>
        /// Loads the texture only when both a ContentManager and a name are present; otherwise it
        /// relies on a texture passed to the constructor.
        /// </summary>
        public void Initialize(ContentManager content)
        {
            if (content != null && TextureName != null)
            {
                Texture = content.Load<Texture2D>(TextureName);
            }

            if (OnlyOneImage)
            {
                // With OnlyOneImage, all four states share the full image, so the state changes
                // only the colour that Draw uses.
                SourceRectanglesByState = new[] { new Rectangle(0, 0, Texture.Width, Texture.Height), new Rectangle(0, 0, Texture.Width, Texture.Height), new Rectangle(0, 0, Texture.Width, Texture.Height), new Rectangle(0, 0, Texture.Width, Texture.Height) };
                m_Width = Texture.Width;
                m_Height = Texture.Height;
            }
            else
            {
                if (TextureName == null)
                {
                    SourceRectanglesByState = new[] { new Rectangle(0, 0, Texture.Width, Texture.Height), new Rectangle(0, 0, Texture.Width, Texture.Height), new Rectangle(0, 0, Texture.Width, Texture.Height), new Rectangle(0, 0, Texture.Width, Texture.Height) };
                    m_Width = Texture.Width;
                    m_Height = Texture.Height;
                    // A single-frame texture cannot show a hover band, so Draw tints it orange
                    // instead.
                    DrawRectangleForMouseState = true;
                }
                else
                {
                    // The texture is read as four equal horizontal bands. For example, a 64x256
                    // image gives 64x64 frames at y = 0, 64, 128 and 192, and Height becomes 64;
                    // integer division drops any remainder rows.
                    SourceRectanglesByState = new[] { new Rectangle(0, 0, Texture.Width, Texture.Height/4), new Rectangle(0, Texture.Height/4, Texture.Width, Texture.Height/4), new Rectangle(0, 2*Texture.Height/4, Texture.Width, Texture.Height/4), new Rectangle(0, 3*Texture.Height/4, Texture.Width, Texture.Height/4) };
                    m_Width = Texture.Width;
                    m_Height = Texture.Height/4;
                }
            }
        }

        public int Width { get { return m_Width; } }
        public int Height { get { return m_Height; } }

        /// <summary>
        /// Children start hidden so that the parent's first click reveals them; the same applies to
        /// AddHorizontalChild.
        /// </summary>
        public void AddVerticalChild(Button4 b)
        {
            b.IsVisible = false;
            SubButtonsVertical.Add(b);
        }

        public void AddHorizontalChild(Button4 b)
        {
            b.IsVisible = false;
            SubButtonsHorizontal.Add(b);
        }

        /// <summary>
        /// Uses the scaled width, so the point matches where the button is drawn.
        /// </summary>
        public Vector2 TopRight()
        {
            return new Vector2(Position.X + Width * Scale, Position.Y);
        }

        /// <summary>
        /// Returns true if the pointer is inside this button or any enabled, visible child, checked
        /// recursively; a hidden child never counts.
        /// </summary>
        public bool IsCursorOverButton()
        {
            var mouseState = Mouse.GetState();
            if (!IsEnabled || !IsVisible)
            {
                return false;
            }
            if (SubButtonsVertical.Any(b => b.IsCursorOverButton()))
            {
                return true;
            }
            if (SubButtonsHorizontal.Any(b => b.IsCursorOverButton()))
            {
                return true;
            }
            // The strict comparisons leave out the edge pixels on all four sides.
            if (mouseState.X > Position.X && mouseState.X < Position.X + Width * Scale && mouseState.Y > Position.Y && mouseState.Y < Position.Y + Height * Scale)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// The click test compares the live Mouse.GetState with input.LastMouseState, so the
        /// handlers fire on the frame the button is released, not when it is pressed.
        /// </summary>
        public void Update(GameTime gameTime, XnaInput input)
        {
            var gamepadState = GamePad.GetState(PlayerIndex.One);
            var mouseState = Mouse.GetState();
            var keyboardstate = Keyboard.GetState();
            // Returns before updating the children, so a hidden or ghosted parent also freezes its
            // children, and State keeps whatever value it last had.
            if (!IsEnabled || !IsVisible || IsGhosted)
            {
                return;
            }

            foreach (var b in SubButtonsVertical)
            {
                b.Update(gameTime, input);
            }
            foreach (var b in SubButtonsHorizontal)
            {
                b.Update(gameTime, input);
            }

            // In the Gray state only the tooltip is shown; WasOverButtonLastTime is not changed
            // here, so the check uses the value left by the last update that was not gray.
            if (State == Button4State.Gray)
            {
                if (!string.IsNullOrEmpty(TooltipText))
                {
                    if (!WasOverButtonLastTime)
                    {
                        SetTooltipForButton(input);
                    }
                }
                return;
            }
            // Uses the private overload, which tests only this button's own rectangle, so a
            // pointer over a child does not count as hovering the parent here.
            if (IsCursorOverButton(mouseState))
            {
                CursorManager.Instance.Button = true;
                Button4Manager.WasMouseOverButtonThisUpdate = true;
                if (!string.IsNullOrEmpty(TooltipText))
                {
                    if (!WasOverButtonLastTime)
                    {
                        SetTooltipForButton(input);
                    }
                }
                // A right-button release only marks the manager's pressed flag and fires no
                // handlers or command.
                if (mouseState.RightButton == ButtonState.Released && input.LastMouseState.RightButton == ButtonState.Pressed)
                {
                    Button4Manager.WasButtonPressedThisUpdate = true;
                }
                else if (mouseState.LeftButton == ButtonState.Released && input.LastMouseState.LeftButton == ButtonState.Pressed)
                {
                    // The handlers run in this order: the subject report, ButtonPressHandler, the
                    // token handler, then Command.Execute.
                    State = Button4State.Pressed;
                    GameButtonSubject.Report(this, "ValidClick");
                    if (ButtonPressHandler != null)
                    {
                        ButtonPressHandler(ButtonPressData);
                    }
                    if (ButtonPressingTokensHandler != null)
                    {
                        ButtonPressingTokensHandler(ButtonPressData.Tokens);
                    }
                    if (Command != null)
                    {
                        Command.Execute();
                    }
                    // Vertical children stack downward from the button's bottom edge. For example,
                    // with the button at (100,50), Height 32, Scale 1 and children 32 high, the
                    // first child sits at (100,82) and y then becomes 114.
                    var y = Position.Y + Height * Scale;
                    var x = Position.X;
                    foreach (var b in SubButtonsVertical)
                    {
                        b.Position = new Vector2(x, y);
                        y += b.Height*b.Scale;
                        // The wrap is tested after the child is placed, so the child that crosses
                        // the bottom of ValidButtonRect stays in the current column, and only the
                        // next one starts a new column at the top, moved right by this child's
                        // scaled width. The containment test uses the parent's X, not the current
                        // column x.
                        if (!ValidButtonRect.IsEmpty && !ValidButtonRect.Contains((int)Position.X, (int)y))
                        {
                            y = Position.Y + Height * Scale;
                            x += b.Width*b.Scale;
                        }

                        // Each left click toggles every child, so a second click hides the
                        // children it showed.
                        b.IsVisible = !b.IsVisible;
                    }
                    // Horizontal children form a row that starts at the parent's right edge and is
                    // aligned with its top, each one placed after the previous child's scaled
                    // width.
                    x = Position.X + Width * Scale;
                    for (var i = 0; i < SubButtonsHorizontal.Count; i++ )
                    {
                        SubButtonsHorizontal[i].IsVisible = !SubButtonsHorizontal[i].IsVisible;
                        SubButtonsHorizontal[i].Position = new Vector2(x, Position.Y);
                        x += SubButtonsHorizontal[i].Width*SubButtonsHorizontal[i].Scale;
                    }
                    Button4Manager.WasButtonPressedThisUpdate = true;
                }
                else
                {
                    // While the pointer stays over the button, ButtonMousingHandler fires on every
                    // update, not only when the pointer first enters.
                    State = Button4State.Mouse;
                    if (ButtonMousingHandler != null)
                    {
                        ButtonMousingHandler();
                    }
                }
                // The tooltip is sent only when the pointer enters; this flag stops it being sent
                // again on later frames.
                WasOverButtonLastTime = true;
            }
            else
            {
                WasOverButtonLastTime = false;

                // Pressed lasts only until the next update, which changes it to Mouse or Normal.
                State = Button4State.Normal;
            }
        }

        /// <summary>
        /// Clears the shared tooltip observer before writing new text and placing it 5 pixels above
        /// the pointer.
        /// </summary>
        private void SetTooltipForButton(XnaInput input)
        {
            MouseOverSubject.Report(new ObserverMsg() { DoClear = true });
            MouseOverSubject.Report(new ObserverMsg() { SetPosition = new Vector2(input.MouseState.X, input.MouseState.Y - 5) });
            MouseOverSubject.ReportNoWrap(TooltipText, Color.White);
            MouseOverSubject.SetTexture(TooltipTexture);
        }

        private bool IsCursorOverButton(MouseState mouseState)
        {
            return mouseState.X > Position.X && mouseState.X < Position.X + Width * Scale && mouseState.Y > Position.Y && mouseState.Y < Position.Y + Height * Scale;
        }

        /// <summary>
        /// Draws nothing for an invisible button or its children; the children are drawn after the
        /// parent so they appear on top of it.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (IsVisible)
            {
                var buttonState = State;
                // A selected button at rest shows the Pressed frame, but hovering it still shows
                // the Mouse frame.
                if (Selected && buttonState == Button4State.Normal)
                {
                    buttonState = Button4State.Pressed;
                }
                var colour = Color.White;
                if (IsGhosted)
                {
                    // Ghosting draws the frame and centred text at one third alpha; side text
                    // stays fully opaque.
                    colour = new Color(1f, 1f, 1f, 0.33f);
                }
                var extraSpace = 0;

                // Only a single-frame texture given to the constructor gets the orange hover tint,
                // which also pushes the side text 20 pixels further right.
                if(DrawRectangleForMouseState && buttonState == Button4State.Mouse)
                {
                    spriteBatch.Draw(Texture, Position, SourceRectanglesByState[(int)buttonState], Color.Orange, 0, new Vector2(0, 0), Scale, 0, 0);
                    extraSpace = 20;
                }
                else
                spriteBatch.Draw(Texture, Position, SourceRectanglesByState[(int)buttonState], colour, 0, new Vector2(0, 0), Scale, 0, 0);
                if (ButtonText != null)
                {
                    var textSize = FontManager.DefaultFont.MeasureString(ButtonText);
                    // Centres the text at 0.7 scale. For example, with Width 100, Height 40, Scale
                    // 1 and text measuring 60x20, the scaled size is 42x14, so the offset is
                    // (29,13).
                    var newPosition = Position + new Vector2(Scale * Width / 2 - (.7f * textSize.X) / 2, Scale * Height / 2 - (.7f * textSize.Y) / 2);
                    spriteBatch.DrawString(FontManager.DefaultFont, ButtonText, newPosition, colour, 0, new Vector2(0, 0), .7f, 0, 0);
                }
                if (ButtonTextToSide != null)
                {
                    var textSize = FontManager.DefaultFont.MeasureString(ButtonTextToSide);
                    // Side text sits 10 pixels past the scaled right edge, is centred vertically
                    // at full scale and is always white.
                    var newPosition = Position + new Vector2(10 + Width * Scale + extraSpace, Scale * Height / 2 - (1f * textSize.Y) / 2);
                    spriteBatch.DrawString(FontManager.DefaultFont, ButtonTextToSide, newPosition, Color.White, 0, new Vector2(0, 0), 1.0f, 0, 0);
                }
                // Overlays use the top band rectangle, so they must match one frame's size; the
                // mouseover overlay replaces the normal overlay while hovering.
                if (MouseoverOverlayTexture != null && buttonState == Button4State.Mouse)
                {
                    spriteBatch.Draw(MouseoverOverlayTexture, Position, SourceRectanglesByState[0], Color.White, 0, new Vector2(0, 0), Scale, 0, 0);
                }
                else if (OverlayTexture != null)
                {
                    spriteBatch.Draw(OverlayTexture, Position, SourceRectanglesByState[0], Color.White, 0, new Vector2(0, 0), Scale, 0, 0);
                }

                foreach (var b in SubButtonsVertical)
                {
                    b.Draw(gameTime, spriteBatch);
                }
                foreach (var b in SubButtonsHorizontal)
                {
                    b.Draw(gameTime, spriteBatch);
                }

            }
        }

        /// <summary>
        /// The button supplies no 3D position for its sounds.
        /// </summary>
        Vector3? ISpaceSounder.GetPosition()
        {
            return null;
        }
        string ISpaceSounder.GetSoundBankName()
        {
            return "Button";
        }
    }
}
