/*
 * Command that puts the moving piece into fire mode by marking every hex that is neither a direct
 * nor an indirect fire hex as invalid, then queuing a hex pick and an attack on the picked hex.
 */
using System;
using System.Linq;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers;
using ZalteVan.Controllers.GameStates;
using ZalteVan.Controllers.GameStates.PlayerInput;
using ZalteVan.Controllers.Network;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Decals;
using Microsoft.Xna.Framework;
using KeyboardState = Microsoft.Xna.Framework.Input.KeyboardState;
using MouseState = Microsoft.Xna.Framework.Input.MouseState;
using PlayerInputState = ZalteVan.Controllers.GameStates.PlayerInput.PlayerInputState;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class EnterFireMode_Command : ICommand
    {
        public EnterFireMode_Command(PlayerInputState state, UserInterface userInterface)
        {
            Invoker executor = delegate
                                   {
                                       // Does nothing without a moving piece or while a bonus move
                                       // is in progress.
                                       if (Context.MovingPiece != null && !state.PerformingBonusMove)
                                       {
                                           Context.Machine.PickSomethingState.PrepareToSwitchTo(
                                               PickSomethingState.WhatPick.Hex, false, null);
                                           // FindTargets must run first because the loop below
                                           // reads the fire hex sets it fills.
                                           Context.MovingPiece.Attacker.FindTargets(Context);
                                           Context.GameScene.LineOfSight.InvalidHexes.Clear();
                                           // Invalid hexes are the complement of the fire hexes,
                                           // so the pick can only land on a direct or indirect
                                           // target.
                                           foreach (MapCoord check in Context.HexMap.GetAllCoordsInIndex())
                                           {
                                               if (!Context.GameScene.LineOfSight.FireHexes.Keys.Contains(check) &&
                                                   !Context.GameScene.LineOfSight.IndirectFireHexes.Keys.Contains(check))
                                               {
                                                   Context.GameScene.LineOfSight.InvalidHexes.Add(check);
                                               }
                                           }
                                           // Queue order matters: the pick state must finish
                                           // before the attack command reads its choice.
                                           Context.Machine.CommandQueueState.Enqueue(new PopPickState_Command(Context.ActivePlayer,
                                                                                                              Context.GameScene.
                                                                                                                  LineOfSight.
                                                                                                                  InvalidHexes,
                                                                                                              null,
                                                                                                              Resources.
                                                                                                                  EnterFireMode_Command_EnterFireMode_Command_Choose_Location_to_Attack));
                                           Context.Machine.CommandQueueState.Enqueue(new AttackLocationFromPickState_Command(
                                                                                                              userInterface));
                                           // Pushing the command queue state starts processing the
                                           // two queued commands.
                                           Context.Machine.PushStateCommand((int)GameSceneStateMachine.States.CommandQueue).Execute();
                                       }
                                   };
            Executor = executor;
        }
    }
}
