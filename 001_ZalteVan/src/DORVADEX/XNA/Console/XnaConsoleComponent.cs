/*
 * Update compares each pressed key with the previous keyboard state. A new press makes that key
 * the repeat key and acts at once, and only that key, while held, acts again after the delay and
 * then at each interval. OnKey handles the toggle key whether the console is open or closed, and
 * edits the input line only while it is open. Written lines are capped, the history index stays
 * between 0 and the history count, and Draw stacks output upward from just above the input line.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZalteVan.DORVADEX.XNA.Console
{
    /// <summary>
    /// A drop-down text console over the top half of the screen. The tilde key opens and closes
    /// it; while open, typed keys go to the input line after the prompt, a held key repeats, and
    /// Up/Down bring back earlier lines. Enter writes the line out, keeps it in the history and
    /// hands it once to the handler the last Prompt gave.
    /// </summary>
    public class XnaConsoleComponent : DrawableGameComponent
    {
        private const Keys ToggleKey = Keys.OemTilde;
        /// <summary>
        /// Once more lines than this have been written, each write drops the oldest line.
        /// </summary>
        private const int MaxLines = 200;
        private static readonly TimeSpan RepeatDelay = TimeSpan.FromMilliseconds(500);
        private static readonly TimeSpan RepeatInterval = TimeSpan.FromMilliseconds(50);
        /// <summary>
        /// Built once and shared by every console: letters, digits and common punctuation. A key
        /// not listed here types nothing.
        /// </summary>
        private static readonly List<KeyBinding> KeyBindings = MakeKeyBindings();

        private readonly SpriteFont Font;
        private readonly List<string> OutputLines = new List<string>();
        private readonly List<string> History = new List<string>();
        /// <summary>
        /// Ranges from 0 to History.Count; a value equal to the count means past the newest entry,
        /// which shows an empty line.
        /// </summary>
        private int HistoryIndex;
        private string PromptText = "";
        /// <summary>
        /// Serves one Enter only, because Submit clears it, so Prompt must be called again for each
        /// line the caller wants.
        /// </summary>
        private InputHandler Handler;
        private string InputLine = "";
        private KeyboardState LastKeyboardState;
        private Keys RepeatKey;
        /// <summary>
        /// The total real time at which the held RepeatKey next acts.
        /// </summary>
        private TimeSpan RepeatAt;
        private SpriteBatch SpriteBatch;
        private Texture2D Background;

        public XnaConsoleComponent(Game game, SpriteFont font) : base(game)
        {
            Font = font;
        }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// What the console has written, oldest first.
        /// </summary>
        public ReadOnlyCollection<string> Lines
        {
            get { return OutputLines.AsReadOnly(); }
        }

        public void Prompt(string prompt, InputHandler handler)
        {
            PromptText = prompt;
            Handler = handler;
        }

        public void WriteLine(string text)
        {
            OutputLines.Add(text);
            if (OutputLines.Count > MaxLines)
                OutputLines.RemoveAt(0);
        }

        public override void Update(GameTime gameTime)
        {
            // The overload that takes a KeyboardState lets a caller feed keys directly instead of
            // reading the device.
            Update(gameTime, Keyboard.GetState());
        }

        public void Update(GameTime gameTime, KeyboardState keyboardState)
        {
            foreach (Keys key in keyboardState.GetPressedKeys())
            {
                // A key newly down becomes the repeat key and restarts the delay. For example, A
                // pressed at 1.0 s acts at once, again at 1.5 s if still held, and then every 50
                // ms.
                if (LastKeyboardState.IsKeyUp(key))
                {
                    RepeatKey = key;
                    RepeatAt = gameTime.TotalRealTime + RepeatDelay;
                    OnKey(key, keyboardState);
                }
                else if (key == RepeatKey && gameTime.TotalRealTime >= RepeatAt)
                {
                    RepeatAt = gameTime.TotalRealTime + RepeatInterval;
                    OnKey(key, keyboardState);
                }
            }
            // Stored after the loop so that every key is compared with the same previous frame.
            LastKeyboardState = keyboardState;
        }

        private void OnKey(Keys key, KeyboardState keyboardState)
        {
            // The toggle works whether the console is open or closed, and it never reaches the
            // input line.
            if (key == ToggleKey)
            {
                IsOpen = !IsOpen;
                return;
            }
            if (!IsOpen)
                return;
            switch (key)
            {
                case Keys.Enter:
                    Submit();
                    return;
                case Keys.Back:
                    // Backspace on an empty line does nothing.
                    if (InputLine.Length > 0)
                        InputLine = InputLine.Substring(0, InputLine.Length - 1);
                    return;
                case Keys.Up:
                case Keys.Down:
                    // Up moves toward older entries and Down toward newer ones. With 3 entries and
                    // the index at 3, Up gives index 2, the newest; Down from 3 stays at 3 and
                    // clears the line.
                    HistoryIndex = Math.Max(0, Math.Min(History.Count, HistoryIndex + (key == Keys.Up ? -1 : 1)));
                    InputLine = HistoryIndex < History.Count ? History[HistoryIndex] : "";
                    return;
            }
            bool shift = keyboardState.IsKeyDown(Keys.LeftShift) || keyboardState.IsKeyDown(Keys.RightShift);
            bool alt = keyboardState.IsKeyDown(Keys.LeftAlt) || keyboardState.IsKeyDown(Keys.RightAlt);
            foreach (KeyBinding binding in KeyBindings)
            {
                if (binding.Key == key)
                {
                    // Shift selects the shifted string and Alt the Alt variant; the bindings built
                    // below give Alt the same text as without it.
                    InputLine += shift ? (alt ? binding.ShiftAltString : binding.ShiftString) : (alt ? binding.AltString : binding.UnmodifiedString);
                    return;
                }
            }
        }

        private void Submit()
        {
            // The handler is cleared before it is called, so a handler that calls Prompt again
            // keeps its new handler, and the echoed line is already in the output.
            string line = InputLine;
            InputLine = "";
            WriteLine(PromptText + line);
            // Empty lines still reach the output and the handler but are not kept in history; any
            // Enter resets browsing to past the newest entry.
            if (line.Length > 0)
                History.Add(line);
            HistoryIndex = History.Count;
            InputHandler handler = Handler;
            Handler = null;
            if (handler != null)
                handler(line);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!IsOpen)
                return;
            // Created lazily on the first draw while open, since it needs the graphics device.
            if (SpriteBatch == null)
            {
                SpriteBatch = new SpriteBatch(GraphicsDevice);
                Background = new Texture2D(GraphicsDevice, 1, 1, 1, TextureUsage.None, SurfaceFormat.Color);
                Background.SetData(new[] { Color.White });
            }
            int lineHeight = Font.LineSpacing;
            int height = GraphicsDevice.Viewport.Height / 2;
            SpriteBatch.Begin();
            SpriteBatch.Draw(Background, new Rectangle(0, 0, GraphicsDevice.Viewport.Width, height), new Color(Color.Black, 0.75f));
            // Output fills upward from the line above the input, newest lowest, and stops once y
            // passes the top. With a height of 300 and a line spacing of 20, the newest line sits
            // at 260 and the input line at 280.
            float y = height - 2 * lineHeight;
            for (int i = OutputLines.Count - 1; i >= 0 && y >= 0; i--, y -= lineHeight)
                SpriteBatch.DrawString(Font, OutputLines[i], new Vector2(4, y), Color.White);
            SpriteBatch.DrawString(Font, PromptText + InputLine + "_", new Vector2(4, height - lineHeight), Color.Yellow);
            SpriteBatch.End();
        }

        private static List<KeyBinding> MakeKeyBindings()
        {
            var bindings = new List<KeyBinding>();
            // Each letter types its lower case from the Keys name, and its upper case with Shift.
            for (Keys key = Keys.A; key <= Keys.Z; key++)
                bindings.Add(new KeyBinding(key, key.ToString().ToLower(), key.ToString(), key.ToString().ToLower(), key.ToString()));
            const string digits = "0123456789", shiftedDigits = ")!@#$%^&*(";
            // Keys.D0 + i relies on D0 to D9 being consecutive enum values; the shifted symbols
            // follow the US layout.
            for (int i = 0; i < 10; i++)
                bindings.Add(new KeyBinding(Keys.D0 + i, digits.Substring(i, 1), shiftedDigits.Substring(i, 1), digits.Substring(i, 1), shiftedDigits.Substring(i, 1)));
            Keys[] keys = { Keys.Space, Keys.OemMinus, Keys.OemPlus, Keys.OemComma, Keys.OemPeriod, Keys.OemQuestion, Keys.OemSemicolon, Keys.OemQuotes, Keys.OemOpenBrackets, Keys.OemCloseBrackets, Keys.OemPipe };
            // Each character matches the key at the same position in keys; the escaped backslash
            // makes plain eleven characters, one per key.
            const string plain = " -=,./;'[]\\", shifted = " _+<>?:\"{}|";
            for (int i = 0; i < keys.Length; i++)
                bindings.Add(new KeyBinding(keys[i], plain.Substring(i, 1), shifted.Substring(i, 1), plain.Substring(i, 1), shifted.Substring(i, 1)));
            return bindings;
        }
    }
}
