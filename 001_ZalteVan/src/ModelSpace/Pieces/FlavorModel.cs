/*
 * Wraps a SuperModel for display alongside a parent piece, with the parent's matrix, visibility
 * flags and a flag recording whether it was inside the camera frustum on the last draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ViewSpace.Models3d;
using ZalteVan.ViewSpace.Cameras;

namespace ZalteVan.ModelSpace.Pieces
{
	public class FlavorModel
	{
		public SuperModel SuperModel { get; private set; }

		public Matrix ParentMatrix { get; set; }

		public IFlavorPieceParent FlavorPieceParent { get; set; }

		public bool Visible { get; set; }

		public bool InvisibleDead { get; set; }

		private int ActiveAnimationNumber = 0;

		/// <summary>
		/// New instances start visible and not InvisibleDead.
		/// </summary>
		public FlavorModel(SuperModel model, Matrix parentMatrix, IFlavorPieceParent flavorPieceParent)
		{
			this.SuperModel = model;
			this.ParentMatrix = parentMatrix;
			this.FlavorPieceParent = flavorPieceParent;
			this.Visible = true;
			this.InvisibleDead = false;
		}

		public bool WasInCameraFrustumLastDraw { get; set; }

		public void Update(GameTime gameTime, QuakeCamera fpsCam)
		{
		}
	}
}
