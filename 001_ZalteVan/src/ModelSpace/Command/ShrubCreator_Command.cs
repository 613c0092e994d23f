/*
 * Command that opens the shrub-placement dialog modally on a copy of the given placer list and
 * stores the dialog's output list when it closes. Game updates are suspended while the dialog is
 * open and resumed in finally, even if the dialog throws.
 */
using System.Collections.Generic;
using ZalteVan.Controllers.EditorForms;
using ZalteVan.ModelSpace.ContextSpace;

namespace ZalteVan.ModelSpace.Command
{
    public class ShrubCreator_Command : ICommand
    {
        /// <summary>
        /// Null until the command has run.
        /// </summary>
        public List<NoiseObjectList_Command.PlacerAndLevel> OutputShrubPlacerList { get; private set; }
        public ShrubCreator_Command(Context context, List<NoiseObjectList_Command.PlacerAndLevel> shrubPlacerList)
        {
            Executor = new Invoker(() =>
            {
                Context.GameScene.ZalteVan.SuspendUpdate = true;
                try
                {
                    using (var f = new ShrubCreator(Context.GameScene.GameWorld.BillboardManagerManager, context, shrubPlacerList.ToArray()))
                    {
                        f.ShowDialog();
                        OutputShrubPlacerList = f.OutputPlacerList;
                    }
                }
                finally
                {
                    Context.GameScene.ZalteVan.SuspendUpdate = false;
                }
            });
        }
    }
}
