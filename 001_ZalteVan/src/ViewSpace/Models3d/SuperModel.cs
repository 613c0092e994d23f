using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNAnimation;

namespace ZalteVan.ViewSpace.Models3d
{
	/// <summary>
	/// Contains a Model, an AABBTree, which is used as a BVH, and collision
	/// information, such as whether the model should AlphaBlend.
	/// </summary>
	[Localizable(false), DebuggerDisplay("Name = {Name}"), Serializable()]
	public class SuperModel
	{
		/// <summary>
		/// Helper struct to store the indices of a single triangle's vertices.
		/// </summary>
		private struct TriangleVertexIndices
		{
			public int I0;
			public int I1;
			public int I2;
		}

		private List<Vector3> triangleVectors;

		[NonSerialized]
		private List<TriangleVertexIndices> triangleVertexIndices;

		public string Name { get; private set; }

		public Matrix[] ModelTransforms { get; set; }

		/// <summary>
		/// Indicates whether this model should have triangle culling enabled
		/// when rendering.
		/// </summary>
		public bool TriangleCulling { get; private set; }

		/// <summary>
		/// Indicates whether this model should be AlphaBlended.
		/// </summary>
		public bool AlphaBlend { get; private set; }

		[NonSerialized]
		private readonly SkinnedModel SkinnedModel;

		[NonSerialized]
		public Animators.SuperModelAnimatorBase ModelAnimator;

		[NonSerialized]
		private Model m_Model;

		/// <summary>
		/// Gets a Model. If the SuperModel was built with a Model, then return
		/// the Model param from the constructor. If the SuperModel was contructed
		/// from a SkinnedModel, return the SkinnedModel property.
		/// </summary>
		/// <exception cref="InvalidOperationException">Neither
		/// ModelAABBTree.Model or ModelAABBTree.SkinnedModel are set, or are
		/// both set to null.</exception>
		public Model Model
		{
			get
			{
				if (this.m_Model != null)
				{
					return this.m_Model;
				}
				if (this.SkinnedModel != null)
				{
					return this.SkinnedModel.Model;
				}
				throw new InvalidOperationException(
					"SuperModel does not contain any non-null model members.");
			}
			private set
			{
				this.m_Model = value;
			}
		}

		[NonSerialized]
		private bool m_NoShadow;

		public bool NoShadow
		{
			get
			{
				return m_NoShadow;
			}
			set
			{
				m_NoShadow = value;
			}
		}

		[NonSerialized]
		private float m_ShadowSize;

		public float ShadowSize
		{
			get
			{
				return m_ShadowSize;
			}
			set
			{
				m_ShadowSize = value;
			}
		}

		[NonSerialized]
		private Vector3 m_ShadowOffset;

		public Vector3 ShadowOffset
		{
			get
			{
				return m_ShadowOffset;
			}
			set
			{
				m_ShadowOffset = value;
			}
		}

		[NonSerialized]
		private bool m_RemoveWhenUnitDies;

		public bool RemoveWhenUnitDies
		{
			get
			{
				return m_RemoveWhenUnitDies;
			}
			set
			{
				m_RemoveWhenUnitDies = value;
			}
		}

		private SuperModel(Model model, string name)
		{
			Name = name;
			triangleVectors = new List<Vector3>();
			triangleVertexIndices = new List<TriangleVertexIndices>();

			ExtractData(model, this.triangleVectors, 
				this.triangleVertexIndices, false);

			TriangleCulling = !Name.Contains("NoCull");
			AlphaBlend = Name.Contains("Blend");
		}

		public SuperModel(string name, Model model)
			: this(model, name)
		{
			Model = model;
		}

		/// <summary>
		/// Builds a SuperModel from a SkinnedModel (for rendering skeletally
		/// animated models).
		/// </summary>
		public SuperModel(string name, SkinnedModel skinnedModel)
			: this(skinnedModel.Model, name)
		{
			SkinnedModel = skinnedModel;
		}

		public Model AsModel()
		{
			if (this.Model != null)
			{
				return this.Model;
			}
			else if (this.SkinnedModel != null)
			{
				return this.SkinnedModel.Model;
			}

			return null;
		}

		public SkinnedModel AsSkinnedModel()
		{
			if (this.SkinnedModel != null && this.SkinnedModel.Model != null)
			{
				return this.SkinnedModel;
			}

			return null;
		}

		/// <summary>
		/// Provides an easy conversion from a SuperModel to its contained
		/// Model.
		/// </summary>
		public static implicit operator Model(SuperModel m)
		{
			return m.Model;
		}

