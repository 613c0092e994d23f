/*
 * Turns the piece under the mouse cursor to face a given direction. The piece is picked through
 * the collider from the current mouse state, device and camera, and the enum is stored as an
 * integer facing. If no piece is under the cursor, nothing happens.
 */
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Models3d;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.ViewCommands
{
	public class ChangeFaceUnitUnderMouse_Command : ICommand
	{
		public ChangeFaceUnitUnderMouse_Command(Directions newFace)
		{
			Executor = new Invoker(() =>
				{
					var device = Context.GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
					var fpsCam = Context.GameScene.ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;

					var piece = ModelCollider.PickPieceFromList(Context.PieceManager.GetEnumerable(),
					                                                   Context.GameScene.Input.MouseState, device, fpsCam);
					if (piece != null)
					{
						piece.Face = (int) newFace;

					}
				});
		}
	}
}
