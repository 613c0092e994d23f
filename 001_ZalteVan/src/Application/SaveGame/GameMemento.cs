/*
 * Saves and loads a whole game by binary-serializing a SaveGameData snapshot built from the
 * managers passed in. SaveGame and OpenGame each take a path or, when none is given, ask for one
 * with a Windows file dialog, and they report success as a bool instead of throwing. OpenGame
 * deserializes the file, clears the current scene, and hands the managers to SaveGameData.Restore
 * by ref so it can replace them. It then runs post-load setup on the restored context. Save and
 * Restore separately keep one snapshot in an in-memory stream for a round trip within the process.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.AI;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.History;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Replay;
using ZalteVan.ModelSpace.Scenarios;
using ZalteVan.Properties;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Decals;
using ZalteVan.DORVADEX.XNA;
using Microsoft.Xna.Framework;

namespace ZalteVan.Application.SaveGame
{
    public class GameMemento
    {
        /// <summary>
        /// In-memory buffer shared by Save and Restore; Restore closes it, so one instance supports
        /// a single restore.
        /// </summary>
        readonly MemoryStream Stream = new MemoryStream();
        readonly BinaryFormatter BinFormat = new BinaryFormatter();

        /// <summary>
        /// Writes the snapshot at the stream's current position and returns this instance so calls
        /// can be chained, e.g. new GameMemento().Save(data).Restore().
        /// </summary>
        public GameMemento Save(SaveGameData data)
        {
            BinFormat.Serialize(Stream, data);
            return this;
        }

        public object Restore()
        {
            // Rewinds first because Save leaves the position at the end of what it wrote; reading
            // from the start returns the first object saved.
            Stream.Seek(0, SeekOrigin.Begin);
            object data = BinFormat.Deserialize(Stream);
            // After this the stream is closed, so a second Restore or a later Save on the same
            // instance throws ObjectDisposedException.
            Stream.Close();
            return data;
        }

        public bool SaveGame(string gameFilenameAndPath, IHexMap hexMap, Context context, Scenario scenario, PlayerManager playerManager,
                             PieceManager pieceManager, PieceManager deadPieceManager, BillboardManagerManager billboardManagerManager,
                             CardManager cardManager, CohArtilleryStrikes artilleryStrikes, ScenarioScriptManager ssm, GraphicsDeviceManager gdm,
                             IGameObserverManager gameObserverManager, PersistentDecals persistentDecals, ReplayManager replay)
        {
            String filename = null;

            if (gameFilenameAndPath != null)
            {
                filename = gameFilenameAndPath;
            }
            else
            {
                var ftog = new FullscreenToggler(gdm);
                var saveFileDialog = new SaveFileDialog
                    {
                        Title = Resources.GameMemento_SaveGame_Conflict_of_Heroes_Save_Games,
                        InitialDirectory = AppPath.SaveGamePath,
                        Filter = Resources.GameMemento_SaveGame_Game_Save_Files + " (*" + AppPath.SaveExtension + ")|*" + AppPath.SaveExtension,
                        FilterIndex = 2,
                        RestoreDirectory = true
                    };
                ftog.Done();

                // Cancelling the dialog returns false and writes nothing.
                if (DialogResult.OK != saveFileDialog.ShowDialog())
                {
                    return false;
                }

                filename = saveFileDialog.FileName;
            }

            if (filename != null)
            {
                // Stamps the current hex map's file name onto the scenario before the snapshot is
                // taken, so the saved scenario names that map.
                scenario.MapFilename = hexMap.HexMapFilename;

                // Captures the passed managers together with the CombatStats singleton in one
                // object graph, which is what gets written.
                var data = new SaveGameData(hexMap, context,
                                            playerManager, pieceManager, deadPieceManager, billboardManagerManager,
                                            scenario, cardManager, artilleryStrikes, gameObserverManager, persistentDecals, replay,
                                            CombatStats.Instance);
                try
                {
                    var formatter = new BinaryFormatter();
                    // FileMode.Create truncates an existing file, and FileShare.None keeps other
                    // handles off it until the using block disposes the stream.
                    using (Stream stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        formatter.Serialize(stream, data);
                    }
                }
                catch (ArgumentException)
                {
                    // Invalid paths, I/O failures and permission errors all end in a silent false;
                    // unlike OpenGame, no message is shown.
                    return false;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (System.Security.SecurityException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when a file was read, Restore accepted it and post-load setup ran;
        /// every failure path returns false, with a message box for read or format errors.
        /// </summary>
        public bool OpenGame(string filePathAndName, ref HexMap hexMap, ref Scenario scenario, ref PlayerManager playerManager, ref PieceManager pieceManager,
                             ref PieceManager deadPieceManager, ref BillboardManagerManager billboardManagerManager, ref CardManager cardManager, ref CohArtilleryStrikes artilleryStrikes,
                             ref ActiveBillboardManager activeBillboardManager, ref Context context, ref ScenarioScriptManager ssm, GraphicsDeviceManager gdm,
                             ref IGameObserverManager gameObserverManager, ref PersistentDecals persistentDecals, DecalManager decalManager, ref ReplayManager instance)
        {
            String filename = null;

            // This is to support double-clicking on save-game file in WindowsExplorer
            if (string.IsNullOrEmpty(filePathAndName))
            {
                var ftog = new FullscreenToggler(gdm);
                var openFileDialog = new OpenFileDialog
                                         {
                                             Title = Resources.GameMemento_OpenGame_Open_Game_Data,
                                             InitialDirectory = AppPath.SaveGamePath,
                                             Filter = Resources.GameMemento_OpenGame_Game_Save_Files + " (*" + AppPath.SaveExtension + ")|*" + AppPath.SaveExtension,
                                             FilterIndex = 2,
                                             RestoreDirectory = true
                                         };
                ftog.Done();
                // If the dialog is cancelled, filename stays null and the check below skips
                // straight to returning false.
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    filename = openFileDialog.FileName;
                }
            }
            else
            {
                filename = filePathAndName;
            }

            if (!string.IsNullOrEmpty(filename))
            {
                try
                {
                    // The binder set here decides how type names stored in the file are resolved
                    // while deserializing.
                    var formatter = new BinaryFormatter { Binder = new DORVADEX.Serializers.GameFileBinder() };
                    SaveGameData data;
                    using (Stream stream = File.OpenRead(filename))
                    {
                        // The whole file is read into an object graph before anything in the
                        // running game is touched, so a file that fails to deserialize leaves the
                        // current game as it was.
                        data = (SaveGameData)formatter.Deserialize(stream);
                    }

                    // The scene is cleared only after deserialization succeeded; if Restore then
                    // returns false, the method exits with the scene already cleared.
                    context.GameScene.Clear();

                    // Restore receives the managers by ref and may swap in new instances, which is
                    // why the caller's references are passed by ref; replay and combat stats go
                    // through their static Instance fields.
                    if (false == data.Restore(context.GameScene.ZalteVan, ref context, ref hexMap, ref playerManager,
                                              ref pieceManager, ref deadPieceManager, ref billboardManagerManager, ref scenario, ref cardManager,
                                              ref artilleryStrikes, ref gameObserverManager, ref persistentDecals,
                                              decalManager, ref ReplayManager.Instance, ref CombatStats.Instance))
                    {
                        return false;
                    }
                }
                catch (ArgumentException)
                {
                    // The same message and a false result are used for each caught failure,
                    // whether it was thrown while reading the file or from inside Restore.
                    MessageBox.Show(string.Format(Resources.GameMemento_OpenGame_Error_loading_save_file___0_, filename), Resources.GameMemento_OpenGame_Error,
                                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
                catch (System.Runtime.Serialization.SerializationException)
                {
                    MessageBox.Show(string.Format(Resources.GameMemento_OpenGame_Error_loading_save_file___0_, filename), Resources.GameMemento_OpenGame_Error,
                                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
                catch (FileNotFoundException)
                {
                    MessageBox.Show(string.Format(Resources.GameMemento_OpenGame_Error_loading_save_file___0_, filename), Resources.GameMemento_OpenGame_Error,
                                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
                catch (IOException)
                {
                    MessageBox.Show(string.Format(Resources.GameMemento_OpenGame_Error_loading_save_file___0_, filename), Resources.GameMemento_OpenGame_Error,
                                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    MessageBox.Show(string.Format(Resources.GameMemento_OpenGame_Error_loading_save_file___0_, filename), Resources.GameMemento_OpenGame_Error,
                                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }

                // Post load init.

                scenario.SetZalteVan(context.GameScene.ZalteVan);
                // These steps run only after a successful Restore and in this order: the scenario
                // gets the game object, the controller refreshes, scene emitters, options and
                // piece decals are restored, then each piece places its flavor pieces.
                context.GameScene.Controller.UpdateAll();
                context.GameScene.GameWorld.SceneEmitterRefresh.Restore();
                OptionManager.Instance.RestoreWhenGameIsLoaded(context);

                PieceDecalWearer.Restore(context.GameScene.GameWorld.PieceDecalManager);

                foreach (Piece piece in context.PieceManager)
                {
                    piece.PlaceFlavorPieces();
                }

                return true;
            }

            return false;
        }
    }
}