		/// <summary>
		/// Checks if a ray intersects with any triangle in the SuperModel.
		/// </summary>
		public bool ModelRayCollision(Matrix modelWorld, Ray ray)
		{
			var result = false;

			if (Model != null)
			{
				var bonetransforms = new Matrix[Model.Bones.Count];
				Model.CopyAbsoluteBoneTransformsTo(bonetransforms);

				// check if ray is anywhere near
				var modelsphere = new BoundingSphere();
				foreach (ModelMesh mesh in Model.Meshes)
				{
					modelsphere = BoundingSphere.CreateMerged(modelsphere, mesh.BoundingSphere);
				}
				modelsphere = modelsphere.Transform(modelWorld);
				var sphereHit = ray.Intersects(modelsphere);
				if (!sphereHit.HasValue)
					return false;

				if (SkinnedModel != null)
				{
					return true;
				}

				// There's possibly a collision, check all faces (triangles)
				foreach (ModelMesh mesh in Model.Meshes)
				{
					Matrix worldAbsTf = modelWorld;
					Matrix invWorldAbsTf = Matrix.Invert(worldAbsTf);
					// Convert ray to model space
					var raypos = Vector3.Transform(ray.Position, invWorldAbsTf);
					// We don't need to normalize...any computations using this ray -
					// will be in units of "how many times the direction
					// vector does it take to get to destination" instead
					// of units of world space
					var raydir = ray.Position + ray.Direction;
					raydir = Vector3.Transform(raydir, invWorldAbsTf);
					raydir = raydir - raypos;
					var r = new Ray(raypos, raydir);
					// For each face - check for intersection
					foreach (var face in this.triangleVertexIndices)
					{
						var pln = new Plane(
							this.triangleVectors[face.I0],
							this.triangleVectors[face.I1],
							this.triangleVectors[face.I2]);
						float distance = ModelCollider.RayPlaneIntersection(r, pln);
						var maybePoint = r.Position + distance * r.Direction;
						if (ModelCollider
							.PointInsideTriangle(
								this.triangleVectors[face.I0],
								this.triangleVectors[face.I1],
								this.triangleVectors[face.I2],
								maybePoint))
						{
							// There is a face (triangle) that satisfies -
							// Interscts the Ray AND intersection
							// is on the face.
							return true;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Extracts vertex and index data from a model into one consolidated
		/// structure by concatenating all vertex and index information from the
		/// individual ModelMeshParts. The vertex data is extracted from the
		/// associated VertexBuffers, while the index data from the IndexBuffers.
		/// The vectors and indices are collected as output parameters.
		/// </summary>
		/// <param name="mdl">
		/// The Model to extract data from.
		/// </param>
		/// <param name="vtcs">
		/// The vector to output vertices to.
		/// </param>
		/// <param name="idcs">
		/// The vector to output indices to.
		/// </param>
		/// <param name="includeNoncoll">
		/// Whether or not to output triangles that do not collide.
		/// </param>
		private static void ExtractData(Model mdl, List<Vector3> vtcs, 
			List<TriangleVertexIndices> idcs, bool includeNoncoll)
		{
			Matrix parentMatrix = Matrix.Identity;
			foreach (var mesh in mdl.Meshes)
			{
				parentMatrix = SuperModel.GetAbsoluteTransform(mesh.ParentBone);
				SuperModel.ExtractModelMeshData(
					mesh, 
					ref parentMatrix, 
					vtcs,
					idcs,
					"Collision Model",
					includeNoncoll);
			}
		}

		private static Matrix GetAbsoluteTransform(ModelBone bone)
		{
			if (bone == null)
			{
				return Matrix.Identity;
			}
			else
			{
				return bone.Transform * GetAbsoluteTransform(bone.Parent);
			}
		}

		private static void ExtractModelMeshData(ModelMesh mm,
			ref Matrix xform, List<Vector3> vertices, 
			List<TriangleVertexIndices> indices, string name, bool includeNoncoll)
		{
			foreach (ModelMeshPart mmp in mm.MeshParts)
			{
				if (!includeNoncoll)
				{
					var annotation = mmp.Effect.CurrentTechnique.Annotations["collide"];
					if (annotation != null && !annotation.GetValueBoolean())
					{
						Console.WriteLine("Ignoring model mesh part {0}:{1} because it's set to not collide.",
							name,
							mm.Name);
						continue;
					}
				}
				SuperModel.ExtractModelMeshPartData(
					mm,
					mmp,
					ref xform,
					vertices,
					indices,
					name);
			}
		}

		private static void ExtractModelMeshPartData(ModelMesh mm,
			ModelMeshPart mmp, ref Matrix xform,
			List<Vector3> vertices, List<TriangleVertexIndices> indices,
			string name)
		{
			int verticesCount = vertices.Count;
			var verts = new Vector3[mmp.NumVertices];
			mm.VertexBuffer.GetData(
				mmp.StreamOffset + mmp.BaseVertex * mmp.VertexStride,
				verts, 0, mmp.NumVertices, mmp.VertexStride);
			for (int i = 0; i != verts.Length; ++i)
			{
				Vector3.Transform(ref verts[i], ref xform, out verts[i]);
			}
			vertices.AddRange(verts);

			if (mm.IndexBuffer.IndexElementSize != IndexElementSize.SixteenBits)
			{
				throw new Exception(
					string.Format(
						"Model {0} uses 32-bit indices, which are not supported.", name));
			}

			ushort[] indexElements = new ushort[mmp.PrimitiveCount * 3];
			mm.IndexBuffer.GetData(
				mmp.StartIndex * 2, indexElements, 0, mmp.PrimitiveCount * 3);

			var triIdcs = new TriangleVertexIndices[mmp.PrimitiveCount];
			for (int i = 0; i != triIdcs.Length; ++i)
			{
				triIdcs[i].I0 = indexElements[i * 3 + 0] + verticesCount;
				triIdcs[i].I1 = indexElements[i * 3 + 1] + verticesCount;
				triIdcs[i].I2 = indexElements[i * 3 + 2] + verticesCount;
			}
			indices.AddRange(triIdcs);
		}
	}
}
