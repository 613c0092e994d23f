/*
 * Carries a host's answer to a join request: the host's name and Suid, the address and port of the
 * game, the name of the player answered, and whether the join was confirmed.
 */
using NetworkGame.LobbyAndForum;
namespace NetworkGame.DataObjects {
    public class ConfirmOrRejectJoin {

        public string           HostName;
        public AddressAndPort   AddressAndPortOfGame;
        public Suid             SuidOfHost;
        public string           GuyNameWhoIsConfirmedOrRejected;
        public bool             Confirmed;

        public ConfirmOrRejectJoin() {
            // NOTE: Needed for JSON deserialization
        }
        /// <summary>
        /// Parameters arrive with the Suid before the game address, which is a different order from
        /// the field declarations.
        /// </summary>
        public ConfirmOrRejectJoin( string hostName, Suid suidOfHost, AddressAndPort addressAndPortOfGame, string guyNameWhoIsConfirmedOrRejected, bool confirmed) {
            HostName                        = hostName;
            AddressAndPortOfGame            = addressAndPortOfGame;
            SuidOfHost                      = suidOfHost;
            GuyNameWhoIsConfirmedOrRejected = guyNameWhoIsConfirmedOrRejected;
            Confirmed                       = confirmed;
        }
    }
}
