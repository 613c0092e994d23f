/*
 * Builds the line-of-sight table on a worker thread while the game waits in a long-task state. The
 * invoker wraps the scene's BuildLOSTable in a new thread and installs a LongTaskState that holds
 * that thread and listens to the LOS report subject. It then pushes the LongTask state, hands the
 * context to the builder, and only after that starts the thread.
 */
using System.Collections.Generic;
using System.Threading;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.GameStates;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Map;
using Thread=System.Threading.Thread;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Command
{
    public class BuildLOSTable_Command : ICommand
    {
        public BuildLOSTable_Command()
        {
            Executor = new Invoker(() =>
                                       {
                                           var thread = new Thread(Context.GameScene.LineOfSight.BuildLOSTable);
                                           Context.Machine.LongTaskState = new LongTaskState(Resources.BuildLOSTable_Command_BuildLOSTable_Command_Building_Line_of_Sight_Data, true,
                                                                                             Context.GameScene,
                                                                                             Context, Context.Machine,
                                                                                             thread,
                                                                                             new List<Subject>{LineOfSight.LOSSubject}, 0);
                                           Context.Machine.PushStateCommand((int)GameSceneStateMachine.States.LongTask).Execute();
                                           // The context is handed over before Start, so the
                                           // worker thread already has it when it begins building.
                                           Context.GameScene.LineOfSight.SetContextForBuildLOSTable(Context);
                                           thread.Start();
                                       });
        }
    }
}
