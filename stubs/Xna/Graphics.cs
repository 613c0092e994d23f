// Stand-in for XNA 3.1 written for this project: graphics device and resources; drawing draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("XNAnimation")]

namespace Microsoft.Xna.Framework.Graphics
{
	public enum Blend { Zero = 1, One, SourceColor, SourceAlpha = 5, InverseSourceAlpha, BothInverseSourceAlpha = 13 }
	public enum BlendFunction { Add = 1, ReverseSubtract = 3 }
	public enum CompareFunction { Equal = 3, Always = 8 }
	public enum StencilOperation { Keep = 1, Increment = 7 }
	public enum CullMode { None = 1, CullCounterClockwiseFace = 3 }
	public enum FogMode { None, Exponent, ExponentSquared, Linear }
	public enum SurfaceFormat { Color = 1 }
	public enum DepthFormat { Depth24Stencil8 = 48, Depth24Stencil8Single, Depth24Stencil4, Depth15Stencil1 = 56 }
	public enum MultiSampleType { None, TwoSamples = 2, FourSamples = 4 }
	public enum TextureUsage { None }
	public enum BufferUsage { None, WriteOnly = 8 }
	public enum SetDataOptions { None, NoOverwrite = 4096 }
	public enum IndexElementSize { SixteenBits, ThirtyTwoBits }
	public enum PrimitiveType { TriangleList = 4, TriangleStrip }
	public enum TextureFilter { Linear = 2, Anisotropic }
	[Flags] public enum ClearOptions { Target = 1, DepthBuffer = 2, Stencil = 4 }
	public enum ImageFileFormat { Bmp, Jpg, Tga, Png }
	public enum DeviceType { Hardware = 1 }
	public enum ShaderProfile { PS_3_0 = 8, VS_3_0 = 14 }
	public enum SpriteBlendMode { None, AlphaBlend }
	public enum SpriteSortMode { Deferred, Immediate, BackToFront = 3 }
	public enum SaveStateMode { None, SaveState }
	[Flags] public enum SpriteEffects { None }
	public enum VertexElementFormat { Vector2 = 1, Vector3, Vector4, Color }
	public enum VertexElementMethod { Default }
	public enum VertexElementUsage { Position, Normal = 3, TextureCoordinate = 5, Tangent, Color = 10 }

