/*
 * Draws game pieces each frame and lays out where pieces sit on the hex map. Draw and DrawAsDead
 * walk a piece's flavor models and cull each one by a merged bounding sphere against the camera
 * frustum. Each model that survives goes to DrawChit in 2D counter mode, or to DrawSkinnedModel or
 * DrawBasicModel for 3D models, and DrawShadows follows the same path into planar shadow helpers.
 * Three static piece events set IsDirty, so SpreadPiecePositionsForStackingSideBySide redoes its
 * pinwheel layout only after something moved. The textures and PieceChit are static and shared,
 * and LoadContent must run before any chit is drawn. The CalcWorldMatrix methods tilt a piece's
 * world matrix to follow the terrain by sampling heights around it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZalteVan.ViewSpace.Lighting;
using ZalteVan.DORVADEX.Euclid;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XNAnimation;
using XNAnimation.Effects;

namespace ZalteVan.ViewSpace.Drawers
{
	/// <summary>
	/// Draws the Pieces.
	/// </summary>
	[Localizable(false)]
	public class PieceDrawer : DrawerBase
	{
		/// <summary>
		/// Service locator for this instance; the constructor and LoadContent both pull the
		/// ContentManager, the ModelManager and the GraphicsDevice from Game.Services.
		/// </summary>
		private readonly Game Game;
		/// <summary>
		/// Static, so each new PieceDrawer replaces this texture for all instances, and only when a
		/// ContentManager service was found.
		/// </summary>
		private static Texture2D _decalTexture;
		/// <summary>
		/// Overlaid on the chit background by DrawChit when drawUsed is true.
		/// </summary>
		private static Texture2D _pinkStripe;
		/// <summary>
		/// Built by LoadContent and read by DrawChit and DrawChitNoDecals through ChitModel and
		/// GetNumber, so a chit draw before LoadContent dereferences null.
		/// </summary>
		private static PieceChit PieceChit;
		/// <summary>
		/// Opaque black fed to LightColor and AmbientLightColor in the custom-effect branch of
		/// DrawBasicModelShadows.
		/// </summary>
		private readonly Vector4 ShadowColor = new Vector4(0f, 0f, 0f, 1f);
		/// <summary>
		/// Starts true so the first layout pass always runs; the three event handlers set it and
		/// SpreadPiecePositionsForStackingSideBySide clears it.
		/// </summary>
		private bool IsDirty = true;

		/// <summary>
		/// Stores the context, loads the two textures only if a ContentManager is registered, and
		/// subscribes to static events, so the handlers fire for changes on any piece and not just
		/// one.
		/// </summary>
		public PieceDrawer(Game game, ModelSpace.ContextSpace.Context context, GraphicsDevice device)
		{
			Context = context;
			Game = game;

			var content = Game.Services.GetService(typeof(ContentManager)) as ContentManager;
			var modelManager = Game.Services.GetService(typeof(ViewSpace.Models3d.ModelManager));
			if (content != null)
			{
				// The decal is read straight from a file path relative to the working directory
				// through the passed device, while the stripe goes through the content pipeline.
				_decalTexture = (Texture2D)Texture.FromFile(device, "Data\\UnitDecals\\GermanDecal_001.png");
				_pinkStripe = content.Load<Texture2D>("Units\\PinkStripe");
			}
			// All three handlers do the same thing: they mark the stacking layout stale.
			ModelSpace.Pieces.FlyPiece.FinishedFlyingHandlerForAnyPiece += FlyPiece_FinishedFlyingHandlerForAnyPiece;
			ModelSpace.Pieces.Piece.PieceMapPosChangingHandler += Piece_PieceMapPosChangingHandler;
			ModelSpace.Pieces.IPieceCarrier.PieceLoadOrUnloadingHandler += IPieceCarrier_PieceLoadOrUnloadingHandler;
		}

		/// <summary>
		/// Must run after the services are registered and before any 2D counter draw, because it
		/// creates the shared PieceChit that the chit methods read.
		/// </summary>
		public void LoadContent()
		{
			var content = Game.Services.GetService(typeof(ContentManager)) as ContentManager;
			var modelManager = Game.Services.GetService(typeof(ViewSpace.Models3d.ModelManager)) as Models3d.ModelManager;
			var device = Game.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
			PieceChit = new PieceChit(modelManager, content, device);

		}

		/// <summary>
		/// Loading or unloading changes which pieces are carried, and carried pieces are left out
		/// of stack counts, so the layout must be rebuilt.
		/// </summary>
		private void IPieceCarrier_PieceLoadOrUnloadingHandler(ModelSpace.Pieces.Piece carry, ModelSpace.Pieces.Piece carrier)
		{
			IsDirty = true;

		}

		/// <summary>
		/// A piece moving to another map coordinate changes the per-hex counts used by the pinwheel
		/// layout.
		/// </summary>
		void Piece_PieceMapPosChangingHandler(ModelSpace.Pieces.Piece piece)
		{
			IsDirty = true;
		}

		/// <summary>
		/// While a FlyPiece is moving, its piece does not count as stacking; once it lands it
		/// rejoins its hex, so the layout is rebuilt.
		/// </summary>
		void FlyPiece_FinishedFlyingHandlerForAnyPiece()
		{
			IsDirty = true;
		}

		/// <summary>
		/// Select scale based on piece state.
		/// </summary>
		/// <param name="isDead"> </param>
		/// <param name="carrier"></param>
		/// <returns>scale matrix to use for piece state.</returns>
		public static Matrix ScaleMatrixForPiece(bool isDead, ModelSpace.Pieces.IPieceCarrier carrier)
		{
			// Death takes precedence, so a dead piece gets 0.75 in both modes and whether or not
			// it is carried, and carrier is not touched in that case.
			if (isDead)
			{
				return _threeQuarterScale;
			}
			// In 2D counter mode a carried chit shrinks to half size; for example, a passenger
			// counter drawn on its carrier uses a 0.5 scale, while a free counter stays at 1.
			if (ModelSpace.GameOptions.OptionManager.Instance.IsUsing2DCounters())
			{
				if (carrier.IsCarried())
				{
					return _halfScale;
				}
				return Matrix.Identity;
			}
			// not dead, not embarked
			if (!carrier.IsCarried())
			{
				return Matrix.Identity;
			}
			return _nineTenthsScale;
		}

		static readonly Vector4 WhiteLightColor = new Vector4(1f, 1f, 1f, 1.0f);
		/// <summary>
		/// Half-grey light used for dead basic models and, in the custom-effect path, for hidden
		/// pieces.
		/// </summary>
		static readonly Vector4 DeadPieceLightColor = new Vector4(0.5f, 0.5f, 0.5f, 1f);
		static readonly Vector4 PieceAmbientColor = new Vector4(0.6f, 0.6f, 0.6f, 1f);
		/// <summary>
		/// These scale matrices are precomputed once and returned by ScaleMatrixForPiece instead of
		/// being built on every call.
		/// </summary>
		static readonly Matrix _nineTenthsScale = Matrix.CreateScale(.9F);
		static readonly Matrix _threeQuarterScale = Matrix.CreateScale(.75F);
		static readonly Matrix _halfScale = Matrix.CreateScale(.5F);
		/// <summary>
		/// Yellow as a Vector4 for the custom-effect AmbientLightColor parameter; _HighlightColor
		/// below is the same yellow as a Vector3 for skinned-model diffuse.
		/// </summary>
		static readonly Vector4 _HighlightColorVector = new Vector4(1F, 1F, 0F, 1F);
		static Vector3 _HighlightColor = new Vector3(1F, 1F, 0F);


		/// <summary>
		/// Draw the given piece using the fpsCam passed in.
		/// </summary>
		/// <param name="gameTime"> </param>
		/// <param name="fpsCam"></param>
		/// <param name="device">The xbox device in which to draw.</param>
		/// <param name="carrier"> </param>
		/// <param name="hider"> </param>
		/// <param name="animator"> </param>
		/// <param name="wearer"> </param>
		/// <param name="flavorParent">The piece containing the flavor pieces, if any. Or camouflage or sponson piece etc.</param>
		/// <param name="flyPiece"> </param>
		/// <param name="worldMatrix"> position and orientation transform</param>
		/// <param name="pieceDrawOptions"> </param>
		/// <param name="flavorPieceList"></param>
		/// <param name="skyLightDirection"> </param>
		/// <param name="drawHighlighted"> </param>
		/// <param name="chitNumbers"></param>
		/// <param name="drawUsed"></param>
		public static void Draw(GameTime gameTime, ViewSpace.Cameras.QuakeCamera fpsCam, GraphicsDevice device, ModelSpace.Pieces.IPieceCarrier carrier, ModelSpace.Pieces.IPieceHider hider, ViewSpace.Models3d.Animators.IPieceAnimator animator, ModelSpace.Pieces.IPieceDecalWearer wearer, ModelSpace.Pieces.IFlavorPieceParent flavorParent, ModelSpace.Pieces.FlyPiece flyPiece, Matrix worldMatrix, PieceDrawOptions pieceDrawOptions, IEnumerable<ModelSpace.Pieces.FlavorModel> flavorPieceList, Vector3 skyLightDirection, bool drawHighlighted, ChitNumbers chitNumbers, bool drawUsed)
		{
			// While the piece is in flight, its interpolated flight matrix replaces the
			// map-position matrix, so culling and drawing follow the flight path.
			var useWorldMatrix = flyPiece.IsMoving ? flyPiece.WorldMatrix : worldMatrix;

			useWorldMatrix = flyPiece.IsMoving ? flyPiece.WorldMatrix : worldMatrix;
			// Standard alpha blending is set up front on every call, because DrawBasicModel
			// switches to alpha testing for decal meshes and leaves that state behind.
			device.RenderState.AlphaBlendEnable = true;
			device.RenderState.AlphaTestEnable = false;
			device.RenderState.SourceBlend = Blend.SourceAlpha;
			device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

			// A null flavor list draws nothing and updates no frustum flags.
			if (flavorPieceList != null)
			{
				foreach (ModelSpace.Pieces.FlavorModel flavor in flavorPieceList)
				{
					// Skipped flavors are flagged as out of frustum, so WasInCameraFrustumLastDraw
					// means actually drawn, not merely positioned on screen.
					if (!flavor.Visible || flavor.InvisibleDead)
					{
						flavor.WasInCameraFrustumLastDraw = false;
						continue;
					}
					// Whenever the model has an animator, its DeadWorldMatrix is used even for a
					// live piece; the piece matrix is the fallback only when ModelAnimator is
					// null.
					Matrix parentMatrixForAnimation = flavor.SuperModel.ModelAnimator?.DeadWorldMatrix ?? useWorldMatrix; // adjust matrix so dead units are flat on the ground
					var flavorMatrix = flavor.ParentMatrix;
					// Draw always passes isDead false, so the scale depends only on the counter
					// mode and on whether the piece is carried.
					var scaleMatrix = ScaleMatrixForPiece(false, carrier);
					// Merging starts from a default sphere at the origin with zero radius, so the
					// merged bounds always take in the model's local origin as well as every mesh
					// sphere.
					BoundingSphere sphere = new BoundingSphere();
					foreach (ModelMesh modelMesh in flavor.SuperModel.Model.Meshes)
					{
						sphere = BoundingSphere.CreateMerged(sphere, modelMesh.BoundingSphere);
					}

					// With XNA row-vector matrices, the sphere is scaled first, then offset by the
					// flavor's position on its parent, then placed by the parent's world matrix,
					// which is the same order the draw helpers use for World.
					sphere = sphere.Transform(scaleMatrix * flavorMatrix * parentMatrixForAnimation);
					// Partial overlap counts as visible; only a sphere fully outside the frustum
					// is culled.
					if (fpsCam.BoundingFrustum.Contains(sphere) != ContainmentType.Disjoint)
					{
						// In 2D mode the chit is drawn for the first visible, in-frustum flavor
						// and the method returns, so later flavors in the list keep whatever
						// WasInCameraFrustumLastDraw they had.
						if (ModelSpace.GameOptions.OptionManager.Instance.IsUsing2DCounters())
						{
							DrawChit(device, (Model)flavor.SuperModel, hider, animator, wearer, flavorParent, pieceDrawOptions, parentMatrixForAnimation, scaleMatrix, flavorMatrix, fpsCam, skyLightDirection, gameTime, false, drawHighlighted, chitNumbers, drawUsed);
							flavor.WasInCameraFrustumLastDraw = true;
							return;
						}
						else
						{
							// A non-null skinned view sends the model down the
							// animation-controller path; otherwise it is drawn as a plain Model
							// with named bones posed by hand.
							var asSkinnedModel = flavor.SuperModel.AsSkinnedModel();
							if (asSkinnedModel != null)
							{
								DrawSkinnedModel(asSkinnedModel, flavor.SuperModel.ModelAnimator, hider, pieceDrawOptions, parentMatrixForAnimation, scaleMatrix, flavorMatrix, fpsCam, skyLightDirection, drawHighlighted);
							}
							else
							{
								DrawBasicModel(device, (Model)flavor.SuperModel, hider, animator, wearer, flavorParent, pieceDrawOptions, parentMatrixForAnimation, scaleMatrix, flavorMatrix, fpsCam, skyLightDirection, gameTime, false, drawHighlighted);
							}
						}
						flavor.WasInCameraFrustumLastDraw = true;
					}
					else
					{
						flavor.WasInCameraFrustumLastDraw = false;
					}
				}
			}
		}

		/// <summary>
		/// Simple draw just the main shape without any options.
		/// </summary>
		/// <param name="gameTime"> </param>
		/// <param name="fpsCam"></param>
		/// <param name="device">The xbox device in which to draw.</param>
		/// <param name="carrier"> </param>
		/// <param name="hider"> </param>
		/// <param name="animator"> </param>
		/// <param name="wearer"> </param>
		/// <param name="flavorParent"></param>
		/// <param name="flyPiece"> </param>
		/// <param name="worldMatrix"> position and orientation transform</param>
		/// <param name="pieceDrawOptions"> </param>
		/// <param name="flavorPieceList"></param>
		/// <param name="skyLightDirection"> </param>
		public static void DrawAsDead(GameTime gameTime, ViewSpace.Cameras.QuakeCamera fpsCam, GraphicsDevice device, ModelSpace.Pieces.IPieceCarrier carrier, ModelSpace.Pieces.IPieceHider hider, ViewSpace.Models3d.Animators.IPieceAnimator animator, ModelSpace.Pieces.IPieceDecalWearer wearer, ModelSpace.Pieces.IFlavorPieceParent flavorParent, ModelSpace.Pieces.FlyPiece flyPiece, Matrix worldMatrix, PieceDrawOptions pieceDrawOptions, IEnumerable<ModelSpace.Pieces.FlavorModel> flavorPieceList, Vector3 skyLightDirection)
		{
			// Mirrors Draw with death forced on: a 0.75 scale, no highlight, no chit mode, and
			// drawAsDead true for basic models so the turret and barrel take their slumped pose.
			var useWorldMatrix = flyPiece.IsMoving ? flyPiece.WorldMatrix : worldMatrix;

			useWorldMatrix = flyPiece.IsMoving ? flyPiece.WorldMatrix : worldMatrix;
			device.RenderState.AlphaBlendEnable = true;
			device.RenderState.AlphaTestEnable = false;
			device.RenderState.SourceBlend = Blend.SourceAlpha;
			device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

			if (flavorPieceList != null)
			{
				foreach (ModelSpace.Pieces.FlavorModel flavor in flavorPieceList)
				{
					if (!flavor.Visible || flavor.InvisibleDead)
					{
						flavor.WasInCameraFrustumLastDraw = false;
						continue;
					}
					var flavorMatrix = flavor.ParentMatrix;
					// Always the three-quarter scale, whatever the carrier state or the counter
					// mode.
					var scaleMatrix = ScaleMatrixForPiece(true, carrier);
					Matrix parentMatrixForAnimation = flavor.SuperModel.ModelAnimator?.DeadWorldMatrix ?? useWorldMatrix; // adjust matrix so dead units are flat on the ground
					BoundingSphere sphere = new BoundingSphere();
					foreach (ModelMesh modelMesh in flavor.SuperModel.Model.Meshes)
					{
						sphere = BoundingSphere.CreateMerged(sphere, modelMesh.BoundingSphere);
					}

					sphere = sphere.Transform(scaleMatrix * flavorMatrix * parentMatrixForAnimation);
					if (fpsCam.BoundingFrustum.Contains(sphere) != ContainmentType.Disjoint)
					{
						var asSkinnedModel = flavor.SuperModel.AsSkinnedModel();
						if (asSkinnedModel != null)
						{
							// The skinned path has no death flag, so for skinned models only the
							// smaller scale and the animator's DeadWorldMatrix show that the piece
							// is dead.
							DrawSkinnedModel(asSkinnedModel, flavor.SuperModel.ModelAnimator, hider, pieceDrawOptions, parentMatrixForAnimation, scaleMatrix, flavorMatrix, fpsCam, skyLightDirection, false);
						}
						else
						{
							// drawAsDead true makes DrawBasicModel tilt the turret and barrel to
							// fixed angles and use the dimmer dead lighting.
							DrawBasicModel(device, (Model)flavor.SuperModel, hider, animator, wearer, flavorParent, pieceDrawOptions, parentMatrixForAnimation, scaleMatrix, flavorMatrix, fpsCam, skyLightDirection, gameTime, true, false);
						}

						flavor.WasInCameraFrustumLastDraw = true;
					}
					else
					{
						flavor.WasInCameraFrustumLastDraw = false;
					}
				}
			}
		}


		/// <summary>
		/// An instance method because both shadow helpers read the terrain through Context. Unlike
		/// Draw, it does not test Visible or InvisibleDead, and it places shadows from the piece or
		/// flight matrix rather than the animator's DeadWorldMatrix.
		/// </summary>
		public void DrawShadows(GameTime gameTime, ViewSpace.Cameras.QuakeCamera fpsCam, GraphicsDevice device, ModelSpace.Pieces.IPieceCarrier carrier, ModelSpace.Pieces.IPieceHider hider, ModelSpace.Pieces.FlyPiece flyPiece, Matrix worldMatrix, IEnumerable<ModelSpace.Pieces.FlavorModel> flavorPieceList, Vector3 skyLightDirection, ModelSpace.Map.TerrainStuff.Terrain.ShadowCaster shadowCaster)
		{
			var useWorldMatrix = flyPiece.IsMoving ? flyPiece.WorldMatrix : worldMatrix;

			// Only blending is switched on here; the blend factors are whatever an earlier draw
			// left set.
			device.RenderState.AlphaBlendEnable = true;

			if (flavorPieceList != null)
			{
				foreach (ModelSpace.Pieces.FlavorModel flavor in flavorPieceList)
				{
					var flavorMatrix = flavor.ParentMatrix;
					var scaleMatrix = ScaleMatrixForPiece(false, carrier);
					BoundingSphere sphere = new BoundingSphere();
					foreach (ModelMesh modelMesh in flavor.SuperModel.Model.Meshes)
					{
						sphere = BoundingSphere.CreateMerged(sphere, modelMesh.BoundingSphere);
					}

					// Culling uses the same composition as the shadow helpers, with the
					// un-flattened piece matrix as the outermost transform.
					sphere = sphere.Transform(scaleMatrix * flavorMatrix * useWorldMatrix);
					if (fpsCam.BoundingFrustum.Contains(sphere) != ContainmentType.Disjoint)
					{
						var asSkinnedModel = flavor.SuperModel.AsSkinnedModel();
						if (asSkinnedModel != null)
						{
							// The argument order here is projection first, then view, matching
							// DrawSkinnedModelShadows' signature rather than fpsCam's property
							// order.
							DrawSkinnedModelShadows(shadowCaster, asSkinnedModel, flavor.SuperModel.ModelAnimator, fpsCam.ProjectionMatrix, fpsCam.ViewMatrix, useWorldMatrix, scaleMatrix, flavorMatrix);
						}
						else
						{
							DrawBasicModelShadows(shadowCaster, (Model)flavor.SuperModel, hider, useWorldMatrix, scaleMatrix, flavorMatrix, fpsCam, skyLightDirection);
						}
					}
				}
			}
		}

		/// <summary>
		/// Projects the model flat onto a plane at the terrain height under the piece, along the
		/// shadow caster's light direction, and draws it as a dark translucent silhouette.
		/// </summary>
		private void DrawBasicModelShadows(ModelSpace.Map.TerrainStuff.Terrain.ShadowCaster shadowCaster, Model model, ModelSpace.Pieces.IPieceHider hider, Matrix worldMatrix, Matrix smallerWorldMatrix, Matrix flavMatrix, ViewSpace.Cameras.QuakeCamera fpsCam, Vector3 skyLightDirection)
		{
			Matrix[] modelTransforms = new Matrix[model.Bones.Count];
			// Absolute bone transforms place each mesh within the model; only the custom-effect
			// branch below applies them.
			model.CopyAbsoluteBoneTransformsTo(modelTransforms);
			// Sampled once at the piece's world X and Z, so the whole shadow lies on a single
			// height even on a slope.
			float height = Context.GameScene.Terrain.GetExactHeightAtOrJustUnderWater(worldMatrix.Translation.X, worldMatrix.Translation.Z);
			// go the other way.
			var upDir = -worldMatrix.Up;
			// XNA planes satisfy normal·p + d = 0; for an upright piece the normal is (0,-1,0), so
			// with a terrain height of 5 the plane is -y + 5 = 0, that is y = 5.
			var plane = new Plane(upDir, height);

			// CreateShadow flattens any geometry onto that plane along the light direction.
			Matrix shadowMatrix = Matrix.CreateShadow(shadowCaster.shadowLightDir, plane);
			var myWorldMatrix = worldMatrix * shadowMatrix;
			// The projected X and Z are kept, but the Y translation is put back to the piece's own
			// height instead of the one the projection produced.
			myWorldMatrix.Translation = new Vector3(myWorldMatrix.Translation.X, worldMatrix.Translation.Y, myWorldMatrix.Translation.Z);
			foreach (ModelMesh mesh in model.Meshes)
			{
				foreach (Effect effect in mesh.Effects)
				{
					// An exact type match, so classes derived from BasicEffect go to the
					// named-parameter branch.
					if (effect.GetType() == typeof(BasicEffect))
					{
						BasicEffect e = effect as BasicEffect;
						if (e == null)
						{
							return;
						}
						// Black ambient light, no directional lights and half alpha give a flat,
						// see-through dark shape; this branch sets World without the mesh's bone
						// transform.
						e.AmbientLightColor = Vector3.Zero;
						e.Alpha = 0.5F;
						e.DirectionalLight0.Enabled = false;
						e.DirectionalLight1.Enabled = false;
						e.DirectionalLight2.Enabled = false;
						e.View = fpsCam.ViewMatrix;
						e.Projection = fpsCam.ProjectionMatrix;
						e.World = myWorldMatrix;
					}
					else
					{
						// Custom effects must expose every parameter name used here; there is no
						// null check as there is for LightPosition in DrawBasicEffect.
						effect.Parameters["LightColor"].SetValue(ShadowColor);
						effect.Parameters["AmbientLightColor"].SetValue(ShadowColor);
						effect.Parameters["Shininess"].SetValue(0f);
						effect.Parameters["SpecularPower"].SetValue(0f);
						effect.Parameters["View"].SetValue(fpsCam.ViewMatrix);
						effect.Parameters["Projection"].SetValue(fpsCam.ProjectionMatrix);
						effect.Parameters["World"].SetValue(modelTransforms[mesh.ParentBone.Index] * myWorldMatrix);
					}
				}
				mesh.Draw();
			}
		}


		/// <summary>
		/// Poses the named turret, barrel and hatch bones from the animator or a fixed dead pose,
		/// then sets lighting, alpha, transforms and any decal texture on each mesh effect before
		/// drawing it.
		/// </summary>
		static void DrawBasicModel(GraphicsDevice device, Model model, ModelSpace.Pieces.IPieceHider hider, ViewSpace.Models3d.Animators.IPieceAnimator animator, ModelSpace.Pieces.IPieceDecalWearer wearer, ModelSpace.Pieces.IFlavorPieceParent flavorParent, PieceDrawOptions pieceDrawOptions,
													Matrix worldMatrix, Matrix smallerWorldMatrix, Matrix flavMatrix, ViewSpace.Cameras.QuakeCamera fpsCam, Vector3 skyLightDirection, GameTime gameTime, bool drawAsDead, bool drawHighlighted)
		{
			// An 80% grey used only as the BasicEffect ambient light.
			var lightColor = new Vector4(.8f);
			// These stay at identity, so multiplying by them changes nothing; the actual poses are
			// written into model.Bones[i].Transform, which rewrites the Model object itself and
			// persists until the next call.
			Matrix[] boneTransforms = new Matrix[model.Bones.Count];
			for (int i = 0; i < model.Bones.Count; i++)
			{
				boneTransforms[i] = Matrix.Identity;
			}
			for (int i = 0; i < model.Bones.Count; i++)
			{
				// For each posed bone, its existing translation is kept and only its rotation is
				// replaced, so the part turns in place on its mount point.
				if (model.Bones[i].Name == "Turret")
				{
					// theta is the angle of rotation for aiming the gun
					var trans = model.Bones[i].Transform.Translation;
					// Dead turrets are knocked askew by a fixed π/8, that is 22.5°, about Z, and
					// flavorParent must be non-null so attached flavor pieces can follow the new
					// turret pose.
					if (drawAsDead)
					{
						model.Bones[i].Transform = (Matrix.CreateRotationZ(MathHelper.Pi / 8f) *
													Matrix.CreateTranslation(trans));
						flavorParent.UpdateFlavorPiecesForTurretMove();
					}
					else
					{
						// With no animator the turret rests at zero rotation.
						float theta = 0;
						if (animator != null)
						{
							// The turret's angle is made relative to the hull by subtracting the
							// piece's Y Euler angle, plus a half turn; for a turret angle of 1.0
							// and a yaw of 0.4, theta = 0.6 + π ≈ 3.74 rad.
							var angle = AngleCalculator.MatrixToEulerAngleVector3(worldMatrix);
							theta = animator.GetTurretAngle() - angle.Y + MathHelper.Pi;
						}
						model.Bones[i].Transform = (Matrix.CreateRotationY(theta) * Matrix.CreateTranslation(trans));
						flavorParent.UpdateFlavorPiecesForTurretMove();
					}
				}
				else if (model.Bones[i].Name == "Barrel")
				{
					// theta is the angle of rotation for aiming the gun
					var trans = model.Bones[i].Transform.Translation;

					// Dead barrels droop by a fixed π/4, that is 45°, about X, and this needs no
					// flavor update.
					if (drawAsDead)
					{
						model.Bones[i].Transform = (Matrix.CreateRotationX(MathHelper.PiOver4) *
													Matrix.CreateTranslation(trans));
					}
					else
					{
						float theta = 0;
						if (animator != null)
						{
							// The animator's barrel angle is negated before it is used as the X
							// rotation.
							theta = -animator.GetBarrelAngle();
						}
						model.Bones[i].Transform = (Matrix.CreateRotationX(theta) * Matrix.CreateTranslation(trans));
					}
				}
				else if (model.Bones[i].Name == "Hatch" || model.Bones[i].Name == "Hatch_Front" || model.Bones[i].Name == "Hatch_Back")
				{  // Tank hatches are named Hatch for the big square opening, Hatch_Front and Hatch_Back for openings on the side.
					// theta is the angle of rotation for opening the hatch
					var trans = model.Bones[i].Transform.Translation;
					// Open hatches flip a full half-turn (π) about X; closed ones, or those with
					// no animator, stay at 0.
					var theta = animator != null && animator.IsTankHatchOpen() ? (float)Math.PI : 0;
					model.Bones[i].Transform = (Matrix.CreateRotationX(theta) *
												Matrix.CreateTranslation(trans));
				}
				else if (model.Bones[i].Name == "Hatch_A" || model.Bones[i].Name == "Hatch_L") // Tank panel aft/left
				{
					// theta is the angle of rotation for opening the hatch
					var trans = model.Bones[i].Transform.Translation;
					// Side panels rotate 0.55π, about 99°, about Z when open; this pair uses the
					// negative angle and the fore/right pair below the positive one, so the two
					// swing in opposite directions.
					var theta = animator != null && animator.IsTankHatchOpen() ? -(float)Math.PI * 0.55f : 0;
					// This one is aft
					model.Bones[i].Transform = (Matrix.CreateRotationZ(theta) *
												Matrix.CreateTranslation(trans));
				}
				else if (model.Bones[i].Name == "Hatch_B" || model.Bones[i].Name == "Hatch_R") // Tank panel fore/right
				{
					// theta is the angle of rotation for opening the hatch
					var trans = model.Bones[i].Transform.Translation;
					var theta = animator != null && animator.IsTankHatchOpen() ? (float)Math.PI * 0.55f : 0;
					// This one is forward
					model.Bones[i].Transform = (Matrix.CreateRotationZ(theta) *
												Matrix.CreateTranslation(trans));
				}
			}

			// Absolute transforms are rebuilt after posing so child meshes of the turret and
			// barrel inherit the new rotations.
			Matrix[] modelTransforms = new Matrix[model.Bones.Count];
			model.CopyAbsoluteBoneTransformsTo(modelTransforms);

			// Dead pieces get half-grey light and half the usual unit ambient; the living take
			// white light and the full ambient from LightManager.
			var lightColor2 = drawAsDead ? DeadPieceLightColor : WhiteLightColor;
			var ambientColor = drawAsDead ? LightManager.Instance.LightData.UnitAmbientColor / 2 : LightManager.Instance.LightData.UnitAmbientColor;
			var shininess = LightManager.Instance.LightData.UnitShininess;
			var specularPower = LightManager.Instance.LightData.UnitSpecularPower;

			foreach (ModelMesh modelMesh in model.Meshes)
			{
				foreach (Effect effect in modelMesh.Effects)
				{
					// An exact type match; any derived or custom effect is driven through named
					// parameters instead.
					if (effect.GetType() == typeof(BasicEffect))
					{
						var basicEffect = effect as BasicEffect;
						basicEffect.Alpha = GetDrawAlpha(pieceDrawOptions.InvalidSelection, hider);
						basicEffect.EnableDefaultLighting();
						basicEffect.AmbientLightColor = lightColor.ToVector3();
						basicEffect.DiffuseColor = new Vector3(1f, 1f, 1f);
						// World is bone absolute, then identity pose, then piece scale, then
						// flavor offset, then the piece's world placement.
						basicEffect.World = modelTransforms[modelMesh.ParentBone.Index] * boneTransforms[modelMesh.ParentBone.Index] * smallerWorldMatrix *
											flavMatrix * worldMatrix;
						basicEffect.View = fpsCam.ViewMatrix;
						basicEffect.Projection = fpsCam.ProjectionMatrix;
					}
					else
					{
						var matrix = modelTransforms[modelMesh.ParentBone.Index];
						effect.Parameters["xAlpha"].SetValue(GetDrawAlpha(pieceDrawOptions.InvalidSelection, hider));
						// Highlight wins over hidden, and hidden wins over normal; highlight sets
						// only AmbientLightColor and leaves LightColor at whatever this effect
						// last received.
						if (drawHighlighted)
						{
							effect.Parameters["AmbientLightColor"].SetValue(_HighlightColorVector);
						}
						else if (hider.Hidden)
						{
							effect.Parameters["LightColor"].SetValue(DeadPieceLightColor);
							effect.Parameters["AmbientLightColor"].SetValue(DeadPieceLightColor);
						}
						else
						{
							effect.Parameters["LightColor"].SetValue(lightColor2);
							effect.Parameters["AmbientLightColor"].SetValue(ambientColor);
						}
						effect.Parameters["Shininess"].SetValue(shininess);
						effect.Parameters["SpecularPower"].SetValue(specularPower);
						effect.Parameters["World"].SetValue(matrix);
						effect.Parameters["View"].SetValue(fpsCam.ViewMatrix);
						effect.Parameters["Projection"].SetValue(fpsCam.ProjectionMatrix);

						// The second light is the sky light direction turned about Y by
						// Light2AngleDegrees.
						var sundir = Vector3.Transform(skyLightDirection, Matrix.CreateRotationY(0 + MathHelper.ToRadians(LightManager.Instance.LightData.Light2AngleDegrees)));
						// Point lights sit 1000 units back along each direction; a sky light
						// pointing (0,-1,0) yields a LightPosition of (0,1000,0).
						effect.Parameters["LightPosition"].SetValue(-skyLightDirection * 1000);
						effect.Parameters["LightPosition2"].SetValue(-sundir * 1000);

						// Sets World again, with the pose and scale chain; this replaces the bare
						// bone transform assigned above.
						effect.Parameters["World"].SetValue(boneTransforms[modelMesh.ParentBone.Index] * modelTransforms[modelMesh.ParentBone.Index] * smallerWorldMatrix * flavMatrix * worldMatrix);
						effect.Parameters["View"].SetValue(fpsCam.ViewMatrix);
						effect.Parameters["Projection"].SetValue(fpsCam.ProjectionMatrix);
					}
					// Three mesh names are mapped to other decal keys before the wearer is asked;
					// every other name is looked up as it is.
					var name = modelMesh.Name;
					if (name == "TankBody1")
					{
						name = "BDecalFront";
					}
					if (name == "frontDecal:BDecalTop")
					{
						name = "BDecalTop";
					}
					if (name == "TDecaLeft")
					{
						name = "TDecalLeft";
					}
					// With no wearer, every mesh takes the plain, non-decal branch.
					var decal = wearer != null ? wearer.GetDecal(name) : null;
					if (decal != null)
					{
						// Decal meshes switch from blending to alpha testing against 128 with
						// blending off, so their cut-out edges do not blend.
						effect.Parameters["Texture"].SetValue(decal);
						effect.Parameters["xAlpha"].SetValue(0);
						effect.Parameters["Shininess"].SetValue(.01f);
						effect.Parameters["SpecularPower"].SetValue(1f);
						device.RenderState.AlphaBlendEnable = false;
						device.RenderState.AlphaTestEnable = true;
						device.RenderState.ReferenceAlpha = 128;
						device.RenderState.SourceBlend = Blend.SourceAlpha;
						device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
					}
					else
					{
						// These overwrite the locals read from LightManager, so every custom
						// effect handled after the first non-decal mesh in this call uses 4.8 and
						// 48 instead.
						shininess = 4.8f;
						specularPower = 48f;
						// The blend state is restored here because a preceding decal mesh in this
						// call may have turned blending off.
						device.RenderState.AlphaBlendEnable = true;
						device.RenderState.AlphaTestEnable = false;
						device.RenderState.SourceBlend = Blend.SourceAlpha;
						device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
					}
				}
				// The mesh is drawn only after every one of its effects has been configured,
				// because all of them render in this call.
				modelMesh.Draw();
			}
		}

		/// <summary>
		/// Flattens a skinned model into a black shadow lying just above the terrain under the
		/// piece, using the animator's current skinned bones so the shadow follows the animation.
		/// </summary>
		private void DrawSkinnedModelShadows(ModelSpace.Map.TerrainStuff.Terrain.ShadowCaster shadowCaster, SkinnedModel skinnedModel, ViewSpace.Models3d.Animators.SuperModelAnimatorBase animator, Matrix projection, Matrix view, Matrix worldMatrix, Matrix smallerWorldMatrix, Matrix flavMatrix)
		{
			var matrix = smallerWorldMatrix * flavMatrix * worldMatrix;
			// A horizontal plane at the piece's own height: with normal (0,-1,0) the plane is y =
			// matrix.Translation.Y.
			Plane plane = new Plane(-Vector3.Up, matrix.Translation.Y);
			Matrix shadowMatrix = Matrix.CreateShadow(shadowCaster.shadowLightDir, plane) * Matrix.CreateTranslation(0, .01f, 0);
			var correctTranslation = matrix.Translation;
			// Both translations are cleared so the projection affects only orientation and shape;
			// the piece position is added back per effect below.
			shadowMatrix.Translation = Vector3.Zero;
			matrix.Translation = Vector3.Zero;
			foreach (var mesh in skinnedModel.Model.Meshes)
			{
				foreach (var effect in mesh.Effects)
				{
					var e = (SkinnedModelBasicEffect)effect;
					e.View = view;
					e.Projection = projection;
					var mat = matrix * shadowMatrix;
					mat.Translation = correctTranslation;
					e.World = mat;
					// The shadow is then snapped to 0.01 above the terrain: a piece at Y 12 over
					// ground at 10 gets floor 10.01 and a shift of -1.99.
					var floor = Context.GameScene.Terrain.GetExactHeightAtOrJustUnderWater(e.World.Translation.X, e.World.Translation.Z) + 0.01f;
					var translation = floor - e.World.Translation.Y;
					e.World *= Matrix.CreateTranslation(0, translation, 0);
					// animator must be non-null here, because the skinned bones come from its
					// AnimationController.
					e.Bones = animator.AnimationController.SkinnedBoneTransforms;
					// Zero diffuse, specular and ambient with lighting off renders the silhouette
					// solid black.
					e.Material.DiffuseColor = Vector3.Zero;
					e.Material.SpecularColor = Vector3.Zero;
					e.Material.SpecularPower = 0;
					e.AmbientLightColor = Vector3.Zero;
					e.LightEnabled = false;
					e.EnabledLights = EnabledLights.None;

				}

				mesh.Draw();
			}
		}

		/// <summary>
		/// Draw this model as a skinned one.
		/// </summary>
		/// <param name="skinnedModel"></param>
		/// <param name="animator"></param>
		/// <param name="hider"> </param>
		/// <param name="pieceDrawOptions"></param>
		/// <param name="worldMatrix"></param>
		/// <param name="smallerWorldMatrix">a world matrix for scaling the pieces</param>
		/// <param name="flavMatrix"> </param>
		/// <param name="fpsCam"></param>
		/// <param name="skyLightDirection"> </param>
		/// <param name="drawHighlighted"> </param>
		static void DrawSkinnedModel(SkinnedModel skinnedModel, ViewSpace.Models3d.Animators.SuperModelAnimatorBase animator, ModelSpace.Pieces.IPieceHider hider, PieceDrawOptions pieceDrawOptions, Matrix worldMatrix, Matrix smallerWorldMatrix, Matrix flavMatrix, ViewSpace.Cameras.QuakeCamera fpsCam, Vector3 skyLightDirection, bool drawHighlighted)
		{
			// The same rotated second-light direction as in DrawBasicModel; both lights are placed
			// 150 units out below.
			var sundir = Vector3.Transform(skyLightDirection, Matrix.CreateRotationY(0 + MathHelper.ToRadians(LightManager.Instance.LightData.Light2AngleDegrees)));
			var ambientColor = LightManager.Instance.LightData.SkinUnitAmbient;
			foreach (var mesh in skinnedModel.Model.Meshes)
			{
				foreach (var effect in mesh.Effects)
				{
					var e = (SkinnedModelBasicEffect)effect;
					e.View = fpsCam.ViewMatrix;
					e.Projection = fpsCam.ProjectionMatrix;
					// The same scale, then flavor, then parent composition used for culling; the
					// skinning bones supply the pose.
					e.World = smallerWorldMatrix * flavMatrix * worldMatrix;
					e.Bones = animator.AnimationController.SkinnedBoneTransforms;
					e.NormalMapEnabled = true;
					e.SpecularMapEnabled = true;

					e.Material.DiffuseColor = new Microsoft.Xna.Framework.Vector3(1);
					e.Material.SpecularColor = ViewSpace.Lighting.LightManager.Instance.LightData.SkinUnitSpecularColor;
					e.Material.SpecularPower = ViewSpace.Lighting.LightManager.Instance.LightData.SkinUnitSpecularPower;
					// Highlight changes only the diffuse colour to yellow, leaving the ambient and
					// point-light colours as this effect last had them.
					if (drawHighlighted)
					{
						e.Material.DiffuseColor = _HighlightColor;
					}
					else if (hider.Hidden)
					{
						// Hidden pieces get a quarter of the ambient and quarter-strength point
						// lights, so they look dim but are still drawn.
						e.AmbientLightColor = ambientColor / 4;
						e.PointLights[0].Color = new Microsoft.Xna.Framework.Vector3(.25F);
						e.PointLights[1].Color = new Microsoft.Xna.Framework.Vector3(.25F);
					}
					else
					{
						e.AmbientLightColor = ambientColor;
						e.PointLights[0].Color = new Microsoft.Xna.Framework.Vector3(1);
						e.PointLights[1].Color = new Microsoft.Xna.Framework.Vector3(1);
					}
					e.LightEnabled = true;
					e.EnabledLights = EnabledLights.First;

					e.PointLights[0].Position = (-skyLightDirection) * 150;
					e.PointLights[1].Position = -sundir * 150;
				}

				mesh.Draw();
			}


		}

		/// <summary>
		/// First pass, draw the main shape in semi-transparent.
		/// </summary>
		/// <param name="model"></param>
		/// <param name="modelTransforms"></param>
		/// <param name="fpsCam"></param>
		/// <param name="useWorldMatrix"></param>
		/// <param name="carrier"></param>
		/// <param name="invalidSelection"> </param>
		/// <param name="hider"> </param>
		/// <param name="emissive"> </param>
		void DrawBasicEffect(Model model, Matrix[] modelTransforms, ViewSpace.Cameras.QuakeCamera fpsCam, Matrix useWorldMatrix, ModelSpace.Pieces.IPieceCarrier carrier, bool invalidSelection, ModelSpace.Pieces.IPieceHider hider, Vector3 emissive)
		{
			var boneTransOffsets = carrier.IsCarried() ? Matrix.CreateScale(.6f) : Matrix.Identity;
			foreach (ModelMesh modelMesh in model.Meshes)
			{
				foreach (Effect effect in modelMesh.Effects)
				{
					if (effect.GetType() == typeof(BasicEffect))
					{
						var basicEffect = effect as BasicEffect;
						basicEffect.Alpha = GetDrawAlpha(invalidSelection, hider);
						basicEffect.EnableDefaultLighting();
						basicEffect.EmissiveColor = emissive;
						basicEffect.DiffuseColor = new Vector3(1f, 1f, 1f);
						basicEffect.World = modelTransforms[modelMesh.ParentBone.Index] * boneTransOffsets * useWorldMatrix;
						basicEffect.View = fpsCam.ViewMatrix;
						basicEffect.Projection = fpsCam.ProjectionMatrix;
					}
					else
					{
						var mat = modelTransforms[modelMesh.ParentBone.Index] * boneTransOffsets * useWorldMatrix;
						effect.Parameters["World"].SetValue(mat);
						effect.Parameters["View"].SetValue(fpsCam.ViewMatrix);
						effect.Parameters["Projection"].SetValue(fpsCam.ProjectionMatrix);

						// Some effects lack the LightPosition parameter.
						var lightPosition = effect.Parameters["LightPosition"];
						if (lightPosition != null)
						{
							lightPosition.SetValue(Context.GameScene.Scenario.SkyLightPosition);
						}
					}
				}
				modelMesh.Draw();
			}
		}

		/// <summary>
		/// Second pass too, draw in opaque color so there are two layers on the selected peice.
		/// </summary>
		/// <param name="model"></param>
		/// <param name="device"> </param>
		/// <param name="modelTransforms"></param>
		/// <param name="fpsCam"></param>
		/// <param name="useWorldMatrix"></param>
		/// <param name="carrier"></param>
		/// <param name="invalidSelection"> </param>
		/// <param name="hider"> </param>
		/// <param name="emissive"> </param>
		static void DrawSelected(Model model, GraphicsDevice device, Matrix[] modelTransforms, ViewSpace.Cameras.QuakeCamera fpsCam, Matrix useWorldMatrix, ModelSpace.Pieces.IPieceCarrier carrier, bool invalidSelection, ModelSpace.Pieces.IPieceHider hider, Vector3 emissive)
		{
			// The halo pass scales by 1.4 before the world matrix, and it ignores the carried
			// scale, so even a carried piece's halo is 1.4 times its full size.
			var boneTransOffsets = Matrix.CreateScale(1.4f) * useWorldMatrix;
			var boneTransOffsets2 = carrier.IsCarried() ? Matrix.CreateScale(.6f) : Matrix.Identity;
			// Depth writes are off for the faint, untextured white halo so it does not block the
			// textured model drawn on top in the second pass.
			device.RenderState.DepthBufferWriteEnable = false;

			foreach (ModelMesh modelMesh in model.Meshes)
			{
				// The foreach casts each effect to BasicEffect, so a mesh with any other effect
				// type throws an InvalidCastException.
				foreach (BasicEffect basicEffect in modelMesh.Effects)
				{
					basicEffect.Alpha = 0.2f;
					basicEffect.TextureEnabled = false;

					basicEffect.EmissiveColor = new Vector3(1f, 1f, 1f);
					basicEffect.DiffuseColor = new Vector3(1f, 1f, 1f);

					basicEffect.EnableDefaultLighting();
					basicEffect.World = modelTransforms[modelMesh.ParentBone.Index] * boneTransOffsets;
					basicEffect.View = fpsCam.ViewMatrix;
					basicEffect.Projection = fpsCam.ProjectionMatrix;
				}
				modelMesh.Draw();
			}

			// Depth writes come back on before the normal-sized, textured pass at regular alpha.
			device.RenderState.DepthBufferWriteEnable = true;

			foreach (ModelMesh modelMesh in model.Meshes)
			{
				foreach (BasicEffect basicEffect in modelMesh.Effects)
				{
					basicEffect.Alpha = GetDrawAlpha(invalidSelection, hider);
					basicEffect.TextureEnabled = true;
					basicEffect.EmissiveColor = emissive;
					basicEffect.DiffuseColor = new Vector3(1f, 1f, 1f);
					basicEffect.EnableDefaultLighting();

					basicEffect.World = modelTransforms[modelMesh.ParentBone.Index] * boneTransOffsets2 * useWorldMatrix;
					basicEffect.View = fpsCam.ViewMatrix;
					basicEffect.Projection = fpsCam.ProjectionMatrix;
				}
				modelMesh.Draw();
			}
		}

		/// <summary>
		/// A single tinted pass: red emissive at 0.8 alpha, sized by the carried scale times 1.4; a
		/// carried piece ends up at 0.6 × 1.4 = 0.84 of its size.
		/// </summary>
		static void DrawSelectedForMoving(Model model, GraphicsDevice device, Matrix[] modelTransforms, ViewSpace.Cameras.QuakeCamera fpsCam, Matrix useWorldMatrix, ModelSpace.Pieces.IPieceCarrier carrier)
		{
			var boneTransOffsets = Matrix.CreateScale(1.4f) * useWorldMatrix;
			var boneTransOffsets2 = carrier.IsCarried() ? Matrix.CreateScale(.6f) : Matrix.Identity;
			device.RenderState.DepthBufferWriteEnable = false;

			foreach (ModelMesh modelMesh in model.Meshes)
			{
				foreach (BasicEffect basicEffect in modelMesh.Effects)
				{
					basicEffect.Alpha = 0.8f;
					basicEffect.TextureEnabled = false;

					basicEffect.EmissiveColor = new Vector3(0.8f, 0f, 0f);
					basicEffect.DiffuseColor = new Vector3(1f, 1f, 1f);
					basicEffect.EnableDefaultLighting();
					basicEffect.World = modelTransforms[modelMesh.ParentBone.Index] * boneTransOffsets2 *
											boneTransOffsets;
					basicEffect.View = fpsCam.ViewMatrix;
					basicEffect.Projection = fpsCam.ProjectionMatrix;
				}
				modelMesh.Draw();
			}

			// Restores depth writes that the pass above turned off, so later draws still fill the
			// depth buffer.
			device.RenderState.DepthBufferWriteEnable = true;
		}

		/// <summary>
		/// Returns 1 in every branch, so every caller draws fully opaque whatever the selection or
		/// hidden state.
		/// </summary>
		static float GetDrawAlpha(bool invalidSelection, ModelSpace.Pieces.IPieceHider hider)
		{
			if (invalidSelection)
			{
				return 1f;
			}
			if (hider.Hidden)
			{
				return 1f;
			}
			return 1f;
		}


		/// <summary>
		/// Spread the stacked pieces around.
		/// </summary>
		/// <param name="terrain"> </param>
		/// <param name="pieceManager"> </param>
		public void SpreadPiecePositionsForStacking(ModelSpace.Map.TerrainStuff.Terrain terrain, ModelSpace.Pieces.PieceManager pieceManager)
		{
			// Counts every piece per map coordinate, carried ones included, so a carrier with one
			// passenger alone in its hex still counts as a stack of two.
			IDictionary<ModelSpace.Map.Coordinates.MapCoord, int> countMap = new Dictionary<ModelSpace.Map.Coordinates.MapCoord, int>();
			foreach (ModelSpace.Pieces.Piece piece in pieceManager.PieceList)
			{
				int count;
				// TryGetValue leaves count at 0 for a coordinate not seen yet, so the first piece
				// there records 1.
				countMap.TryGetValue(piece.MapPos, out count);
				count += 1;
				countMap[piece.MapPos] = count;
			}

			foreach (ModelSpace.Map.Coordinates.MapCoord key in countMap.Keys)
			{
				if (countMap[key] > 1)
				{
					var val = (ModelSpace.Map.Coordinates.WorldCoord)key;
					var height = terrain.GetExactHeightAtOrJustUnderWater(val.x, val.z);

					// Starting 2.1 below the ground makes the first increment land exactly on it.
					// With ground at 10, the first free piece sits at 10, its two passengers at
					// 11.1 and 12.2, and the next free piece at 14.3.
					var heightShift = height;
					heightShift -= 2.1f;

					foreach (ModelSpace.Pieces.Piece piece in pieceManager.PieceList)
					{
						// Carried pieces are not placed as their own entries; they are placed
						// through their carrier's carry list.
						if (!piece.Carrier.IsCarried() && ModelSpace.Map.Coordinates.MapCoord.AreEqual(piece.MapPos, key))
						{
							heightShift += 2.1f;
							piece.SetWorldPosForStacking(new ModelSpace.Map.Coordinates.WorldCoord(piece.WorldPos.x, heightShift, piece.WorldPos.z));
							var carryList = piece.Carrier.GetCarryList();
							foreach (ModelSpace.Pieces.Piece piece2 in carryList)
							{

								heightShift += 1.1f;
								// Passengers take their carrier's X and Z and only rise in height.
								piece2.SetWorldPosForStacking(new ModelSpace.Map.Coordinates.WorldCoord(piece.WorldPos.x, heightShift, piece.WorldPos.z));
							}

						}
					}
				}
			}
		}

		/// <summary>
		/// Carried pieces and pieces still in flight are left out of hex counts and of the pinwheel
		/// layout.
		/// </summary>
		private static bool DoesPieceCountAsStacking(ModelSpace.Pieces.Piece piece)
		{
			return (!piece.Carrier.IsCarried() && piece.FlyPiece.IsMoving == false);
		}

		/// <summary>
		/// Spread the stacked pieces around in a circle all still side by side.
		/// only if dirty. We set it dirty when anything happens that can affect the position of a piece.
		/// </summary>
		/// <param name="terrain"> </param>
		/// <param name="pieceManager"> </param>
		/// <param name="measure"></param>
		public void SpreadPiecePositionsForStackingSideBySide(ModelSpace.Map.TerrainStuff.Terrain terrain, ModelSpace.Pieces.PieceManager pieceManager, Controllers.HexMapMeasure measure)
		{
			// The layout runs only after an event has marked it stale, and the flag is cleared
			// before the work so a single pass happens per change.
			if (!IsDirty)
			{
				return;
			}
			IsDirty = false;

			IDictionary<ModelSpace.Map.Coordinates.MapCoord, int> countMap = new Dictionary<ModelSpace.Map.Coordinates.MapCoord, int>();
			foreach (ModelSpace.Pieces.Piece piece2 in pieceManager.PieceList)
			{
				// Every piece's nudge is reset first: 0.2 in 2D mode, 0 otherwise; passengers in
				// 2D mode are raised to 0.75 further down.
				piece2.NudgeHeight = ModelSpace.GameOptions.OptionManager.Instance.IsUsing2DCounters() ? 0.2f : 0;
				if (DoesPieceCountAsStacking(piece2))
				{
					int count;
					countMap.TryGetValue(piece2.MapPos, out count);
					count += 1;
					countMap[piece2.MapPos] = count;
				}
			}

			// Pieces sharing a hex are spread on a circle a quarter of the hex radius from its
			// centre.
			var distanceBetweenCounters = (float)(measure.HexTileRadiusWorldCoord * 0.25);
			foreach (ModelSpace.Map.Coordinates.MapCoord key in countMap.Keys)
			{
				// Every recorded key has a count of at least 1, so each hex holding a counted
				// piece is laid out.
				if (countMap[key] >= 1)
				{
					// The circle is split evenly: three pieces get 2π/3 steps and sit at 0°, 120°
					// and 240°.
					var angleInc = (Math.PI * 2) / countMap[key];
					double angle = 0;
					var stackShiftUp = 0.0f;
					foreach (ModelSpace.Pieces.Piece piece in pieceManager.PieceList)
					{
						if (DoesPieceCountAsStacking(piece))
						{
							if (ModelSpace.Map.Coordinates.MapCoord.AreEqual(piece.MapPos, key))
							{
								// A lone piece uses distance 0 and sits exactly on the hex centre
								// instead of on the circle.
								var distance = countMap[key] == 1 ? 0 : distanceBetweenCounters;
								var circleX = (float)(distance * Math.Cos(angle));
								var circleZ = (float)(distance * Math.Sin(angle));
								// the center of a hex, plus a pinwheel spread of pieces around that point.
								var val = ((ModelSpace.Map.Coordinates.WorldCoord)piece.MapPos + measure.HexSizeInWorldCoord * 0.50f);
								// The carrier's WorldPos is assigned directly, while passengers go
								// through SetWorldPosForStacking.
								piece.WorldPos = new ModelSpace.Map.Coordinates.WorldCoord(val.x + circleX, val.y, val.z + circleZ);
								var stackShiftUpPassenger = 0.0f;
								var carryList = piece.Carrier.GetCarryList();
								foreach (ModelSpace.Pieces.Piece pieceIn in carryList)
								{
									// In 2D mode passengers stack over their carrier, lifted by
									// stackShiftUp; stackShiftUpPassenger stays 0, so every
									// passenger of one carrier shares a height.
									if (ModelSpace.GameOptions.OptionManager.Instance.IsUsing2DCounters())
									{
										pieceIn.NudgeHeight = 0.75f;
										pieceIn.SetWorldPosForStacking(new ModelSpace.Map.Coordinates.WorldCoord(val.x + circleX, val.y + stackShiftUpPassenger + stackShiftUp, val.z + circleZ));
									}
									else
									{
										// In 3D mode passengers take the carrier's spot at its
										// base height.
										pieceIn.SetWorldPosForStacking(new ModelSpace.Map.Coordinates.WorldCoord(val.x + circleX, val.y, val.z + circleZ));
									}
								}
								angle += angleInc;
								// Each later piece in the hex lifts its passengers by 0.03 more,
								// so the third piece's passengers rise by 0.06.
								stackShiftUp += 0.03f;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Snap the position to the middle of the tile at the map coordinate, at the terrain height there.
		/// </summary>
		/// <param name="worldPos"></param>
		/// <param name="mapPos"></param>
		public void SnapPositionToMapCoord(ref ModelSpace.Map.Coordinates.WorldCoord worldPos, ModelSpace.Map.Coordinates.MapCoord mapPos)
		{
			// Converts the tile coordinate to world space, then adds half a tile width and half a
			// tile height, converted from texture units, to reach the middle of the tile.
			worldPos = (ModelSpace.Map.Coordinates.WorldCoord)mapPos;
			var texSnapDelta = new ModelSpace.Map.Coordinates.TexCoord(Context.GameScene.HexMap.Measure.HexTileWidth / 2.0f, Context.GameScene.HexMap.Measure.HexTileHeight / 2.0f);
			var wcSnapDelta = Context.GameScene.Terrain.TexCoordToWorldCoord(texSnapDelta);
			worldPos = worldPos + wcSnapDelta;
			// The terrain height found there replaces Y, while the stored X and Z are kept as they
			// are.
			var height = Context.GameScene.Terrain.GetExactHeightAtOrJustUnderWater(worldPos.x, -worldPos.z);
			worldPos = (ModelSpace.Map.Coordinates.WorldCoord)new Vector3(worldPos.x, height, worldPos.z);
		}

		/// <summary>
		/// Calculates the world matrix of a piece facing the given hex face, tilted to follow the terrain.
		/// </summary>
		/// <param name="glueToTerrain"></param>
		/// <param name="nudgeHeight"> </param>
		/// <param name="worldMatrix"></param>
		/// <param name="face"></param>
		/// <param name="worldCoord"></param>
		public void CalcWorldMatrix(bool glueToTerrain, float nudgeHeight, ref Matrix worldMatrix, float face, ModelSpace.Map.Coordinates.WorldCoord worldCoord)
		{
			// A convenience overload that supplies the current scene's terrain to the static
			// version.
			CalcWorldMatrix(glueToTerrain, nudgeHeight, ref worldMatrix, face, worldCoord, Context.GameScene.Terrain);
		}

		/// <summary>
		/// Samples the terrain height at points in front of, behind, right and left of the position, along the given angle,
		/// and at the four corners between them, and builds a world matrix tilted to follow the terrain.
		/// </summary>
		/// <param name="glueToTerrain"></param>
		/// <param name="nudgeHeight"></param>
		/// <param name="worldMatrix"></param>
		/// <param name="angle"></param>
		/// <param name="worldCoord"></param>
		/// <param name="terrain"></param>
		public static void CalcWorldMatrixFromAngle(bool glueToTerrain, float nudgeHeight, ref Matrix worldMatrix, float angle, ModelSpace.Map.Coordinates.WorldCoord worldCoord, ModelSpace.Map.TerrainStuff.Terrain terrain)
		{
			// Forward is (-sinθ, cosθ) with a reach of 1.6; for θ = 0 the front sample is (x,
			// z+1.6) and the back sample (x, z-1.6).
			var theta = angle;
			var sinOfFF = -Math.Sin(theta) * 1.6;
			var cosOfFF = Math.Cos(theta) * 1.6;
			var forwardX = worldCoord.x + sinOfFF;
			var forwardZ = worldCoord.z + cosOfFF;
			var backwardX = worldCoord.x - sinOfFF;
			var backwardZ = worldCoord.z - cosOfFF;

			// Right is the forward direction turned by 90°; for θ = 0 this gives an offset of
			// (-1.6, 0), so rightX = x - 1.6.
			var sinOfFFRight = -Math.Sin(theta + MathHelper.ToRadians(90f)) * 1.6;
			var cosOfFFRight = Math.Cos(theta + MathHelper.ToRadians(90f)) * 1.6;
			var rightX = worldCoord.x + sinOfFFRight;
			var rightZ = worldCoord.z + cosOfFFRight;
			var leftX = worldCoord.x - sinOfFFRight;
			var leftZ = worldCoord.z - cosOfFFRight;

			// Every sample is raised by the same 0.2 plus the caller's nudge, so the offset lifts
			// the final height without changing the tilt.
			var nudge = 0.2f + nudgeHeight;
			var hF = terrain.GetExactHeightAtOrJustUnderWater((float)forwardX, (float)forwardZ) + nudge;
			var hB = terrain.GetExactHeightAtOrJustUnderWater((float)backwardX, (float)backwardZ) + nudge;
			var hFr = terrain.GetExactHeightAtOrJustUnderWater((float)rightX, (float)rightZ) + nudge;
			var hBr = terrain.GetExactHeightAtOrJustUnderWater((float)leftX, (float)leftZ) + nudge;
			// The four corners combine the front or back offset with the right or left offset,
			// giving a wider base for the slope averages below.
			var corner1 = terrain.GetExactHeightAtOrJustUnderWater((float)(forwardX - sinOfFFRight), (float)(forwardZ - cosOfFFRight)) + nudge;
			var corner2 = terrain.GetExactHeightAtOrJustUnderWater((float)(forwardX + sinOfFFRight), (float)(forwardZ + cosOfFFRight)) + nudge;
			var corner3 = terrain.GetExactHeightAtOrJustUnderWater((float)(backwardX - sinOfFFRight), (float)(backwardZ - cosOfFFRight)) + nudge;
			var corner4 = terrain.GetExactHeightAtOrJustUnderWater((float)(backwardX + sinOfFFRight), (float)(backwardZ + cosOfFFRight)) + nudge;

			// The horizontal span is 3.2 and the rise is the average of the two front corners
			// minus the average of the two back corners, so pitch follows the terrain.
			var forward = new Vector3((float)(forwardX - backwardX), (corner1 + corner2) / 2f - (corner3 + corner4) / 2f, (float)(forwardZ - backwardZ));
			forward.Normalize();
			// Roll comes in the same way from corners 2 and 4 minus corners 1 and 3.
			var right = new Vector3((float)(rightX - leftX), (corner2 + corner4) / 2f - (corner1 + corner3) / 2f, (float)(rightZ - leftZ));
			right.Normalize();


			// The cross product of right and forward gives an up vector square to both slopes.
			var up = Vector3.Cross(right, forward);
			up.Normalize();

			// The piece rests on the higher of the two axis averages; with front and back at 5 and
			// 3 (average 4) and right and left at 6 and 4 (average 5), Y is 5.
			worldMatrix = Matrix.CreateWorld(new Vector3(worldCoord.x, (float)Math.Max((hF + hB) / 2f, (hBr + hFr) / 2f), worldCoord.z), forward, up);
		}

		/// <summary>
		/// Calculates the world matrix of a piece facing the given hex face, tilted to follow the terrain.
		/// </summary>
		/// <param name="glueToTerrain"> </param>
		/// <param name="nudgeHeight"> </param>
		/// <param name="worldMatrix"> </param>
		/// <param name="face"> </param>
		/// <param name="worldCoord"> </param>
		/// <param name="terrain"> </param>
		public static void CalcWorldMatrix(bool glueToTerrain, float nudgeHeight, ref Microsoft.Xna.Framework.Matrix worldMatrix, float face, ModelSpace.Map.Coordinates.WorldCoord worldCoord, ModelSpace.Map.TerrainStuff.Terrain terrain)
		{
			// Each of the six hex faces is 60° apart; face 2 gives 120°, about 2.094 rad.
			var faceTheta = 60f * face;
			var theta = MathHelper.ToRadians(faceTheta);
			CalcWorldMatrixFromAngle(glueToTerrain, nudgeHeight, ref worldMatrix, theta, worldCoord, terrain);
		}

		/// <summary>
		/// Draw the chit.
		/// </summary>
		/// <param name="device">The xbox device in which to draw.</param>
		/// <param name="model"> </param>
		/// <param name="hider"> </param>
		/// <param name="animator"> </param>
		/// <param name="wearer"> </param>
		/// <param name="flavorParent">The piece containing the flavor pieces, if any. Or camouflage or sponson piece etc.</param>
		/// <param name="pieceDrawOptions"> </param>
		/// <param name="worldMatrix"> position and orientation transform</param>
		/// <param name="smallerWorldMatrix"> </param>
		/// <param name="flavMatrix"> </param>
		/// <param name="fpsCam"></param>
		/// <param name="skyLightDirection"> </param>
		/// <param name="gameTime"> </param>
		/// <param name="drawAsDead"> </param>
		/// <param name="drawHighlighted"> </param>
		/// <param name="chitNumbers"></param>
		/// <param name="drawUsed"></param>
		static void DrawChit(GraphicsDevice device, 
												Model model, 
												ModelSpace.Pieces.IPieceHider hider, 
												ViewSpace.Models3d.Animators.IPieceAnimator animator, 
												ModelSpace.Pieces.IPieceDecalWearer wearer,
												ModelSpace.Pieces.IFlavorPieceParent flavorParent, PieceDrawOptions pieceDrawOptions, 
												Matrix worldMatrix, 
												Matrix smallerWorldMatrix, 
												Matrix flavMatrix, 
												ViewSpace.Cameras.QuakeCamera fpsCam, 
												Vector3 skyLightDirection, 
												GameTime gameTime, 
												bool drawAsDead, 
												bool drawHighlighted,
												ChitNumbers chitNumbers, 
												bool drawUsed)
		{
			// The incoming model is replaced with the shared chit model, so every counter draws
			// the same geometry with different textures.
			model = (Model)PieceChit.ChitModel;
			Matrix[] boneTransforms = new Matrix[model.Bones.Count];
			for (int i = 0; i < model.Bones.Count; i++)
			{
				boneTransforms[i] = Matrix.Identity;
			}

			Matrix[] modelTransforms = new Matrix[model.Bones.Count];
			model.CopyAbsoluteBoneTransformsTo(modelTransforms);

			// Blending is on, and alpha testing against 1 also discards fully transparent texels.
			device.RenderState.AlphaBlendEnable = true;
			device.RenderState.AlphaTestEnable = true;
			device.RenderState.ReferenceAlpha = 1;
			device.RenderState.SourceBlend = Blend.SourceAlpha;
			device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

			foreach (var modelMesh in model.Meshes)
			{
				var skip = false;

				Texture2D tex = null;
				var name = modelMesh.Name;
				Texture2D texNum = null;

				// The base mesh shows the counter's background; each mesh named Decal... shows one
				// value slot's number texture chosen by its colour and value.
				if (name == "ChitMesh")
				{
					texNum = chitNumbers.BackgroundTexture;
				}
				else if (name.StartsWith("Decal"))
				{
					switch (name)
					{
						case "Decal_TopLeft":
							texNum = PieceChit.GetNumber(chitNumbers.UpperLeftColor, chitNumbers.UpperLeft.Value);
							tex = chitNumbers.UpperLeftBkgTexture;
							break;
						case "Decal_TopRight":
							texNum = PieceChit.GetNumber(chitNumbers.UpperRightColor, chitNumbers.UpperRight.Value);
							tex = chitNumbers.UpperRightBkgTexture;
							break;
						case "Decal_LowLeftA":
							texNum = PieceChit.GetNumber(chitNumbers.LowerLeftAColor, chitNumbers.LowerLeftA.Value);
							tex = chitNumbers.LowerLeftABkgTexture;
							break;
						case "Decal_LowLeftB":
							texNum = PieceChit.GetNumber(chitNumbers.LowerLeftBColor, chitNumbers.LowerLeftB.Value);
							tex = chitNumbers.LowerLeftBBkgTexture;
							break;
						case "Decal_LowCenter":
							texNum = PieceChit.GetNumber(chitNumbers.MiddleColor, chitNumbers.Middle.Value);
							tex = chitNumbers.MiddleBkgTexture;
							break;
						case "Decal_LowRightA":
							texNum = PieceChit.GetNumber(chitNumbers.LowerRightAColor, chitNumbers.LowerRightA.Value);
							tex = chitNumbers.LowerRightABkgTexture;
							break;
						case "Decal_LowRightB":
							texNum = PieceChit.GetNumber(chitNumbers.LowerRightBColor, chitNumbers.LowerRightB.Value);
							tex = chitNumbers.LowerRightBBkgTexture;
							break;
					}
					// A Decal mesh with an unknown name, or whose number texture came back null,
					// is not drawn at all.
					if (texNum == null)
					{
						skip = true;
					}
				}

				if (!skip)
				{
					// COLORING MAIN BACKGROUND
					if (tex != null && name != "ChitMesh") // draw the main background
					{
						foreach (Effect effect in modelMesh.Effects)
						{
							if (effect.GetType() == typeof (BasicEffect))
							{
								var basicEffect = effect as BasicEffect;
								basicEffect.Alpha = GetDrawAlpha(pieceDrawOptions.InvalidSelection, hider);
								basicEffect.EnableDefaultLighting();
								{
									basicEffect.AmbientLightColor = new Vector3(.5f);
									basicEffect.DiffuseColor = new Vector3(.5f);
								}
								basicEffect.World = modelTransforms[modelMesh.ParentBone.Index]*
													boneTransforms[modelMesh.ParentBone.Index]*smallerWorldMatrix*
													flavMatrix*worldMatrix;
								basicEffect.View = fpsCam.ViewMatrix;
								basicEffect.Projection = fpsCam.ProjectionMatrix;
								basicEffect.SpecularPower = 30f;
								basicEffect.SpecularColor = new Microsoft.Xna.Framework.Vector3(0.5f);
								basicEffect.Texture = tex;
								basicEffect.DiffuseColor = new Microsoft.Xna.Framework.Vector3(1f);
							}
						}
						modelMesh.Draw();
					}
					foreach (Effect effect in modelMesh.Effects)
					{
						if (effect.GetType() == typeof(BasicEffect))
						{
							var basicEffect = effect as BasicEffect;
							basicEffect.Alpha = GetDrawAlpha(pieceDrawOptions.InvalidSelection, hider);
							basicEffect.EnableDefaultLighting();
							{

								basicEffect.AmbientLightColor = new Vector3(.5f);
								basicEffect.DiffuseColor = new Vector3(.5f);
							}
							basicEffect.World = modelTransforms[modelMesh.ParentBone.Index] * boneTransforms[modelMesh.ParentBone.Index] * smallerWorldMatrix * flavMatrix * worldMatrix;
							basicEffect.View = fpsCam.ViewMatrix;
							basicEffect.Projection = fpsCam.ProjectionMatrix;
							basicEffect.SpecularPower = 30f;
							basicEffect.SpecularColor = new Microsoft.Xna.Framework.Vector3(0.5f);
							basicEffect.Texture = texNum;
							basicEffect.DiffuseColor = new Microsoft.Xna.Framework.Vector3(1f);
						}
					}
					// Draws the mesh with its number or background texture; for ChitMesh this is
					// the counter face.
					modelMesh.Draw();

					// A used counter gets a third layer, the pink stripe, drawn over its
					// background face.
					if (drawUsed && name == "ChitMesh")
					{
						foreach (Effect effect in modelMesh.Effects)
						{
							if (effect.GetType() == typeof (BasicEffect))
							{
								var basicEffect = effect as BasicEffect;
								basicEffect.Alpha = GetDrawAlpha(pieceDrawOptions.InvalidSelection, hider);
								basicEffect.EnableDefaultLighting();
								{
									basicEffect.AmbientLightColor = new Vector3(.5f);
									basicEffect.DiffuseColor = new Vector3(.5f);
								}
								basicEffect.World = modelTransforms[modelMesh.ParentBone.Index]*
													boneTransforms[modelMesh.ParentBone.Index]*smallerWorldMatrix*
													flavMatrix*worldMatrix;
								basicEffect.View = fpsCam.ViewMatrix;
								basicEffect.Projection = fpsCam.ProjectionMatrix;
								basicEffect.SpecularPower = 30f;
								basicEffect.SpecularColor = new Microsoft.Xna.Framework.Vector3(0.5f);
								basicEffect.Texture = _pinkStripe;
								basicEffect.DiffuseColor = new Microsoft.Xna.Framework.Vector3(1f);
							}
						}
						modelMesh.Draw();
					}

				}

			}
		}

		static void DrawChitNoDecals(GraphicsDevice device, 
																Model model, 
																ModelSpace.Pieces.IPieceHider hider, 
																ViewSpace.Models3d.Animators.IPieceAnimator animator, 
																ModelSpace.Pieces.IPieceDecalWearer wearer,
																ModelSpace.Pieces.IFlavorPieceParent flavorParent, 
																PieceDrawOptions pieceDrawOptions, 
																Matrix worldMatrix, 
																Matrix smallerWorldMatrix, 
																Matrix flavMatrix, 
																ViewSpace.Cameras.QuakeCamera fpsCam, 
																Vector3 skyLightDirection, 
																GameTime gameTime, 
																bool drawAsDead, 
																bool drawHighlighted,
																ChitNumbers chitNumbers)
		{
			// Draws only the counter face with its background texture, using alpha testing against
			// 128 and no blending, so none of the number decals appear.
			model = (Model)PieceChit.ChitModel;
			Matrix[] boneTransforms = new Matrix[model.Bones.Count];
			for (int i = 0; i < model.Bones.Count; i++)
			{
				boneTransforms[i] = Matrix.Identity;
			}

			Matrix[] modelTransforms = new Matrix[model.Bones.Count];
			model.CopyAbsoluteBoneTransformsTo(modelTransforms);

			device.RenderState.AlphaBlendEnable = false;
			device.RenderState.AlphaTestEnable = true;
			device.RenderState.ReferenceAlpha = 128;
			device.RenderState.SourceBlend = Blend.SourceAlpha;
			device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

			foreach (var modelMesh in model.Meshes)
			{
				var name = modelMesh.Name;
				if (name == "ChitMesh")
				{
					foreach (Effect effect in modelMesh.Effects)
					{
						if (effect.GetType() == typeof (BasicEffect))
						{
							var basicEffect = effect as BasicEffect;
							basicEffect.Alpha = GetDrawAlpha(pieceDrawOptions.InvalidSelection, hider);
							basicEffect.EnableDefaultLighting();
							{
								basicEffect.AmbientLightColor = new Vector3(.5f);
								basicEffect.DiffuseColor = new Vector3(.5f);
							}
							basicEffect.World = modelTransforms[modelMesh.ParentBone.Index]*
												boneTransforms[modelMesh.ParentBone.Index]*smallerWorldMatrix*flavMatrix*
												worldMatrix;
							basicEffect.View = fpsCam.ViewMatrix;
							basicEffect.Projection = fpsCam.ProjectionMatrix;
							basicEffect.SpecularPower = 30F;
							basicEffect.SpecularColor = new Microsoft.Xna.Framework.Vector3(0.5f);
							basicEffect.Texture = chitNumbers.BackgroundTexture;
							basicEffect.DiffuseColor = new Microsoft.Xna.Framework.Vector3(1f);
						}
					}
					modelMesh.Draw();
				}
			}
		}

	}
}
