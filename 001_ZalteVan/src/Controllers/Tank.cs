#region Using Directives


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace ZalteVan.Controllers
   {
   public static class Tank
      {
      #region Fields

      // The loaded tank model.
      private static Model tankModel;

      // Shortcuts for efficiently accessing the bones that move the tank parts.
      private static ModelBone turretBone;
      private static ModelBone cannonBone;

      // Store the original transform matrix for each animating bone.
      private static Matrix turretTransform;
      private static Matrix cannonTransform;

      // Array holding all the bone transform matrices for the entire tank model.
      // We could just store transforms for the turret and cannon bones, but it
      // is more efficient to play around with this array instead.
      private static Matrix[] boneTransforms;

      // Current tank model animation values.
      private static float turretRotationValue;
      private static float cannonRotationValue;

      #endregion


      #region Public Properties

      /// <summary>
      /// The tank turret rotation value.
      /// </summary>
      public static float TurretRotation
         {
         get { return turretRotationValue; }
         set { turretRotationValue = value; }
         }

      /// <summary>
      /// The tank cannon rotation value.
      /// </summary>
      public static float CannonRotation
         {
         get { return cannonRotationValue; }
         set { cannonRotationValue = value; }
         }

      #endregion


      #region Public Methods

      /// <summary>
      /// Loads the animating tank model.
      /// </summary>
      /// <param name="content">Content Manager Object.</param>
      public static void Load(ContentManager content)
         {
         // Load the tank model from the ContentManager.
         tankModel = content.Load<Model>("Models\\Panter8");

         // shortcuts for efficiently accessing the bones that move the tank parts.
         cannonBone = tankModel.Bones["Model__Barell_geo"];
         turretBone = tankModel.Bones["Model__Turret_geo"];

         // Store the original transform matrix for each animating bone.
         turretTransform = turretBone.Transform;
         cannonTransform = cannonBone.Transform;

         // Allocate the transform matrix array.
         boneTransforms = new Matrix[tankModel.Bones.Count];
         }

      /// <summary>
      /// Draws the animating tank model using the supplied view and projection matrices
      /// and world space matrix.
      /// </summary>
      /// <param name="world">The Worlds Matrix</param>
      /// <param name="view">The View Matrix</param>
      /// <param name="projection">Projection Matrix</param>
      public static void Draw(Matrix world, Matrix view, Matrix projection)
         {
         // Set the world matrix as the root transform of the model.
         tankModel.Root.Transform = world;

         // Calculate matrices based on the current turret and cannon rotation values.
         Matrix turretMatrix = Matrix.CreateRotationY(turretRotationValue);
         Matrix cannonMatrix = Matrix.CreateRotationX(cannonRotationValue);

         // Apply matrix transformations.
         turretBone.Transform = turretMatrix * turretTransform;
         cannonBone.Transform = cannonMatrix * cannonTransform;

         // Compute the absolute transform of every bone.
         tankModel.CopyAbsoluteBoneTransformsTo(boneTransforms);

         // Draw the model.
         foreach (ModelMesh mesh in tankModel.Meshes)
            {
            foreach (BasicEffect effect in mesh.Effects)
               {
               effect.World = boneTransforms[mesh.ParentBone.Index];
               effect.View = view;
               effect.Projection = projection;
               effect.EnableDefaultLighting();
               }

            mesh.Draw();
            }
         }
      #endregion


      }
   }