	/// <summary>Copies struct arrays to and from a byte store, so that data set on a buffer or texture can be read back.</summary>
	internal static class ByteStore
	{
		public static void Copy<T>(T[] data, int start, int count, byte[] store, int offset, bool toStore) where T : struct
		{
			int size = Marshal.SizeOf(typeof(T));
			// Data that would run past the store is cut off without error, for buffers and
			// textures alike, where XNA's SetData and GetData throw on a size that does not fit.
			count = Math.Min(count, (store.Length - offset) / size);
			if (count <= 0) return;
			var h = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				IntPtr p = h.AddrOfPinnedObject() + start * size;
				if (toStore) Marshal.Copy(p, store, offset, count * size); else Marshal.Copy(store, offset, p, count * size);
			}
			finally { h.Free(); }
		}
	}

	public abstract class GraphicsResource : IDisposable
	{
		public GraphicsDevice GraphicsDevice { get; protected set; }
		public string Name { get; set; }
		public bool IsDisposed { get; private set; }
		public virtual void Dispose() => IsDisposed = true;
	}

	public struct Viewport
	{
		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public float MinDepth { get; set; }
		public float MaxDepth { get; set; }
		public float AspectRatio => Height == 0 ? 0 : (float)Width / Height;

		public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
		{
			Vector4 v = Vector4.Transform(source, world * view * projection);
			v /= v.W;
			return new Vector3((v.X + 1) * 0.5f * Width + X, (1 - v.Y) * 0.5f * Height + Y, v.Z * (MaxDepth - MinDepth) + MinDepth);
		}

		public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
		{
			var ndc = new Vector3((source.X - X) / Width * 2 - 1, 1 - (source.Y - Y) / Height * 2, (source.Z - MinDepth) / (MaxDepth - MinDepth));
			Vector4 v = Vector4.Transform(ndc, Matrix.Invert(world * view * projection));
			return new Vector3(v.X, v.Y, v.Z) / v.W;
		}
	}

	public class PresentationParameters
	{
		public int BackBufferWidth { get; set; } = 800;
		public int BackBufferHeight { get; set; } = 600;
		public SurfaceFormat BackBufferFormat { get; set; } = SurfaceFormat.Color;
		public MultiSampleType MultiSampleType { get; set; }
		public int MultiSampleQuality { get; set; }
		public DepthFormat AutoDepthStencilFormat { get; set; } = DepthFormat.Depth24Stencil8;
		public bool IsFullScreen { get; set; }
		public IntPtr DeviceWindowHandle { get; set; }
	}

	public class DisplayMode
	{
		internal DisplayMode(int width, int height) { Width = width; Height = height; }
		public int Width { get; }
		public int Height { get; }
		public SurfaceFormat Format => SurfaceFormat.Color;
	}

	public class DisplayModeCollection : IEnumerable<DisplayMode>
	{
		private readonly List<DisplayMode> _modes;
		internal DisplayModeCollection(List<DisplayMode> modes) { _modes = modes; }
		public IEnumerator<DisplayMode> GetEnumerator() => _modes.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>The screen: its current mode, and the usual window sizes that fit on it.</summary>
	public class GraphicsAdapter
	{
		/// <summary>
		/// A fixed list of common sizes, where XNA asks the display driver; SupportedDisplayModes
		/// keeps those no larger than the primary screen either way and puts the screen's own size
		/// last, so a 1920x1080 screen gives 640x480 through 1680x1050, drops 1600x1200 and
		/// 1920x1200 for height, and ends with 1920x1080.
		/// </summary>
		private static readonly int[,] Sizes = { { 640, 480 }, { 800, 600 }, { 1024, 768 }, { 1152, 864 }, { 1280, 720 }, { 1280, 768 }, { 1280, 800 }, { 1280, 960 }, { 1280, 1024 }, { 1360, 768 }, { 1440, 900 }, { 1600, 900 }, { 1600, 1200 }, { 1680, 1050 }, { 1920, 1080 }, { 1920, 1200 }, { 2560, 1440 }, { 2560, 1600 } };
		public static GraphicsAdapter DefaultAdapter { get; } = new GraphicsAdapter();
		public DisplayMode CurrentDisplayMode
		{
			get { var b = Screen.PrimaryScreen.Bounds; return new DisplayMode(b.Width, b.Height); }
		}
		public DisplayModeCollection SupportedDisplayModes
		{
			get
			{
				var cur = CurrentDisplayMode;
				var modes = new List<DisplayMode>();
				for (int i = 0; i < Sizes.GetLength(0); i++)
					if (Sizes[i, 0] <= cur.Width && Sizes[i, 1] <= cur.Height && !(Sizes[i, 0] == cur.Width && Sizes[i, 1] == cur.Height))
						modes.Add(new DisplayMode(Sizes[i, 0], Sizes[i, 1]));
				modes.Add(cur);
				return new DisplayModeCollection(modes);
			}
		}
		/// <summary>
		/// Always true, for any format or device type, where XNA checks what the hardware supports.
		/// </summary>
		public bool CheckDepthStencilMatch(DeviceType deviceType, SurfaceFormat adapterFormat, SurfaceFormat renderTargetFormat, DepthFormat depthStencilFormat) => true;
	}

	public class RenderState
	{
		public bool AlphaBlendEnable { get; set; }
		public bool AlphaTestEnable { get; set; }
		public int ReferenceAlpha { get; set; }
		public BlendFunction BlendFunction { get; set; } = BlendFunction.Add;
		public Blend SourceBlend { get; set; } = Blend.One;
		public Blend DestinationBlend { get; set; } = Blend.Zero;
		public CullMode CullMode { get; set; } = CullMode.CullCounterClockwiseFace;
		public bool DepthBufferEnable { get; set; } = true;
		public bool DepthBufferWriteEnable { get; set; } = true;
		public bool FogEnable { get; set; }
		public Color FogColor { get; set; }
		public float FogStart { get; set; }
		public float FogEnd { get; set; } = 1;
		public FogMode FogTableMode { get; set; }
		public bool StencilEnable { get; set; }
		public CompareFunction StencilFunction { get; set; } = CompareFunction.Always;
		public StencilOperation StencilPass { get; set; } = StencilOperation.Keep;
		public int ReferenceStencil { get; set; }
	}

	public class SamplerState
	{
		public TextureFilter MagFilter { get; set; } = TextureFilter.Linear;
		public TextureFilter MinFilter { get; set; } = TextureFilter.Linear;
		public TextureFilter MipFilter { get; set; } = TextureFilter.Linear;
		public int MaxAnisotropy { get; set; } = 1;
		public float MipMapLevelOfDetailBias { get; set; }
	}

	public class SamplerStateCollection
	{
		private readonly SamplerState[] _states = Enumerable.Range(0, 16).Select(i => new SamplerState()).ToArray();
		public SamplerState this[int index] => _states[index];
	}

	public class TextureCollection
	{
		private readonly Texture[] _textures = new Texture[16];
		public Texture this[int index] { get => _textures[index]; set => _textures[index] = value; }
	}

	public class VertexStream
	{
		public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride) { }
	}

	public class VertexStreamCollection
	{
		private readonly VertexStream[] _streams = Enumerable.Range(0, 16).Select(i => new VertexStream()).ToArray();
		public VertexStream this[int index] => _streams[index];
	}

	public class ClipPlane
	{
		public Plane Plane { get; set; }
		public bool IsEnabled { get; set; }
	}

	public class ClipPlaneCollection
	{
		private readonly ClipPlane[] _planes = Enumerable.Range(0, 6).Select(i => new ClipPlane()).ToArray();
		public ClipPlane this[int index] => _planes[index];
	}

	public class GraphicsDevice : IDisposable
	{
		/// <summary>
		/// The adapter, device type and window handle are ignored and no Direct3D device is made;
		/// only the presentation parameters are kept, through Reset.
		/// </summary>
		public GraphicsDevice(GraphicsAdapter adapter, DeviceType deviceType, IntPtr renderWindowHandle, PresentationParameters presentationParameters)
		{
			Reset(presentationParameters);
		}

		public PresentationParameters PresentationParameters { get; private set; }
		public DisplayMode DisplayMode => new DisplayMode(PresentationParameters.BackBufferWidth, PresentationParameters.BackBufferHeight);
		public RenderState RenderState { get; } = new RenderState();
		public SamplerStateCollection SamplerStates { get; } = new SamplerStateCollection();
		public TextureCollection Textures { get; } = new TextureCollection();
		public VertexStreamCollection Vertices { get; } = new VertexStreamCollection();
		public ClipPlaneCollection ClipPlanes { get; } = new ClipPlaneCollection();
		public IndexBuffer Indices { get; set; }
		public VertexDeclaration VertexDeclaration { get; set; }
		public Viewport Viewport { get; set; }
		public DepthStencilBuffer DepthStencilBuffer { get; set; }
		public bool IsDisposed { get; private set; }

		public void Reset(PresentationParameters pp)
		{
			PresentationParameters = pp;
			Viewport = new Viewport { Width = pp.BackBufferWidth, Height = pp.BackBufferHeight, MaxDepth = 1 };
			DepthStencilBuffer = new DepthStencilBuffer(this, pp.BackBufferWidth, pp.BackBufferHeight, pp.AutoDepthStencilFormat);
		}

		public void Clear(Color color) { }
		public void Clear(ClearOptions options, Color color, float depth, int stencil) { }
		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }
		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount) { }
		public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct { }
		public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, short[] indexData, int indexOffset, int primitiveCount) where T : struct { }

		public void SetRenderTarget(int index, RenderTarget2D target)
		{
			var w = target?.Width ?? PresentationParameters.BackBufferWidth;
			var h = target?.Height ?? PresentationParameters.BackBufferHeight;
			Viewport = new Viewport { Width = w, Height = h, MaxDepth = 1 };
		}
		/// <summary>
		/// Leaves the resolve texture as it was (blank unless SetData wrote to it), where XNA
		/// copies the back buffer into it.
		/// </summary>
		public void ResolveBackBuffer(ResolveTexture2D resolveTarget) { }
		public void Dispose() => IsDisposed = true;
	}

	public class DepthStencilBuffer : IDisposable
	{
		public DepthStencilBuffer(GraphicsDevice device, int width, int height, DepthFormat format) { Width = width; Height = height; Format = format; }
		public DepthStencilBuffer(GraphicsDevice device, int width, int height, DepthFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
			: this(device, width, height, format) { MultiSampleType = multiSampleType; }
		public int Width { get; }
		public int Height { get; }
		public DepthFormat Format { get; }
		public MultiSampleType MultiSampleType { get; }
		public bool IsDisposed { get; private set; }
		public void Dispose() => IsDisposed = true;
	}

	public abstract class Texture : GraphicsResource
	{
		/// <summary>Reads the image file (its size and, where System.Drawing can decode it, its pixels).</summary>
		public static Texture FromFile(GraphicsDevice graphicsDevice, string filename) => Texture2D.FromFile(graphicsDevice, filename);
	}

	public class Texture2D : Texture
	{
		private byte[] _pixels;

		/// <summary>
		/// Texture assets the content manager builds without a game reader come from here: 64 by
		/// 64, all pixels zero and no device, not the asset's own size and image as in XNA.
		/// </summary>
		internal Texture2D() : this(null, 64, 64) { }
		public Texture2D(GraphicsDevice graphicsDevice, int width, int height) : this(graphicsDevice, width, height, 1, TextureUsage.None, SurfaceFormat.Color) { }
		public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
		{
			GraphicsDevice = graphicsDevice; Width = width; Height = height;
		}

		public int Width { get; }
		public int Height { get; }
		private byte[] Pixels => _pixels ?? (_pixels = new byte[Width * Height * 4]);

		public new static Texture2D FromFile(GraphicsDevice graphicsDevice, string filename)
		{
			if (Path.GetExtension(filename).Equals(".dds", StringComparison.OrdinalIgnoreCase))
			{
				using (var r = new BinaryReader(File.OpenRead(filename)))
				{
					// Offset 12 skips the DDS magic number, header size and flags to reach the
					// height, which the format stores before the width; no pixels are read, so the
					// texture stays blank where XNA decodes them.
					r.BaseStream.Position = 12;
					int h = r.ReadInt32(), w = r.ReadInt32();
					return new Texture2D(graphicsDevice, w, h) { Name = filename };
				}
			}
			using (var stream = File.OpenRead(filename))
			using (var bmp = new System.Drawing.Bitmap(stream))
			{
				var tex = new Texture2D(graphicsDevice, bmp.Width, bmp.Height) { Name = filename };
				var bits = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				for (int y = 0; y < bmp.Height; y++) Marshal.Copy(bits.Scan0 + y * bits.Stride, tex.Pixels, y * bmp.Width * 4, bmp.Width * 4);
				bmp.UnlockBits(bits);
				return tex;
			}
		}

		public void SetData<T>(T[] data) where T : struct => ByteStore.Copy(data, 0, data.Length, Pixels, 0, true);
		public void SetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount, SetDataOptions options) where T : struct => Rows(level, rect, data, startIndex, elementCount);
		public void GetData<T>(T[] data) where T : struct => ByteStore.Copy(data, 0, data.Length, Pixels, 0, false);

		private void Rows<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount) where T : struct
		{
			// Only level 0 is kept, so data for any other mip level is dropped without error,
			// where XNA writes that level.
			if (level != 0) return;
			var r = rect ?? new Rectangle(0, 0, Width, Height);
			// Only whole rows that elementCount covers are copied: with a rectangle 10 wide and at
			// least 3 high and 25 elements, rows 0 and 1 are written and the last 5 elements
			// dropped, where XNA throws on a count that does not fill the rectangle.
			for (int row = 0; row < r.Height && (row + 1) * r.Width <= elementCount; row++)
				ByteStore.Copy(data, startIndex + row * r.Width, r.Width, Pixels, ((r.Y + row) * Width + r.X) * 4, true);
		}

		public void Save(string filename, ImageFileFormat format)
		{
			if (format == ImageFileFormat.Tga)
			{
				// An uncompressed 32-bit true-colour TGA, rows from the top: its pixels are B, G, R, A bytes, as the texture keeps them.
				var header = new byte[18];
				header[2] = 2;
				header[12] = (byte)Width; header[13] = (byte)(Width >> 8); header[14] = (byte)Height; header[15] = (byte)(Height >> 8);
				header[16] = 32; header[17] = 0x28;
				using (var stream = File.Create(filename)) { stream.Write(header, 0, header.Length); stream.Write(Pixels, 0, Pixels.Length); }
				return;
			}
			using (var bmp = new System.Drawing.Bitmap(Width, Height, PixelFormat.Format32bppArgb))
			{
				var bits = bmp.LockBits(new System.Drawing.Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				for (int y = 0; y < Height; y++) Marshal.Copy(Pixels, y * Width * 4, bits.Scan0 + y * bits.Stride, Width * 4);
				bmp.UnlockBits(bits);
				using (var stream = File.Create(filename)) bmp.Save(stream, format == ImageFileFormat.Jpg ? ImageFormat.Jpeg : format == ImageFileFormat.Bmp ? ImageFormat.Bmp : ImageFormat.Png);
			}
		}
	}

	public class ResolveTexture2D : Texture2D
	{
		public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
			: base(graphicsDevice, width, height, numberLevels, TextureUsage.None, format) { }
	}

	public abstract class RenderTarget : GraphicsResource
	{
		public int Width { get; protected set; }
		public int Height { get; protected set; }
		public SurfaceFormat Format { get; protected set; }
		public MultiSampleType MultiSampleType { get; protected set; }
		public int MultiSampleQuality { get; protected set; }
	}

	public class RenderTarget2D : RenderTarget
	{
		private Texture2D _texture;
		public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
			: this(graphicsDevice, width, height, numberLevels, format, MultiSampleType.None, 0) { }
		public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
		{
			GraphicsDevice = graphicsDevice; Width = width; Height = height; Format = format; MultiSampleType = multiSampleType; MultiSampleQuality = multiSampleQuality;
		}
		/// <summary>
		/// Made blank on the first call and then returned each time; nothing drawn reaches it,
		/// unlike XNA, where it holds what was rendered to the target.
		/// </summary>
		public Texture2D GetTexture() => _texture ?? (_texture = new Texture2D(GraphicsDevice, Width, Height, 1, TextureUsage.None, Format));
	}

	public struct VertexElement
	{
		public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
		{
			Stream = stream; Offset = offset; VertexElementFormat = elementFormat; VertexElementMethod = elementMethod; VertexElementUsage = elementUsage; UsageIndex = usageIndex;
		}
		public short Stream { get; set; }
		public short Offset { get; set; }
		public VertexElementFormat VertexElementFormat { get; set; }
		public VertexElementMethod VertexElementMethod { get; set; }
		public VertexElementUsage VertexElementUsage { get; set; }
		public byte UsageIndex { get; set; }
	}

	public class VertexDeclaration : GraphicsResource
	{
		public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { GraphicsDevice = graphicsDevice; }
	}

	[Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct VertexPositionNormalTexture
	{
		public Vector3 Position, Normal;
		public Vector2 TextureCoordinate;
		public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate) { Position = position; Normal = normal; TextureCoordinate = textureCoordinate; }
		public const int SizeInBytes = 32;
		public static readonly VertexElement[] VertexElements = {
			new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
			new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0) };
	}

	[Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct VertexPositionTexture
	{
		public Vector3 Position;
		public Vector2 TextureCoordinate;
		public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate) { Position = position; TextureCoordinate = textureCoordinate; }
		public const int SizeInBytes = 20;
		public static readonly VertexElement[] VertexElements = {
			new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0) };
	}

	[Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct VertexPositionColor
	{
		public Vector3 Position;
		public Color Color;
		public static readonly VertexElement[] VertexElements = {
			new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0) };
	}

	/// <summary>Vertex and index buffers keep the bytes set on them, so GetData gives back what SetData put in.</summary>
	public abstract class DataBuffer : GraphicsResource
	{
		private byte[] _data;
		public int SizeInBytes { get; protected set; }
		private byte[] Data => _data ?? (_data = new byte[SizeInBytes]);
		public BufferUsage BufferUsage { get; protected set; }
		public void SetData<T>(T[] data) where T : struct => ByteStore.Copy(data, 0, data.Length, Data, 0, true);
		public void GetData<T>(T[] data) where T : struct => ByteStore.Copy(data, 0, data.Length, Data, 0, false);
		public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount) where T : struct => ByteStore.Copy(data, startIndex, elementCount, Data, offsetInBytes, false);
		public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
		{
			for (int i = 0; i < elementCount; i++) ByteStore.Copy(data, startIndex + i, 1, Data, offsetInBytes + i * vertexStride, false);
		}
	}

	public class VertexBuffer : DataBuffer
	{
		internal VertexBuffer() { }
		public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage) { GraphicsDevice = graphicsDevice; SizeInBytes = sizeInBytes; BufferUsage = usage; }
	}

	public class IndexBuffer : DataBuffer
	{
		internal IndexBuffer() { }
		public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize)
		{
			GraphicsDevice = graphicsDevice; SizeInBytes = sizeInBytes; BufferUsage = usage; IndexElementSize = elementSize;
		}
		public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage)
			: this(graphicsDevice, Marshal.SizeOf(indexType) * elementCount, usage, indexType == typeof(short) || indexType == typeof(ushort) ? IndexElementSize.SixteenBits : IndexElementSize.ThirtyTwoBits) { }
		public IndexElementSize IndexElementSize { get; }
	}

	public class EffectParameter
	{
		internal EffectParameter() { }
		private object Value { get; set; }
		public void SetValue(int value) => Value = value;
		public void SetValue(float value) => Value = value;
		public void SetValue(float[] value) => Value = value;
		public void SetValue(Vector2 value) => Value = value;
		public void SetValue(Vector2[] value) => Value = value;
		public void SetValue(Vector3 value) => Value = value;
		public void SetValue(Vector4 value) => Value = value;
		public void SetValue(Matrix value) => Value = value;
		public void SetValue(Texture value) => Value = value;
		/// <summary>
		/// No setter here stores a bool, so this gives false, where XNA reads the value from the
		/// effect.
		/// </summary>
		public bool GetValueBoolean() => Value is bool b && b;
	}

	/// <summary>Parameters are created on first use, so a placeholder effect accepts any parameter the game sets.</summary>
	public class EffectParameterCollection : IEnumerable<EffectParameter>
	{
		private readonly Dictionary<string, EffectParameter> _parameters = new Dictionary<string, EffectParameter>();
		/// <summary>
		/// This never gives null, whereas XNA gives null for a name the effect does not declare, so
		/// a game's null checks on parameters never fire here.
		/// </summary>
		public EffectParameter this[string name] => _parameters.TryGetValue(name, out var p) ? p : _parameters[name] = new EffectParameter();
		public IEnumerator<EffectParameter> GetEnumerator() => _parameters.Values.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class EffectAnnotationCollection : IEnumerable<EffectParameter>
	{
		private readonly Dictionary<string, EffectParameter> _annotations = new Dictionary<string, EffectParameter>();
		/// <summary>
		/// The collection is never filled, so every name gives null and enumeration is empty, where
		/// XNA gives the annotations from the effect file.
		/// </summary>
		public EffectParameter this[string name] => _annotations.TryGetValue(name, out var a) ? a : null;
		public IEnumerator<EffectParameter> GetEnumerator() => _annotations.Values.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class EffectPass
	{
		internal EffectPass() { }
		public void Begin() { }
		public void End() { }
	}

	public class EffectPassCollection : ReadOnlyCollection<EffectPass>
	{
		/// <summary>
		/// Every technique gets exactly one pass, where XNA has as many as the effect file defines.
		/// </summary>
		internal EffectPassCollection() : base(new List<EffectPass> { new EffectPass() }) { }
	}

	public class EffectTechnique
	{
		internal EffectTechnique() { }
		public EffectPassCollection Passes { get; } = new EffectPassCollection();
		public EffectAnnotationCollection Annotations { get; } = new EffectAnnotationCollection();
	}

	/// <summary>Techniques are created on first use, like parameters.</summary>
	public class EffectTechniqueCollection : IEnumerable<EffectTechnique>
	{
		private readonly Dictionary<string, EffectTechnique> _techniques = new Dictionary<string, EffectTechnique>();
		public EffectTechnique this[string name] => _techniques.TryGetValue(name, out var t) ? t : _techniques[name] = new EffectTechnique();
		public IEnumerator<EffectTechnique> GetEnumerator() => _techniques.Values.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class Effect : GraphicsResource
	{
		/// <summary>
		/// The current technique is one named "Default", made here through the collection, where
		/// XNA starts with the effect's first technique.
		/// </summary>
		internal Effect() { CurrentTechnique = Techniques["Default"]; }
		protected Effect(GraphicsDevice graphicsDevice, Effect cloneSource) : this() { GraphicsDevice = graphicsDevice; }
		public EffectParameterCollection Parameters { get; } = new EffectParameterCollection();
		public EffectTechniqueCollection Techniques { get; } = new EffectTechniqueCollection();
		public EffectTechnique CurrentTechnique { get; set; }
		public void Begin() { }
		public void End() { }
	}

	public class EffectPool : IDisposable
	{
		public void Dispose() { }
	}

	public class BasicDirectionalLight
	{
		public bool Enabled { get; set; }
		public Vector3 Direction { get; set; }
	}

	public class BasicEffect : Effect
	{
		public BasicEffect(GraphicsDevice device, EffectPool effectPool) : base(device, null) { }
		public Matrix World { get; set; } = Matrix.Identity;
		public Matrix View { get; set; } = Matrix.Identity;
		public Matrix Projection { get; set; } = Matrix.Identity;
		public bool TextureEnabled { get; set; }
		public bool LightingEnabled { get; set; }
		public bool VertexColorEnabled { get; set; }
		public Texture2D Texture { get; set; }
		public float Alpha { get; set; } = 1;
		public Vector3 DiffuseColor { get; set; } = Vector3.One;
		public Vector3 AmbientLightColor { get; set; }
		public Vector3 EmissiveColor { get; set; }
		public Vector3 SpecularColor { get; set; }
		public float SpecularPower { get; set; } = 16;
		public BasicDirectionalLight DirectionalLight0 { get; } = new BasicDirectionalLight();
		public BasicDirectionalLight DirectionalLight1 { get; } = new BasicDirectionalLight();
		public BasicDirectionalLight DirectionalLight2 { get; } = new BasicDirectionalLight();
		/// <summary>
		/// Only switches the flags on; XNA's version also sets the three lights' directions and
		/// colours and the ambient light colour, so each Direction stays zero here.
		/// </summary>
		public void EnableDefaultLighting() => LightingEnabled = DirectionalLight0.Enabled = DirectionalLight1.Enabled = DirectionalLight2.Enabled = true;
	}

	public sealed class ModelBone
	{
		internal ModelBone(string name, int index, ModelBone parent, Matrix transform) { Name = name; Index = index; Parent = parent; Transform = transform; }
		public string Name { get; }
		public int Index { get; }
		public ModelBone Parent { get; }
		public Matrix Transform { get; set; }
	}

	public sealed class ModelBoneCollection : ReadOnlyCollection<ModelBone>
	{
		internal ModelBoneCollection(IList<ModelBone> bones) : base(bones) { }
		public ModelBone this[string name] => this.FirstOrDefault(b => b.Name == name) ?? throw new KeyNotFoundException(name);
	}

	public sealed class ModelEffectCollection : ReadOnlyCollection<Effect>
	{
		internal ModelEffectCollection(IList<Effect> effects) : base(effects) { }
	}

	public sealed class ModelMeshPart
	{
		public Effect Effect { get; set; }
		public int BaseVertex { get; internal set; }
		public int NumVertices { get; internal set; }
		public int PrimitiveCount { get; internal set; }
		public int StartIndex { get; internal set; }
		public int StreamOffset { get; internal set; }
		public int VertexStride { get; internal set; }
		public VertexDeclaration VertexDeclaration { get; internal set; }
	}

	public sealed class ModelMesh
	{
		public string Name { get; internal set; }
		public ModelBone ParentBone { get; internal set; }
		public BoundingSphere BoundingSphere { get; internal set; }
		public ModelEffectCollection Effects { get; internal set; }
		public ReadOnlyCollection<ModelMeshPart> MeshParts { get; internal set; }
		public VertexBuffer VertexBuffer { get; internal set; }
		public IndexBuffer IndexBuffer { get; internal set; }
		public object Tag { get; set; }
		public void Draw() { }
	}

	public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
	{
		internal ModelMeshCollection(IList<ModelMesh> meshes) : base(meshes) { }
	}

	/// <summary>A model; the placeholder one (what ContentManager gives) has a root bone and one mesh, a unit box around the origin drawn with a BasicEffect on the device it is given.</summary>
	public sealed class Model
	{
		internal Model(GraphicsDevice device) : this(new BasicEffect(device, null)) { }
		internal Model(Effect effect)
		{
			Root = new ModelBone("Root", 0, null, Matrix.Identity);
			Bones = new ModelBoneCollection(new List<ModelBone> { Root });
			Meshes = new ModelMeshCollection(new List<ModelMesh> { Box(Root, effect) });
		}

		/// <summary>A mesh of one part: the 8 corners of a unit box (VertexPositionNormalTexture) and its 12 triangles (16-bit indices).</summary>
		private static ModelMesh Box(ModelBone bone, Effect effect)
		{
			var vertices = new VertexPositionNormalTexture[8];
			for (int i = 0; i < vertices.Length; i++)
			{
				// Bits 0, 1 and 2 of i choose -0.5 or +0.5 for x, y and z, e.g. i = 6 gives (-0.5,
				// 0.5, 0.5); each normal points from the centre through its corner, and
				// sqrt(0.75), about 0.866, the bounding sphere's radius, is that corner distance.
				var corner = new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f);
				vertices[i] = new VertexPositionNormalTexture(corner, Vector3.Normalize(corner), Vector2.Zero);
			}
			short[] indices = { 0, 2, 6, 0, 6, 4, 1, 5, 7, 1, 7, 3, 0, 4, 5, 0, 5, 1, 2, 3, 7, 2, 7, 6, 0, 1, 3, 0, 3, 2, 4, 6, 7, 4, 7, 5 };
			var vertexBuffer = new VertexBuffer(effect.GraphicsDevice, vertices.Length * VertexPositionNormalTexture.SizeInBytes, BufferUsage.None);
			vertexBuffer.SetData(vertices);
			var indexBuffer = new IndexBuffer(effect.GraphicsDevice, indices.Length * 2, BufferUsage.None, IndexElementSize.SixteenBits);
			indexBuffer.SetData(indices);
			var part = new ModelMeshPart { Effect = effect, NumVertices = vertices.Length, PrimitiveCount = indices.Length / 3, VertexStride = VertexPositionNormalTexture.SizeInBytes };
			return new ModelMesh
			{
				Name = "Box", ParentBone = bone, BoundingSphere = new BoundingSphere(Vector3.Zero, (float)Math.Sqrt(0.75)), VertexBuffer = vertexBuffer, IndexBuffer = indexBuffer,
				Effects = new ModelEffectCollection(new List<Effect> { effect }), MeshParts = new ReadOnlyCollection<ModelMeshPart>(new List<ModelMeshPart> { part })
			};
		}
		public ModelBone Root { get; }
		public ModelBoneCollection Bones { get; }
		public ModelMeshCollection Meshes { get; }

		public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
		{
			foreach (var bone in Bones)
				destinationBoneTransforms[bone.Index] = bone.Parent == null ? bone.Transform : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
		}
	}

	/// <summary>A font; the placeholder one measures every character as half a line wide.</summary>
	public class SpriteFont
	{
		internal SpriteFont() { }
		public int LineSpacing { get; set; } = 16;
		public Vector2 MeasureString(string text)
		{
			if (string.IsNullOrEmpty(text)) return Vector2.Zero;
			var lines = text.Replace("\r", "").Split('\n');
			int longest = lines.Max(l => l.Length);
			// For example "ab\ncde" with the default LineSpacing of 16 measures 3 × 16 / 2 = 24
			// wide and 2 × 16 = 32 high whatever the characters, where XNA adds up each glyph's
			// width from the font.
			return new Vector2(longest * LineSpacing / 2f, lines.Length * LineSpacing);
		}
	}

	public class SpriteBatch : GraphicsResource
	{
		public SpriteBatch(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }
		public void Begin() { }
		public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
		public void End() { }
		public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }
		public void Draw(Texture2D texture, Vector2 position, Color color) { }
		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color) { }
		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { }
		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) { }
		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) { }
		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { }
	}
}

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
	/// <summary>Holds the namespace the game's usings name.</summary>
	public interface IPackedVector
	{
	}
}
