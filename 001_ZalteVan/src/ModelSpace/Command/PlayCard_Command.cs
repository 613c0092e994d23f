/*
 * Builds a command that plays one card. It has a guard that checks the active side can afford the
 * card's costs, and an action that marks the card as resolving, queues its follow-up commands,
 * charges its costs and runs the command queue. The queue receives the card's pre-pick command
 * first. For cards that need a target, a command that pops the pick state follows. The post-pick
 * command goes last. Costs are charged at once while the action runs, before any queued command
 * executes.
 */
using System;

using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Controllers;
using ZalteVan.Controllers.GameStates;
using XNAnimation.Effects;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ModelSpace.Pieces;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ViewSpace.GUI;
using Color = Microsoft.Xna.Framework.Graphics.Color;
namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    class PlayCard_Command:ICommand
    {
        /// <summary>
        /// Both delegates capture the card passed here, so the guard and the action always act on
        /// that same card.
        /// </summary>
        public PlayCard_Command(CohCards card)
        {
             CanDo = () =>
                         {
                             // Each cost passes when it is zero or affordable, and the either-or
                             // cost passes if APs or Caps alone covers it. Example: APCost 2,
                             // CapCost 0 and ApOrCapCost 3, with 2 APs and 4 Caps, give true.
                             if ((card.APCost == 0 || card.APCost <= Context.APs) &&
                                 (card.CapCost == 0 || card.CapCost <= Context.Caps) &&
                                 (card.ApOrCapCost == 0 || card.ApOrCapCost <= Context.Caps || card.ApOrCapCost <= Context.APs))
                                 return true;
                             return false;
                         };
            Executor = () =>
                           {
                    
                                   var txt = String.Format(Properties.Resources.PlayCard_Command_PlayCard_Command_Playing__0_, card.Name);
                    CardSubject.Report(txt);
                               // Clearing the process first stops state from an earlier card
                               // carrying over before this card is marked as resolving.
                               Context.GameScene.CardManager.Process.Clear();
                               Context.GameScene.CardManager.Process.CardResolvingNow = card;
                               
                               Context.Machine.CommandQueueState.Enqueue(card.GetPrePickCommand());

                               // POP THE INVALID HEXES STUFF IF NEED BE
                               // NOTE THAT WE DO NOT HAVE TO PEEK OR POP A WholeHexMask BECAUSE WE KNOW WE'RE PLAYING A CARD
                               // THAT IS STATIC FROM THE CARD HAND HERE AND NOW.
                    if (card.MustSelectHex || card.MustSelectPiece)
                    {
                        // The pick is for a hex when the card needs one, otherwise for a piece.
                        // The callback gets the game time and the chosen world position.
                        Context.Machine.PickSomethingState.PrepareToSwitchTo(
                                    card.MustSelectHex ? PickSomethingState.WhatPick.Hex : PickSomethingState.WhatPick.Piece,
                                    true,
                                    (gameTime, worldCoord) =>
                                    {
                                       // spit out flying text at this point
                                       var gd = Context.GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
                                       var camera = Context.GameScene.ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;

                                        // When either service is missing, no text is shown, but
                                        // the target effect below still plays.
                                        if ((gd != null) && (camera != null))
                                        {
                                            // Projecting the origin under a translation to the
                                            // chosen world position gives that position's screen
                                            // point. The next line drops its depth.
                                            var pVector = gd.Viewport.Project(Vector3.Zero, camera.ProjectionMatrix, camera.ViewMatrix,
                                                                              Matrix.CreateTranslation((Vector3)worldCoord));
                                    
                                            var two = new Vector2(pVector.X, pVector.Y);
                                            // The card name floats upward in white for seven
                                            // seconds (TimeSpan of 0 days, 0 hours, 0 minutes, 7
                                            // seconds) and grows to 1.5 times its size.
                                            var flyer = new FlyingText(card.Name, two)
                                                            {
                                                                Color = Color.White,
                                                                Birth = gameTime,
                                                                StartColor = Color.White,
                                                                FinalColor = Color.White,
                                                                LifeTime = new TimeSpan(0, 0, 0, 7),
                                                                FinalScale = 1.5f,
                                                                Velocity = new Vector2(0, -150),

                                                            };
                                            

                                            FlyingTextManager.Add(gameTime, flyer);
                                        }
                                        // The target effect is skipped only for the card whose ID
                                        // is "LayLandMine".
                                        if (card.ID != "LayLandMine")
                                        EmitterLibrary.CardTarget(gameTime, worldCoord);
                                    });

                        // The pick state is popped for the card owner's player, using the hexes
                        // and pieces the process lists as invalid and a prompt that names the
                        // card.
                        var whosePiece = Context.PlayerManager[card.PlayerName];
                               Context.Machine.CommandQueueState.Enqueue(
                                   new PopPickState_Command(whosePiece,
                                                            Context.GameScene.CardManager.Process.InvalidHexList,
                                                            Context.GameScene.CardManager.Process.InvalidPieceList,
                                                            Properties.Resources.PlayCard_Command_PlayCard_Command_Playing_
                                                                + card.Name));
                    }
                    if (card.APCost > 0)
                                   Context.ModifyAPsForActivePiecesAsExpense(-card.APCost);
                               if (card.CapCost > 0)
                                   Context.Caps -= card.CapCost;
                               // An either-or cost comes from APs whenever they cover it in full,
                               // otherwise from Caps. Example: a cost of 2 with 1 AP and 5 Caps
                               // leaves 3 Caps. After this, the post-pick command is queued and
                               // the queue state is pushed and executed.
                               if (card.ApOrCapCost > 0)
                                   if (Context.APs >= card.ApOrCapCost)
                                       Context.ModifyAPsForActivePiecesAsExpense(-card.ApOrCapCost);
                                               else
                                       Context.Caps -= card.ApOrCapCost;

                               // see if we have to do something after the pick, too
                               Context.Machine.CommandQueueState.Enqueue(card.GetPostPickCommand());
                               // tell the command queue to execute this and whatever followed onto the queue
                               Context.Machine.PushStateCommand((int)GameSceneStateMachine.States.CommandQueue).Execute();
                           };
        }
    }
}
