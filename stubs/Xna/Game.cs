// Stand-in for XNA 3.1 written for this project: the game loop (a Windows Forms window), components, services, GameTime.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
	public enum PlayerIndex { One, Two, Three, Four }

	public class GameTime
	{
		public GameTime() { }
		public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
			: this(totalRealTime, elapsedRealTime, totalGameTime, elapsedGameTime, false) { }
		public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime, bool isRunningSlowly)
		{
			TotalRealTime = totalRealTime; ElapsedRealTime = elapsedRealTime; TotalGameTime = totalGameTime; ElapsedGameTime = elapsedGameTime; IsRunningSlowly = isRunningSlowly;
		}
		public TimeSpan TotalRealTime { get; internal set; }
		public TimeSpan ElapsedRealTime { get; internal set; }
		public TimeSpan TotalGameTime { get; internal set; }
		public TimeSpan ElapsedGameTime { get; internal set; }
		public bool IsRunningSlowly { get; internal set; }
	}

	public interface IGameComponent { void Initialize(); }
	public interface IUpdateable { bool Enabled { get; } int UpdateOrder { get; } void Update(GameTime gameTime); }
	public interface IDrawable { bool Visible { get; } int DrawOrder { get; } void Draw(GameTime gameTime); }

	public class GameComponent : IGameComponent, IUpdateable, IDisposable
	{
		public GameComponent(Game game) { Game = game; }
		public Game Game { get; }
		public bool Enabled { get; set; } = true;
		public int UpdateOrder { get; set; }
		public virtual void Initialize() { }
		public virtual void Update(GameTime gameTime) { }
		public void Dispose() => Dispose(true);
		protected virtual void Dispose(bool disposing) { }
	}

	public class DrawableGameComponent : GameComponent, IDrawable
	{
		private bool _initialized;
		public DrawableGameComponent(Game game) : base(game) { }
		public bool Visible { get; set; } = true;
		public int DrawOrder { get; set; }
		public GraphicsDevice GraphicsDevice => Game.GraphicsDevice;
		public override void Initialize()
		{
			base.Initialize();
			if (!_initialized) { _initialized = true; LoadContent(); }
		}
		protected virtual void LoadContent() { }
		public virtual void Draw(GameTime gameTime) { }
	}

	/// <summary>
	/// A plain collection with no ComponentAdded or ComponentRemoved events, so a component added
	/// after Game.Initialize has run is never initialized here, whereas XNA initializes it as it is
	/// added.
	/// </summary>
	public class GameComponentCollection : Collection<IGameComponent> { }

	public class GameServiceContainer : IServiceProvider
	{
		private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();
		/// <summary>
		/// Any object is stored under any type, where XNA rejects a null provider or one that is
		/// not of that type; a type added twice still throws, from Dictionary.Add.
		/// </summary>
		public void AddService(Type type, object provider) => _services.Add(type, provider);
		public object GetService(Type type) => _services.TryGetValue(type, out var s) ? s : null;
	}

	/// <summary>The game's window: a Windows Forms form.</summary>
	public class GameWindow
	{
		internal GameWindow(Form form) { Form = form; }
		internal Form Form { get; }
		public IntPtr Handle => Form.Handle;
		public Rectangle ClientBounds
		{
			get { var p = Form.PointToScreen(System.Drawing.Point.Empty); return new Rectangle(p.X, p.Y, Form.ClientSize.Width, Form.ClientSize.Height); }
		}
	}

	/// <summary>Runs Initialize, LoadContent, then Update/Draw with a running GameTime until Exit().</summary>
	public class Game : IDisposable
	{
		private bool _exit, _contentLoaded;

		public Game()
		{
			var form = new Form { Text = AppDomain.CurrentDomain.FriendlyName, StartPosition = FormStartPosition.CenterScreen };
			form.FormClosed += (s, e) => _exit = true;
			form.Activated += (s, e) => IsActive = true;
			form.Deactivate += (s, e) => IsActive = false;
			Window = new GameWindow(form);
			Content = new ContentManager(Services);
			InputWindow.Attach(this, form);
		}

		public GameWindow Window { get; }
		public GameServiceContainer Services { get; } = new GameServiceContainer();
		public GameComponentCollection Components { get; } = new GameComponentCollection();
		public ContentManager Content { get; set; }
		public GraphicsDevice GraphicsDevice => (Services.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService)?.GraphicsDevice;
		public bool IsActive { get; private set; }
		/// <summary>
		/// Only stored: the cursor stays visible over the window whatever this holds, while XNA
		/// hides it when this is false.
		/// </summary>
		public bool IsMouseVisible { get; set; }
		public bool IsFixedTimeStep { get; set; } = true;
		public TimeSpan TargetElapsedTime { get; set; } = TimeSpan.FromTicks(166667);

		public void Run()
		{
			(Services.GetService(typeof(IGraphicsDeviceManager)) as IGraphicsDeviceManager)?.CreateDevice();
			Initialize();
			Window.Form.Show();
			IsActive = true;
			var clock = Stopwatch.StartNew();
			TimeSpan last = TimeSpan.Zero, gameTotal = TimeSpan.Zero;
			while (!_exit)
			{
				Application.DoEvents();
				if (_exit) break;
				TimeSpan now = clock.Elapsed;
				if (IsFixedTimeStep && now - last < TargetElapsedTime)
				{
					Thread.Sleep(TargetElapsedTime - (now - last));
					now = clock.Elapsed;
				}
				// In fixed-step mode each pass advances game time by exactly TargetElapsedTime and
				// calls Update once, however much real time went by; XNA instead runs extra
				// Updates to catch up and then sets IsRunningSlowly, which this loop leaves false.
				TimeSpan elapsedGame = IsFixedTimeStep ? TargetElapsedTime : now - last;
				gameTotal += elapsedGame;
				var time = new GameTime(now, now - last, gameTotal, elapsedGame);
				last = now;
				Update(time);
				if (!_exit && BeginDraw()) { Draw(time); EndDraw(); }
				InputWindow.EndFrame();
			}
			UnloadContent();
			if (!Window.Form.IsDisposed) Window.Form.Close();
		}

		public void Exit()
		{
			_exit = true;
		}

		protected virtual void Initialize()
		{
			foreach (var c in Components.ToList()) c.Initialize();
			if (!_contentLoaded) { _contentLoaded = true; LoadContent(); }
		}
		protected virtual void LoadContent() { }
		protected virtual void UnloadContent() { }
		protected virtual void Update(GameTime gameTime)
		{
			foreach (var c in Components.OfType<IUpdateable>().Where(c => c.Enabled).OrderBy(c => c.UpdateOrder).ToList()) c.Update(gameTime);
		}
		protected virtual void Draw(GameTime gameTime)
		{
			foreach (var c in Components.OfType<IDrawable>().Where(c => c.Visible).OrderBy(c => c.DrawOrder).ToList()) c.Draw(gameTime);
		}
		protected virtual bool BeginDraw() => true;
		protected virtual void EndDraw() { }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing) Window.Form.Dispose();
		}
	}

	public interface IGraphicsDeviceService { GraphicsDevice GraphicsDevice { get; } }
	public interface IGraphicsDeviceManager { void CreateDevice(); }

	public class GraphicsDeviceInformation
	{
		public GraphicsAdapter Adapter { get; set; } = GraphicsAdapter.DefaultAdapter;
		public DeviceType DeviceType { get; set; } = DeviceType.Hardware;
		public PresentationParameters PresentationParameters { get; set; } = new PresentationParameters();
	}

	public class PreparingDeviceSettingsEventArgs : EventArgs
	{
		public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation information) { GraphicsDeviceInformation = information; }
		public GraphicsDeviceInformation GraphicsDeviceInformation { get; }
	}

	/// <summary>Creates the device for the game's form with the preferred back buffer size; full screen is a borderless maximised form.</summary>
	public class GraphicsDeviceManager : IGraphicsDeviceService, IGraphicsDeviceManager, IDisposable
	{
		private readonly Game _game;
		public GraphicsDeviceManager(Game game)
		{
			_game = game;
			game.Services.AddService(typeof(IGraphicsDeviceService), this);
			game.Services.AddService(typeof(IGraphicsDeviceManager), this);
		}

		public GraphicsDevice GraphicsDevice { get; private set; }
		public int PreferredBackBufferWidth { get; set; } = 800;
		public int PreferredBackBufferHeight { get; set; } = 600;
		public DepthFormat PreferredDepthStencilFormat { get; set; } = DepthFormat.Depth24Stencil8;
		public ShaderProfile MinimumVertexShaderProfile { get; set; }
		public ShaderProfile MinimumPixelShaderProfile { get; set; }
		public bool IsFullScreen { get; set; }
		public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

		void IGraphicsDeviceManager.CreateDevice() => ApplyChanges();

		public void ApplyChanges()
		{
			var info = new GraphicsDeviceInformation();
			var pp = info.PresentationParameters;
			pp.BackBufferWidth = PreferredBackBufferWidth; pp.BackBufferHeight = PreferredBackBufferHeight;
			pp.AutoDepthStencilFormat = PreferredDepthStencilFormat; pp.IsFullScreen = IsFullScreen; pp.DeviceWindowHandle = _game.Window.Handle;
			PreparingDeviceSettings?.Invoke(this, new PreparingDeviceSettingsEventArgs(info));
			_game.Window.Form.ClientSize = new System.Drawing.Size(pp.BackBufferWidth, pp.BackBufferHeight);
			if (GraphicsDevice == null) GraphicsDevice = new GraphicsDevice(info.Adapter, info.DeviceType, pp.DeviceWindowHandle, pp);
			else GraphicsDevice.Reset(pp);
		}

		public void ToggleFullScreen()
		{
			IsFullScreen = !IsFullScreen;
			var form = _game.Window.Form;
			if (IsFullScreen) { form.FormBorderStyle = FormBorderStyle.None; form.WindowState = FormWindowState.Maximized; }
			else form.WindowState = FormWindowState.Normal;
		}

		public void Dispose() => GraphicsDevice?.Dispose();
	}
}
