/*
 * Defines commands that configure themselves by assigning lambdas to the CanDo, AIExecutor and
 * Executor delegates in their constructors, capturing the constructor arguments; the lambdas read
 * Context only when they are invoked later. Unload_Command takes a piece out of its container,
 * paying a movement cost and equalising action points. Plus1D6APs_Pre_Command adds a roll of extra
 * APs when the first active piece has enough targets. The other commands act on the UI or scene:
 * setting a piece's AI script filename from a function-key mapping, saving the next render, or
 * loading a diffuse map chosen in a file dialog.
 */
#region

using System;
using System.Linq;
using ZalteVan.Controllers.GameStates.InputHelpers;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Models3d;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.DORVADEX.RandomNumbers;
using Resources = ZalteVan.Properties.Resources;

#endregion

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class Unload_Command : ICommand
    {
        #region Constructors

        public Unload_Command(Piece piece)
        {
            // True only when the piece is carried or carrying, the order mode can pay its base
            // move cost, and a container exists whose carrier agrees to unload this piece; a null
            // piece gives false.
            CanDo = () =>
                        {
                            if (piece != null)
                            {
                                if (piece.Carrier.IsCarried() || piece.Carrier.CountCarrying() > 0)
                                {
                                    Piece container = piece.Carrier.GetContainer();
                                    // The cost check comes before the container check, so an
                                    // unpayable cost fails even when unloading would otherwise be
                                    // allowed.
                                    if (!Context.OrderMode.CanPayCost(Context, CalcCost(piece)))
                                        return false;
                                    if (container != null && container.Carrier.CanUnload(piece))
                                        return true;
                                }
                            }
                            return false;
                        };

            // The executor does not repeat the CanDo checks; it only requires a non-null piece and
            // container.
            Executor = () =>
                           {
                               if (piece != null)
                               {
                                   Piece container = piece.Carrier.GetContainer();
                                   if (container != null)
                                   {
                                       // The disconnected-group marking runs before the cost is
                                       // paid and before the piece leaves the container.
                                       new MarkDisconnectedGroup_Command(piece).Execute();
                                       Context.OrderMode.PayCost(Context, CalcCost(piece));
                                       // Both pieces end with the smaller AP total: a piece at 5
                                       // and a container at 3 both end at 3.
                                       int apsLeft = Math.Min(piece.Mover.GetAPs(), container.Mover.GetAPs());
                                       piece.Mover.SetAPs(apsLeft);
                                       container.Mover.SetAPs(apsLeft);
                                       container.Carrier.UnloadPiece(piece);
                                       piece.Hider.Unhide();
                                       container.MovedWithGroupMoveThisActivation = true;
                                       piece.MovedWithGroupMoveThisActivation = true;
                                       CommandSubject.Voice(piece.PlayerName, "UnloadVehicle");
                                       // When Context.IsPlayerDone() reports true after the
                                       // unload, NextPlayer_Command runs immediately inside this
                                       // executor.
                                       if (Context.IsPlayerDone())
                                           new NextPlayer_Command().Execute();
                                   }
                               }
                           };
        }

        /// <summary>
        /// The same base move cost is used by CanDo and by the executor, so the affordability check
        /// and the payment agree.
        /// </summary>
        private static int CalcCost(Piece piece)
        {
            return piece.Mover.GetBaseMoveCostNotInfinite();
        }

        #endregion
    }

 
    [Serializable]
    internal class Plus1D6APs_Pre_Command : ICommand
    {
        #region Constructors

        public Plus1D6APs_Pre_Command()
        {
            // CanDo and AIExecutor use the same test: the first active piece must get at least 3
            // from CountTargets(Context, 7). An empty active list gives false.
            CanDo = () =>
                        {
                            Piece piece =
                                Context.ActivePieces.FirstOrDefault();
                            if (piece != null)
                                if (piece.Attacker.CountTargets(Context, 7) >= 3)
                                    return true;
                            return false;
                        };

            AIExecutor = () =>
                             {
                                 Piece piece =
                                     Context.ActivePieces.FirstOrDefault();
                                 if (piece != null)
                                     if (piece.Attacker.CountTargets(Context, 7) >= 3)
                                         return true;
                                 return false;
                             };

            // Checks Context.MovingPiece rather than the active list, and does nothing when it is
            // null.
            Executor = () =>
                           {
                               if (Context.MovingPiece != null)
                               {
                                   // RandGen.Next(6) + 1 gives 1 to 6, provided Next(6) returns 0
                                   // to 5.
                                   int n = RandGen.Next(6) + 1;
                                   // With several active pieces, the roll goes through
                                   // CapBumpToApsForActivePieces; a single active piece gets it
                                   // through ModifyAPsForMover.
                                   if (Context.ActivePieces.Count > 1)
                                       Context.CapBumpToApsForActivePieces(n);
                                   else
                                       Context.ModifyAPsForMover(n);
                                   // The same message, naming the active player and the roll, goes
                                   // to both the card report and the headline report.
                                   String s = String.Format(Resources.Plus1D6APs_Pre_Command_Plus1D6APs_Pre_Command__0__receive__1__more_Activation_Points_, Context.ActivePlayer.DisplayName, n);
                                   CardSubject.Report(s);
                                   HeadlineSubject.Report(s);
                               }
                           };
        }

        #endregion
    }
 

    public class SetAiScriptListNameForPieceUnderMouse_Command : ICommand
    {
        #region ICommand Members

        public SetAiScriptListNameForPieceUnderMouse_Command(AIScriptFilenamesAssignedToFunctionKeysManager
                                                                 aIScriptFilenamesAssignedToFunctionKeysManager,
                                                             int keyIndex)
        {
            Executor = () =>
                           {
                               // Both services are fetched with as, so a missing registration
                               // leaves gd or camera null, and that null is then passed to the
                               // picker.
                               var gd =
                                   Context.GameScene.ZalteVan.Services.GetService(typeof (GraphicsDevice)) as
                                   GraphicsDevice;
                               var camera =
                                   Context.GameScene.ZalteVan.Services.GetService(typeof (QuakeCamera)) as QuakeCamera;

                               // Picks from every piece in the piece manager using the current
                               // mouse state; nothing happens when no piece is under the cursor.
                               Piece underMouse = ModelCollider.PickPieceFromList
                                                      (Context.PieceManager.GetEnumerable(),
                                                       Context.GameScene.Input.MouseState, gd, camera);

                               if (underMouse != null)
                               {
                                   // keyIndex selects which function-key filename the picked piece
                                   // gets, and the new name is then reported through the turn
                                   // events subject.
                                   underMouse.ScriptListFilename = aIScriptFilenamesAssignedToFunctionKeysManager
                                       .GetFilename(keyIndex);
                                   Context.TurnEventsSubject.Report(String.Format(Resources.SetAiScriptListNameForPieceUnderMouse_Command_SetAiScriptListNameForPieceUnderMouse_Command__0__gets_AI_script_filename__1_, underMouse.UnitName,
                                                                                  underMouse.ScriptListFilename));
                               }
                           };
        }
        #endregion
    }


    public class SaveNextRenderToDisk_Command : ICommand
    {
        #region Fields

        /// <summary>
        /// Holds the scene so that SaveNextRenderToDisk is called on it when the executor runs, not
        /// at construction.
        /// </summary>
        private readonly Controllers.GameScene.GameScene Scene;

        #endregion

        #region Constructors

        public SaveNextRenderToDisk_Command(Controllers.GameScene.GameScene _scene)
        {
            Scene = _scene;
            Executor = () => Scene.SaveNextRenderToDisk();
        }

        #endregion
    }

    public class SaveNextRenderToDiskHiDef_Command : ICommand
    {
        public SaveNextRenderToDiskHiDef_Command(Controllers.GameScene.GameScene scene)
        {
            // Captures the scene argument directly; the hi-def save also happens only when the
            // executor runs.
            Executor = () => scene.SaveNextRenderToDiskHiDef();
        }
    }
 
    public class OpenDiffuseMap_Command : ICommand
    {
        #region Constructors

        public OpenDiffuseMap_Command(Controllers.GameScene.GameScene gameScene)
        {
            Executor = () =>
                           {
                               // The dialog opens in the Maps folder under the current working
                               // directory and lists only .jpg files.
                               var openFileDialog = new System.Windows.Forms.OpenFileDialog
                                                        {
                                                            Title = Resources.OpenDiffuseMap_Command_OpenDiffuseMap_Command_Open_Diffuse_Map,
                                                            InitialDirectory =
                                                                Environment.CurrentDirectory + "\\Maps\\",
                                                            Filter = @"JPEG|*.jpg",
                                                            FilterIndex = 2,
                                                            RestoreDirectory = true
                                                        };

                               // Cancelling leaves the terrain textures unchanged; only an OK
                               // result passes the chosen path to InitializeTextureMaps.
                               if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                               {
                                   string diffusemMapFileName = openFileDialog.FileName;
                                   gameScene.Terrain.InitializeTextureMaps(diffusemMapFileName);
                               }
                           };
        }

        #endregion
    }
 
    public class InstancedTrees_Command : ICommand
    {
        #region Constructors

        public InstancedTrees_Command(Controllers.GameScene.GameScene scene, WorldCoord coord, float radius)
        {
            Executor = () => { };
        }

        #endregion
    }
}
