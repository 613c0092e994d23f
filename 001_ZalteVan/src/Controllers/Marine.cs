#region Using Directives


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using XNAnimation;
using XNAnimation.Controllers;

#endregion

namespace ZalteVan.Controllers
   {
   /// <summary>
   /// An animated soldier whose pose the shadows of skinned pieces borrow.
   /// </summary>
   public static class Marine
      {
      #region Fields

      // The loaded soldier model.
      private static SkinnedModel marineModel;

      // Plays the soldier's first clip in a loop.
      public static AnimationController animationController;

      #endregion


      #region Public Methods

      /// <summary>
      /// Loads the soldier model and starts its first clip.
      /// </summary>
      /// <param name="content">Content Manager Object.</param>
      public static void Load(ContentManager content)
         {
         marineModel = content.Load<SkinnedModel>("Models\\Marine");
         animationController = new AnimationController(marineModel.SkeletonBones) { LoopEnabled = true };
         animationController.StartClip(marineModel.AnimationClips.Values[0]);
         }

      /// <summary>
      /// Advances the clip; does nothing until the model is loaded.
      /// </summary>
      public static void Update(GameTime gameTime)
         {
         if (animationController != null)
            animationController.Update(gameTime.ElapsedGameTime, Matrix.Identity);
         }

      #endregion
      }
   }
