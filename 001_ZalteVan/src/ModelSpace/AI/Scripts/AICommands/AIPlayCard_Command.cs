/*
 * Plays one card for the AI as a serializable command that does nothing until its Invoker runs.
 * When it runs, it checks the card's pre-pick step, announces the card, marks it as the card being
 * resolved and runs the pre-pick step. It then shows a target effect for the piece or hex held by
 * the pick state and runs the post-pick step.
 */
using System;
using ZalteVan.Controllers;
using ZalteVan.ModelSpace.Command;
using ZalteVan.Controllers.Reports;

namespace ZalteVan.ModelSpace.AI.Scripts.AICommands
{
    [Serializable]
    class AIPlayCard_Command : ICommand
    {
        public AIPlayCard_Command(CohCards ca)
        {
            Executor = new Invoker(() =>
            {
                var h = Context.ActivePlayer.Name;

                // If the pre-pick AI check returns false, the card is not announced and neither
                // step runs.
                if (ca.GetPrePickCommand().AIExecute())
                {
                    var mess = string.Format (Properties.Resources.AIPlayCard_Command_AIPlayCard_Command_Playing__0_, ca.Name);
                    CardSubject.Report( mess, ReportColors.CardColor);

                    // The clear comes first so that it does not wipe the card set on the next
                    // line.
                    Context.GameScene.CardManager.Process.Clear();
                    Context.GameScene.CardManager.Process.CardResolvingNow = ca;

                    ca.GetPrePickCommand().Execute();

                    // The piece and the hex are checked separately, so both get an effect when
                    // both are set.
                    if (Context.Machine.PickSomethingState.PickPiece != null)
                    {
                        EmitterLibrary.CardTarget(Context.GameTime, Context.Machine.PickSomethingState.PickPiece.WorldPos);
                    }
                    
                    if (Context.Machine.PickSomethingState.PickHex != null)
                    {
                        EmitterLibrary.CardTarget(Context.GameTime, Context.Machine.PickSomethingState.PickHex.Value);
                    }
                    
                    var command = ca.GetPostPickCommand();
                    command.Execute();
                }
            }
            );
        }
    }
}
