/*
 * Extends System.Timers.Timer with a lock-guarded Calling flag that Elapsed handlers set while
 * their callback runs.
 */
using System;
using System.Timers;

namespace NetworkGame.LobbyAndForum {

    public class CallingTimer : Timer {
        /// <summary>
        /// The lock object is static, so every CallingTimer instance reads and writes its own flag
        /// through one shared lock.
        /// </summary>
        private static readonly Object _locker = new Object();

        private bool m_Calling = false;

        public CallingTimer(double interval) : base(interval) { }

        public bool Calling {
            get {
                bool value;
                lock (_locker) {
                    value = m_Calling;
                }
                return value;
            }
            set {
                lock (_locker) {
                    m_Calling = value;
                }
            }
        }
    }
}
