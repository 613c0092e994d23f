/*
 * Drives the lobby with two timers. One fires every second and calls Lobby.TimerCallback, and the
 * other fires every thirty seconds and calls Lobby.PollTimerCallback. Each handler skips a tick
 * while its previous callback is still marked as running. ShutOffTimers stops only the timers that
 * InitializeAndStart has created.
 */
using System.Timers;

namespace NetworkGame.LobbyAndForum {
    public class LobbyTimers {
        private const int PeriodMs          = 1000;
        private const int PollPeriodMs      = 30000;
        private CallingTimer Timer          = null;
        private CallingTimer PollTimer      = null;
        private readonly Lobby Lobby      = null;

        public LobbyTimers( Lobby lobby) {
            this.Lobby = lobby;
        }

        public void InitializeAndStart() {
            Timer = new CallingTimer( PeriodMs);
            Timer.Elapsed += TimerOnElapsed;
            Timer.Start();
            PollTimer = new CallingTimer( PollPeriodMs);
            PollTimer.Elapsed += PollTimerOnElapsed;
            PollTimer.Start();
        }

        private void TimerOnElapsed( object sender, ElapsedEventArgs elapsedEventArgs) {
            // System.Timers.Timer raises Elapsed on thread-pool threads, so a slow callback can
            // overlap the next tick, and this check drops the overlapping call.
            if (Timer.Calling)
                return;

            Timer.Calling = true;
            Lobby.TimerCallback( sender, elapsedEventArgs);
            Timer.Calling = false;
        }

        private void PollTimerOnElapsed( object sender, ElapsedEventArgs elapsedEventArgs) {
            if (PollTimer.Calling)
                return;

            PollTimer.Calling = true;
            Lobby.PollTimerCallback( sender, elapsedEventArgs);
            PollTimer.Calling = false;
        }

        public void ShutOffTimers()  {
            if (Timer != null) {
                Timer.Stop();
            }
            if (PollTimer != null)  {
                PollTimer.Stop();
            }
        }
    }
}
