/*
 * Command that opens the AI script editor for the piece under the mouse, or with no piece when
 * nothing is picked. It finds the piece by picking with the game's graphics device and camera.
 * Game updates are suspended while the editor is open.
 */
using ZalteVan.Controllers.GameStates.InputHelpers;
using ZalteVan.ModelSpace.AI;
using ZalteVan.ViewSpace.Models3d;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Command
{
    public class OpenAiEditor_Command : ICommand
    {
        public OpenAiEditor_Command(AIScriptFilenamesAssignedToFunctionKeysManager aIScriptFilenamesAssignedToFunctionKeysManager)
        {
            Executor = new Invoker(
                () =>
                    {
                        GraphicsDevice device = Context.GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
                        ViewSpace.Cameras.QuakeCamera cam = Context.GameScene.ZalteVan.Services.GetService(typeof (ViewSpace.Cameras.QuakeCamera)) as ViewSpace.Cameras.QuakeCamera;
                        
                        // The device and camera from the game services let the mouse position be
                        // turned into a pick against every piece.
                        Pieces.Piece piece = ModelCollider.PickPieceFromList(Context.PieceManager.GetEnumerable(), Context.GameScene.Input.MouseState, device, cam);

                        if (piece != null)
                        {
                            Context.GameScene.ZalteVan.SuspendUpdate = true;
                            // Uses the piece's existing script list, or a new one keyed by its
                            // unit and team names.
                            var scriptList = piece.ScriptList ??
                                             new ScriptListForPiece(piece.UnitName, piece.TeamName);
                            AIEditor editor = new AIEditor(piece, scriptList, aIScriptFilenamesAssignedToFunctionKeysManager);
                            // SuspendUpdate stays true through ShowDialog and is cleared only
                            // after the editor is disposed.
                            editor.ShowDialog();
                            editor.Dispose();
                            // An empty list is stored as null, so a piece with no scripts keeps
                            // ScriptList null and an unused new list is never attached.
                            piece.ScriptList = scriptList.List.Count > 0 ? scriptList : null;
                            Context.GameScene.ZalteVan.SuspendUpdate = false;
                        }
                        else
                        {
                            Context.GameScene.ZalteVan.SuspendUpdate = true;
                            // With no piece, the editor gets null for both the piece and the
                            // script list.
                            AIEditor editor = new AIEditor(null, null, aIScriptFilenamesAssignedToFunctionKeysManager);
                            editor.ShowDialog();
                            editor.Dispose();
                            Context.GameScene.ZalteVan.SuspendUpdate = false;
                        }
                    });
        }
    }
}
