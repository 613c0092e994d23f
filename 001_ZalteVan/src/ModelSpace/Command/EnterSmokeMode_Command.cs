/*
 * Command that starts smoke placement for the moving piece. CanDo asks a SmokeLocation_Command
 * with no hex. Executing it marks as invalid every hex that the piece cannot target by fire or
 * indirect fire, or where smoke cannot be placed. It then queues a hex-pick prompt with those
 * invalid hexes, followed by a smoke-drop command. Pushing the command-queue state makes the two
 * run in that order.
 */
using System;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class EnterSmokeMode_Command : ICommand
    {
        public EnterSmokeMode_Command(Controllers.Network.UserInterface userInterface)
        {
            CanDo =
                new Permitter(
                    () =>
                    new SmokeLocation_Command(DORVADEX.RandomNumbers.RandGen.GetRandom(), Context.MovingPiece, null).CanDo());
            Executor = (Invoker)(() =>
                                     {
                                         if (Context.MovingPiece == null)
                                         {
                                             return;
                                         }
                                         // The pick state is prepared for a hex pick before its
                                         // prompt is queued.
                                         Context.Machine.PickSomethingState.PrepareToSwitchTo(Controllers.GameStates.PickSomethingState.WhatPick.Hex, false, null);
                                         // Targets are found before the loop reads the FireHexes
                                         // and IndirectFireHexes tables of LineOfSight.
                                         Context.MovingPiece.Attacker.FindTargets(Context);
                                         // Cleared so invalid hexes left from an earlier pick do
                                         // not carry over.
                                         Context.GameScene.LineOfSight.InvalidHexes.Clear();
                                         foreach (var coord in Context.HexMap.GetAllCoordsInIndex())
                                         {
                                             // A hex is invalid unless it is in at least one fire
                                             // table and a SmokeLocation_Command for it can be
                                             // done; a hex in FireHexes where smoke cannot go is
                                             // still invalid.
                                             if ((!Context.GameScene.LineOfSight.FireHexes.Keys.Contains(coord) && !Context.GameScene.LineOfSight.IndirectFireHexes.Keys.Contains(coord)) ||
                                                 !new SmokeLocation_Command(DORVADEX.RandomNumbers.RandGen.GetRandom(), Context.MovingPiece, coord).CanDo())
                                             {
                                                 Context.GameScene.LineOfSight.InvalidHexes.Add(coord);
                                             }
                                         }

                                         Context.Machine.CommandQueueState.Enqueue(
                                             new PopPickState_Command(Context.ActivePlayer,
                                                                      Context.GameScene.LineOfSight.InvalidHexes,
                                                                      null, Properties.Resources.EnterSmokeMode_Command_EnterSmokeMode_Command_Place_Smoke));
                                         Context.Machine.CommandQueueState.Enqueue(new DropSmokeFromPickState_Command(userInterface));
                                         // Pushing rather than switching state lets the queued
                                         // commands run on top of the current state.
                                         Context.Machine.PushStateCommand((int)GameSceneStateMachine.States.CommandQueue).Execute();
                                     });
        }
    }
}
