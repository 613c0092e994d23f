// Stand-in for the XNAnimation library (XNA 3.1) written for this project: skinned models, clips, a clock-driven controller; drawing does nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNAnimation
{
	public class SkinnedModelBone
	{
		internal SkinnedModelBone() { }
	}

	public class SkinnedModelBoneCollection : ReadOnlyCollection<SkinnedModelBone>
	{
		public SkinnedModelBoneCollection(IList<SkinnedModelBone> bones) : base(bones) { }
	}

	public class AnimationClip
	{
		internal AnimationClip() { }
		public string Name { get; }
		public TimeSpan Duration { get; }
	}

	/// <summary>Clips by name, also reachable by position through Values.</summary>
	public class AnimationClipDictionary
	{
		private readonly Dictionary<string, AnimationClip> _byName;
		public AnimationClipDictionary(IList<AnimationClip> clips)
		{
			_byName = clips.ToDictionary(c => c.Name);
			Values = new ReadOnlyCollection<AnimationClip>(clips);
		}
		public int Count => Values.Count;
		public AnimationClip this[string name] => _byName[name];
		public ReadOnlyCollection<AnimationClip> Values { get; }
		public bool TryGetValue(string name, out AnimationClip clip) => _byName.TryGetValue(name, out clip);
	}

	/// <summary>A skinned model; the placeholder one (what ContentManager gives) has a blank model (drawn with a SkinnedModelBasicEffect), no bones and no clips.</summary>
	public class SkinnedModel
	{
		internal SkinnedModel(GraphicsDevice device) : this(new Model(new Effects.SkinnedModelBasicEffect(device)), new SkinnedModelBoneCollection(new List<SkinnedModelBone>()), new AnimationClipDictionary(new List<AnimationClip>())) { }
		public SkinnedModel(Model model, SkinnedModelBoneCollection skeletonBones, AnimationClipDictionary animationClips)
		{
			Model = model; SkeletonBones = skeletonBones; AnimationClips = animationClips;
		}
		public Model Model { get; }
		public SkinnedModelBoneCollection SkeletonBones { get; }
		public AnimationClipDictionary AnimationClips { get; }
	}
}

namespace XNAnimation.Controllers
{
	public enum InterpolationMode { None, Linear, Cubic, Spherical }
	public enum PlaybackMode { Forward, Backward }

	/// <summary>Runs a clip's clock (speed, direction, looping); the bone poses stay at rest (identity).</summary>
	public class AnimationController
	{
		private TimeSpan _time;

		public AnimationController(SkinnedModelBoneCollection skeleton)
		{
			SkinnedBoneTransforms = Enumerable.Repeat(Matrix.Identity, skeleton.Count).ToArray();
		}
		public AnimationClip AnimationClip { get; private set; }
		public Matrix[] SkinnedBoneTransforms { get; }
		public bool LoopEnabled { get; set; } = true;
		public PlaybackMode PlaybackMode { get; set; }
		public float Speed { get; set; } = 1;
		public bool HasFinished { get; private set; }
		public InterpolationMode TranslationInterpolation { get; set; }
		public InterpolationMode OrientationInterpolation { get; set; }
		public InterpolationMode ScaleInterpolation { get; set; }

		public void StartClip(AnimationClip clip)
		{
			AnimationClip = clip;
			HasFinished = false;
			_time = PlaybackMode == PlaybackMode.Forward ? TimeSpan.Zero : clip.Duration;
		}

		/// <summary>
		/// The fadeTime argument is ignored and the new clip starts at once; XNAnimation's
		/// controller instead blends from the current clip to the new one over fadeTime.
		/// </summary>
		public void CrossFade(AnimationClip clip, TimeSpan fadeTime) => StartClip(clip);

		/// <summary>
		/// The parent matrix is ignored in this stub. In XNAnimation, parent feeds the skinned bone
		/// transforms computed on each update, and this stub never recomputes those.
		/// </summary>
		public void Update(TimeSpan elapsedTime, Matrix parent)
		{
			if (AnimationClip == null || HasFinished) return;
			var step = TimeSpan.FromTicks((long)(elapsedTime.Ticks * Speed));
			_time += PlaybackMode == PlaybackMode.Forward ? step : -step;
			TimeSpan length = AnimationClip.Duration;
			if (_time >= TimeSpan.Zero && _time <= length) return;
			if (LoopEnabled && length > TimeSpan.Zero)
				_time = TimeSpan.FromTicks((_time.Ticks % length.Ticks + length.Ticks) % length.Ticks);
			else
			{
				_time = _time < TimeSpan.Zero ? TimeSpan.Zero : length;
				HasFinished = true;
			}
		}
	}
}

namespace XNAnimation.Effects
{
	public enum EnabledLights { None, First }

	public class Material
	{
		public Vector3 DiffuseColor { get; set; } = Vector3.One;
		public Vector3 SpecularColor { get; set; }
		public float SpecularPower { get; set; } = 16;
	}

	public class PointLight
	{
		public Vector3 Position { get; set; }
		public Vector3 Color { get; set; }
	}

	public class SkinnedModelBasicEffect : Effect
	{
		internal SkinnedModelBasicEffect(GraphicsDevice device) : base(device, null) { }
		public Matrix World { get; set; } = Matrix.Identity;
		public Matrix View { get; set; } = Matrix.Identity;
		public Matrix Projection { get; set; } = Matrix.Identity;
		public Matrix[] Bones { get; set; }
		public bool NormalMapEnabled { get; set; }
		public bool SpecularMapEnabled { get; set; }
		public Material Material { get; } = new Material();
		public Vector3 AmbientLightColor { get; set; }
		public PointLight[] PointLights { get; } = { new PointLight(), new PointLight() };
		public bool LightEnabled { get; set; }
		public EnabledLights EnabledLights { get; set; }
	}
}
