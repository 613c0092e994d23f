// Stand-in for XNA 3.1 written for this project: keyboard and mouse read the game's form; the game pad is disconnected.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
	/// <summary>Key codes are the Windows virtual-key codes, as in XNA.</summary>
	public enum Keys
	{
		None = 0, Back = 8, Tab = 9, Enter = 13, Pause = 19, CapsLock = 20, Escape = 27, Space = 32, PageUp = 33, PageDown = 34,
		End = 35, Home = 36, Left = 37, Up = 38, Right = 39, Down = 40, PrintScreen = 44, Insert = 45, Delete = 46,
		D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
		A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
		Multiply = 106, Add, Separator, Subtract, Decimal, Divide,
		F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		NumLock = 144, Scroll = 145, LeftShift = 160, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
		OemSemicolon = 186, OemPlus, OemComma, OemMinus, OemPeriod, OemQuestion, OemTilde,
		OemOpenBrackets = 219, OemPipe, OemCloseBrackets, OemQuotes
	}

	public enum ButtonState { Released, Pressed }

	/// <summary>Tracks the keys and the wheel of the game's form; Windows sends no key-down for Print Screen, so its key-up counts as a press for one frame.</summary>
	internal static class InputWindow
	{
		internal static Game Game;
		internal static Form Form;
		internal static readonly HashSet<Keys> Down = new HashSet<Keys>();
		internal static readonly HashSet<Keys> DownThisFrame = new HashSet<Keys>();
		internal static int Wheel;

		internal static void Attach(Game game, Form form)
		{
			Game = game;
			Form = form;
			form.KeyPreview = true;
			form.KeyDown += (s, e) => Down.Add(Map(e.KeyCode));
			form.KeyUp += (s, e) =>
			{
				if (Map(e.KeyCode) == Keys.PrintScreen) DownThisFrame.Add(Keys.PrintScreen);
				Down.Remove(Map(e.KeyCode));
			};
			form.Deactivate += (s, e) => Down.Clear();
			form.MouseWheel += (s, e) => Wheel += e.Delta;
		}

		internal static void EndFrame() => DownThisFrame.Clear();

		/// <summary>The back buffer's size over the form's client size (they differ in full screen, where the form is maximised).</summary>
		internal static System.Drawing.SizeF BackBufferScale
		{
			get
			{
				var pp = Game?.GraphicsDevice?.PresentationParameters;
				var client = Form.ClientSize;
				return pp == null || client.Width == 0 || client.Height == 0 ? new System.Drawing.SizeF(1, 1)
					: new System.Drawing.SizeF((float)pp.BackBufferWidth / client.Width, (float)pp.BackBufferHeight / client.Height);
			}
		}

		private static Keys Map(System.Windows.Forms.Keys k) =>
			k == System.Windows.Forms.Keys.ShiftKey ? Keys.LeftShift : k == System.Windows.Forms.Keys.ControlKey ? Keys.LeftControl :
			k == System.Windows.Forms.Keys.Menu ? Keys.LeftAlt : (Keys)(int)k;
	}

	public struct KeyboardState
	{
		private readonly Keys[] _down;
		public KeyboardState(params Keys[] keys) { _down = keys; }
		public bool IsKeyDown(Keys key) => _down != null && Array.IndexOf(_down, key) >= 0;
		public bool IsKeyUp(Keys key) => !IsKeyDown(key);
		public Keys[] GetPressedKeys() => _down == null ? new Keys[0] : (Keys[])_down.Clone();
	}

	public static class Keyboard
	{
		public static KeyboardState GetState() => new KeyboardState(InputWindow.Down.Union(InputWindow.DownThisFrame).ToArray());
	}

	public struct MouseState
	{
		public MouseState(int x, int y, int scrollWheel, ButtonState leftButton, ButtonState middleButton, ButtonState rightButton, ButtonState xButton1, ButtonState xButton2)
		{
			X = x; Y = y; ScrollWheelValue = scrollWheel; LeftButton = leftButton; MiddleButton = middleButton; RightButton = rightButton; XButton1 = xButton1; XButton2 = xButton2;
		}
		public int X { get; }
		public int Y { get; }
		public int ScrollWheelValue { get; }
		public ButtonState LeftButton { get; }
		public ButtonState MiddleButton { get; }
		public ButtonState RightButton { get; }
		public ButtonState XButton1 { get; }
		public ButtonState XButton2 { get; }
		public override bool Equals(object obj) => obj is MouseState m && m.X == X && m.Y == Y && m.ScrollWheelValue == ScrollWheelValue &&
			m.LeftButton == LeftButton && m.MiddleButton == MiddleButton && m.RightButton == RightButton && m.XButton1 == XButton1 && m.XButton2 == XButton2;
		public override int GetHashCode() => X ^ (Y << 12) ^ ScrollWheelValue;
	}

	/// <summary>The cursor position in back-buffer coordinates (the game form's client area scaled to the back buffer), its buttons and the wheel turned over the form.</summary>
	public static class Mouse
	{
		public static MouseState GetState()
		{
			var p = Control.MousePosition;
			if (InputWindow.Form != null && !InputWindow.Form.IsDisposed)
			{
				p = InputWindow.Form.PointToClient(p);
				var scale = InputWindow.BackBufferScale;
				p = new System.Drawing.Point((int)(p.X * scale.Width), (int)(p.Y * scale.Height));
			}
			var b = Control.MouseButtons;
			ButtonState S(MouseButtons m) => (b & m) != 0 ? ButtonState.Pressed : ButtonState.Released;
			return new MouseState(p.X, p.Y, InputWindow.Wheel, S(MouseButtons.Left), S(MouseButtons.Middle), S(MouseButtons.Right), S(MouseButtons.XButton1), S(MouseButtons.XButton2));
		}

		public static void SetPosition(int x, int y)
		{
			var p = new System.Drawing.Point(x, y);
			if (InputWindow.Form != null && !InputWindow.Form.IsDisposed)
			{
				var scale = InputWindow.BackBufferScale;
				p = InputWindow.Form.PointToScreen(new System.Drawing.Point((int)(x / scale.Width), (int)(y / scale.Height)));
			}
			Cursor.Position = p;
		}
	}

	public struct GamePadButtons
	{
		public ButtonState A;
	}

	public struct GamePadDPad
	{
		public ButtonState Up, Down;
	}

	/// <summary>A disconnected pad: every button released.</summary>
	public struct GamePadState
	{
		public GamePadButtons Buttons => default;
		public GamePadDPad DPad => default;
	}

	public static class GamePad
	{
		public static GamePadState GetState(PlayerIndex playerIndex) => new GamePadState();
	}
}
