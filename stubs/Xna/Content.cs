// Stand-in for XNA 3.1 written for this project: content loading; every asset is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Microsoft.Xna.Framework.Content
{
	/// <summary>Load&lt;T&gt; gives a blank placeholder T for any asset name (the .xnb files are not read); the same name and type give the same object.</summary>
	public class ContentManager : IDisposable
	{
		private readonly Dictionary<string, object> _loaded = new Dictionary<string, object>();
		private readonly IServiceProvider _services;

		public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, "") { }
		public ContentManager(IServiceProvider serviceProvider, string rootDirectory) { _services = serviceProvider; RootDirectory = rootDirectory; }
		public string RootDirectory { get; set; }

		public virtual T Load<T>(string assetName)
		{
			string key = typeof(T).FullName + "|" + assetName.Replace('\\', '/');
			if (!_loaded.TryGetValue(key, out var asset)) _loaded[key] = asset = Placeholder(typeof(T), assetName);
			return (T)asset;
		}

		/// <summary>A blank T: through the game's ContentTypeReader for T if there is one (reading zeros), else its constructor
		/// that takes the game's graphics device (models, whose effects the game draws with), else its parameterless one.</summary>
		internal object Placeholder(Type type, string assetName)
		{
			if (!Readers.TryGetValue(type, out var readerType))
				Readers[type] = readerType = AppDomain.CurrentDomain.GetAssemblies()
					.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
					.FirstOrDefault(t => !t.IsAbstract && ReaderTarget(t) == type);
			if (readerType != null)
				using (var input = new ContentReader(this, new ZeroStream(), assetName))
					return ((ContentTypeReader)Activator.CreateInstance(readerType, true)).ReadObject(input, null);
			var withDevice = type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(Graphics.GraphicsDevice) }, null);
			if (withDevice != null)
				return withDevice.Invoke(new object[] { (_services?.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService)?.GraphicsDevice });
			if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(type, true);
			return FormatterServices.GetUninitializedObject(type);
		}

		private static readonly Dictionary<Type, Type> Readers = new Dictionary<Type, Type>();
		private static Type ReaderTarget(Type t)
		{
			for (var b = t.BaseType; b != null; b = b.BaseType)
				if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(ContentTypeReader<>)) return b.GetGenericArguments()[0];
			return null;
		}

		public void Dispose() => _loaded.Clear();

		/// <summary>An endless stream of zero bytes: a reader over it sees empty strings and zero counts.</summary>
		private class ZeroStream : Stream
		{
			public override bool CanRead => true;
			public override bool CanSeek => false;
			public override bool CanWrite => false;
			public override long Length => long.MaxValue;
			public override long Position { get; set; }
			public override int Read(byte[] buffer, int offset, int count) { Array.Clear(buffer, offset, count); Position += count; return count; }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
			public override void SetLength(long value) => throw new NotSupportedException();
			public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
		}
	}

	public class ContentLoadException : Exception
	{
	}

	public sealed class ContentReader : BinaryReader
	{
		internal ContentReader(ContentManager manager, Stream input, string assetName) : base(input) { ContentManager = manager; AssetName = assetName; }
		public ContentManager ContentManager { get; }
		public string AssetName { get; }
		public T ReadObject<T>() => (T)ContentManager.Placeholder(typeof(T), AssetName);
		public void ReadSharedResource<T>(Action<T> fixup) => fixup(ReadObject<T>());
	}

	public abstract class ContentTypeReader
	{
		protected ContentTypeReader(Type targetType) { }
		protected internal abstract object Read(ContentReader input, object existingInstance);
		internal object ReadObject(ContentReader input, object existingInstance) => Read(input, existingInstance);
	}

	public abstract class ContentTypeReader<T> : ContentTypeReader
	{
		protected ContentTypeReader() : base(typeof(T)) { }
		protected internal override object Read(ContentReader input, object existingInstance) => Read(input, existingInstance == null ? default : (T)existingInstance);
		protected internal abstract T Read(ContentReader input, T existingInstance);
	}
}
