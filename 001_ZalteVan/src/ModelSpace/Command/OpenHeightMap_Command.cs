/*
 * Command that shows a modal file dialog opening in the Maps folder under the current directory.
 * If the user confirms, it loads the chosen file as the terrain's height map. Cancelling leaves
 * the terrain unchanged.
 */
using System;
using System.Windows.Forms;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Command
{
    public class OpenHeightMap_Command : ICommand
    {
        public OpenHeightMap_Command(GameScene gameScene)
        {
            Executor = (Invoker) (() =>
                                      {
                                          // FilterIndex is 1-based in OpenFileDialog, so 2
                                          // preselects the second filter entry in the resource
                                          // filter string.
                                          var dialogBox = new OpenFileDialog
                                                              {
                                                                  Title = Resources.OpenHeightMap_Command_OpenHeightMap_Command_Open_Height_Map,
                                                                  InitialDirectory =
                                                                      Environment.CurrentDirectory + "\\" + @"Maps\",
                                                                  Filter =
                                                                      Resources.
                                                                      OpenHeightMap_Command_OpenHeightMap_Command_Bitmap_Files____bmp____bmp,
                                                                  FilterIndex = 2,
                                                                  RestoreDirectory = true
                                                              };

                                          if (dialogBox.ShowDialog() == DialogResult.OK)
                                          {
                                              string fileName = dialogBox.FileName;
                                              // The file name goes to the terrain unchecked beyond
                                              // the dialog's own selection.
                                              gameScene.Terrain.InitializeHeightMap(fileName);
                                          }
                                      });
        }
    }
}
