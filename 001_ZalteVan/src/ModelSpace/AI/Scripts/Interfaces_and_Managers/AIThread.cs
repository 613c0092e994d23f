/*
 * Runs the active player's AI input routine on its own background thread and lets the caller poll
 * it. Execute starts the thread, IsRunning reports whether it is still alive, and
 * IsSkippingWhenDone then gives a countdown of update calls to skip.
 */
using System.Threading;
using Microsoft.Xna.Framework;
using ZalteVan.ModelSpace.ContextSpace;

namespace ZalteVan.ModelSpace.AI.Scripts.Interfaces_and_Managers
{
    class AIThread
    {
        Thread Thread;
        int SkipUpdatesWhenAiIsDone;

        public void Execute(Context context)
        {
            context.ActivePlayer.AI.SetContext(context);
            Thread = new Thread(context.ActivePlayer.AI.ExecutePlayerInput);
            Thread.Start();
            // Reset on every Execute, so each of the next 30 calls to IsSkippingWhenDone returns
            // true before it starts returning false.
            SkipUpdatesWhenAiIsDone = 30;
        }

        public bool IsRunning()
        {
            if (Thread == null)
                return false;
            return Thread.IsAlive;
        }

        public bool IsSkippingWhenDone()
        {
            if (SkipUpdatesWhenAiIsDone > 0)
            {
                SkipUpdatesWhenAiIsDone--;
                return true;
            }
            return false;
        }

        public void Abort()
        {
            Thread.Abort();
        }
    }
}
