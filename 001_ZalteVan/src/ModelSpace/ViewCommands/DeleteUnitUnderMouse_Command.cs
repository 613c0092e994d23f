/*
 * Removes from the piece manager whichever piece is under the mouse, found by picking against the
 * 3D models with the registered graphics device and camera; with no piece under the cursor nothing
 * changes.
 */
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Models3d;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.ViewCommands {
	public class DeleteUnitUnderMouse_Command : ICommand {
		static Invoker executor;

		public DeleteUnitUnderMouse_Command() {
			Executor = new Invoker(() => {
				GraphicsDevice graphicsDevice =
					Context.GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
				QuakeCamera fpsCam =
					Context.GameScene.ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
				// Both services are fetched on every execution instead of being kept between runs.
				Piece pieceSelected = ModelCollider.PickPieceFromList(Context.PieceManager.GetEnumerable(), Context.GameScene.Input.MouseState, graphicsDevice, fpsCam);
				if (pieceSelected != null) {
					Context.PieceManager.RemovePiece(pieceSelected);
				}
			});
		}

	}
}
