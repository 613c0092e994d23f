// Stand-in for XNA 3.1 written for this project: XACT audio and video accept every call and are silent/blank.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Audio
{
	public enum AudioStopOptions { AsAuthored, Immediate }

	public class AudioEngine : IDisposable
	{
		public AudioEngine(string settingsFile) { }
		public void Update() { }
		public AudioCategory GetCategory(string name) => new AudioCategory();
		public bool IsDisposed { get; private set; }
		public void Dispose() => IsDisposed = true;
	}

	public struct AudioCategory
	{
	}

	public class WaveBank : IDisposable
	{
		public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename) { }
		public bool IsDisposed { get; private set; }
		public void Dispose() => IsDisposed = true;
	}

	public class SoundBank : IDisposable
	{
		public SoundBank(AudioEngine audioEngine, string filename) { }
		public Cue GetCue(string name) => new Cue(name);
		public bool IsDisposed { get; private set; }
		public void Dispose() => IsDisposed = true;
	}

	/// <summary>A silent cue: it has no length, so once played it is stopped.</summary>
	public class Cue : IDisposable
	{
		internal Cue(string name) { Name = name; }
		public string Name { get; }
		public bool IsPlaying => false;
		public bool IsStopped { get; private set; }
		public bool IsDisposed { get; private set; }
		public void Play() => IsStopped = true;
		public void Stop(AudioStopOptions options) => IsStopped = true;
		public void SetVariable(string name, float value) { }
		public void Apply3D(AudioListener listener, AudioEmitter emitter) { }
		public void Dispose() => IsDisposed = true;
	}

	public class AudioEmitter
	{
		public Vector3 Position { get; set; }
	}

	public class AudioListener
	{
		public Vector3 Position { get; set; }
		public Vector3 Forward { get; set; } = Vector3.Forward;
		public Vector3 Up { get; set; } = Vector3.Up;
	}
}

namespace Microsoft.Xna.Framework.Media
{
	public enum MediaState { Stopped, Playing, Paused }

	public sealed class Video
	{
		internal Video() { }
		public int Width { get; } = 640;
		public int Height { get; } = 360;
	}

	/// <summary>Plays a blank video: Playing from Play until Stop, showing a blank frame.</summary>
	public sealed class VideoPlayer : IDisposable
	{
		private Texture2D _frame;
		public MediaState State { get; private set; }
		public Video Video { get; private set; }
		public bool IsDisposed { get; private set; }
		public void Play(Video video) { Video = video; State = MediaState.Playing; }
		public void Stop() => State = MediaState.Stopped;
		public Texture2D GetTexture() => _frame ?? (_frame = new Texture2D(null, Video?.Width ?? 1, Video?.Height ?? 1));
		public void Dispose() => IsDisposed = true;
	}
}

namespace Microsoft.Xna.Framework.GamerServices
{
	/// <summary>Holds the namespace the game's usings name.</summary>
	public static class Guide
	{
	}
}

namespace Microsoft.Xna.Framework.Storage
{
	/// <summary>Holds the namespace the game's usings name.</summary>
	public static class StorageContainer
	{
	}
}
