using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.Web.Script.Serialization;
using System.Collections;
using System.Threading;
using NetworkGame.LoginDialogs;
using NetworkGame.Packets;
using NetworkGame.Sessions;
using NetworkGame.Utility;
using NetworkGame.DataObjects;
using static NetworkGame.NetworkFacade.Game;

namespace NetworkGame.LobbyAndForum
{
    public class Lobby : ILobbyUI, IPacketParser
    {
        public bool UsingRoutingServer { get; private set; }

        public const string ConfirmOrRejectString = "CORJ:";
        const string PeerMsgStateString = "STATE:";
        const string PeerMsgChatString = "CHAT:";
        public const string LeaveLobbyString = "LEAVE:";

        public const int TcpGamePort = 1500;
        public const int DefaultLobbyPort = 1500;

        private int m_UsingLobbyPort;
        private int UsingLobbyPort { get { return m_UsingLobbyPort; } set { m_UsingLobbyPort = value; } }

        private readonly MyStateManager MyStateManager;
        private readonly LobbyTimers Timers;
        private readonly IPeerManager PeerManager;
        private readonly LobbyOfficialConnector OfficialConnector = new LobbyOfficialConnector();
        private readonly JsonMaker<Guy> JsonGuy = new JsonMaker<Guy>();
        private readonly JsonMaker<ConfirmOrRejectJoin> JsonMakerConfirmOrRejectJoin = new JsonMaker<ConfirmOrRejectJoin>();
        private readonly Guy MeGuy;
        private readonly string SettingsPath;
        private readonly string GameVersion;
        private string OurSerial { set; get; }

        private List<Guy> GuyList = new List<Guy>();
        private readonly List<LobbyGame> LobbyGames = new List<LobbyGame>();

        private readonly string LobbyloginXml = "LobbyLogin.xml";



        public static Action ForumInDemoModeMessaging;

        #region Get/Set address and port lobby methods.

        public List<AddressAndPort> GetGameServers()
        {
            return OfficialConnector.GetGameServers();
        }

        #endregion

        // This constructor is only for the very first lobby serial number prompt
        public Lobby(Guy meGuy, string ourSerialDefault, string settingsPath, String gameVersion)
        {
            this.MeGuy = meGuy;
            SettingsPath = settingsPath;
            GameVersion = gameVersion;
            OurSerial = ourSerialDefault;
            MyStateManager = new MyStateManager(meGuy, this);
            Timers = new LobbyTimers(this);
            LobbyOfficialConnector.StatusMessaging += LobbyOfficialConnector_StatusMessageHandler;
            UsingRoutingServer = true;
            if (UsingRoutingServer)
            {
                PeerManager = new RoutedPeerManager(OfficialConnector);
            }
            else
            {
                PeerManager = new PeerManager(meGuy, UsingLobbyPort);
            }
            PeerManager.Subscribe(LobbyPeerConnector_StatusMessageUpdateHandler, this);
        }

        #region delegates, status function registering and handlers

        // Used by PeerManager to broadcast messages back to Lobby for forward messaging to the user.
        private void LobbyPeerConnector_StatusMessageUpdateHandler(String msg)
        {
            if (StatusMessaging != null)
            {
                StatusMessaging(msg);
            }
        }

        // Used by LobbyOfficialConnector to broadcast debug and status messages back to the user.
        private void LobbyOfficialConnector_StatusMessageHandler(String msg)
        {
            if (StatusMessaging != null)
            {
                StatusMessaging(msg);
            }
        }

        private void DebugMessaging(String msg)
        {
            // Debug messaging only used in windows client.
            if (StatusMessaging != null)
            {
                StatusMessaging(msg);
            }
        }

        public bool IsSuspended { get; set; }
        #endregion

        bool ILobbyUI.ConnectToLobby(ref string login, out string password, String version)
        {
            password = null;

            if (SettingsPath != null )
            {
                var xmlS = new XmlSerializer<LoginData>();
                string xmlName = System.IO.Path.Combine(SettingsPath, LobbyloginXml);
                LoginData loginData = xmlS.Read(xmlName);
                if (loginData != null)
                {
                    m_UsingLobbyPort = loginData.LobbyPort;
                    password = loginData.Password;
                    OurSerial = loginData.Serial;
                    login = loginData.Login;
                }
                else
                {
                    m_UsingLobbyPort = DefaultLobbyPort;
                }

            }

            // There should always be a serial number, even if it is what came in as a default.
            PromptForSerialNumber();
            if (OurSerial == null)
            {
                EndSplash();
                login = null;
                password = null;
                return false;
            }
            DebugMessaging("Serial: " + OurSerial + Environment.NewLine);

            StartSplash("Validating Serial Number...");
            if (OfficialConnector.VerifySerialNumberAndPromptForLoginAndPassword(OurSerial, GameVersion , ref login, ref password, ref m_UsingLobbyPort))
            {
                EndSplash();
            }
            else
            {
                EndSplash();
                return false;
            }

            ChangeSplash("Connecting to Lobby...");
            string actualAddress;
            if (!OfficialConnector.LoginUser(OurSerial, login, password, UsingLobbyPort, out actualAddress ))
            {
                EndSplash();
                return false;
            }
            Password = password;
            if (SettingsPath != null )
            {
                var ld = new LoginData(login, password, UsingLobbyPort, OurSerial);
                var xmlS = new XmlSerializer<LoginData>();
                string xmlName = System.IO.Path.Combine(SettingsPath, LobbyloginXml);
                xmlS.Write(xmlName, ld);
            }

            MeGuy.Name = login;
            MeGuy.Version = version;
            MeGuy.AddressAndPort = new AddressAndPort(actualAddress , UsingLobbyPort);
            MeGuy.JoiningAddressAndPort = null;
            MeGuy.HostingGameName = null;

            Suid us;
            if ( OfficialConnector.FindServers())
            {
                ChangeSplash("Polling Lobby...");
                PeerManager.PollLobbyForOtherUsers();
                us = OfficialConnector.FindSuid(MeGuy.AddressAndPort);
                if (us == null)
                {
                    // Logic problem, OfficialConnector should have control.
                    throw new Exception("ERROR: Lobby.php did not return SUID for " + MeGuy.Name);
                }
                DebugMessaging("Your SUID: " + us.Id + Environment.NewLine);
            }
            else
            {
                EndSplash();
                return false;
            }

            // Connect the UDP/UPnP connection.
            if (!PeerManager.ConnectToLobby(us, UpdateNetworkMessage, PacketPoppingHandler))
            {
                EndSplash();
                return false;
            }
  
            Timers.InitializeAndStart();
            MeGuy.Suid = us;
            SendStateToAll();

            // Logging on to the forum
            ChangeSplash("Logging In to Forum...");
            OfficialConnector.LoginForumUser(OurSerial, login, password, UsingLobbyPort, out actualAddress );
            OfficialConnector.ViewForum();
            EndSplash(); 

            return true;
        }

        // Called by PeerManager during the initialization of which, running under Method in another thread.
        private void UpdateNetworkMessage(String text)
        {
            if (StatusMessaging != null )
            {
                StatusMessaging(text);
            }
        }

        private void PromptForSerialNumber()
        {
            var window = new Window
                {
                    Title = "Serial Number",
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Height = 220,
                    Width = 450
                };
            var dlg = new PromptWpfDialog("Enter Serial Number", window, OurSerial);
            window.Content = dlg;
            window.ShowDialog();  // this is BLOCKING
            OurSerial = dlg.Response;
        }

        void ILobbyUI.SendChat(String msg)
        {
            string peerMsg = PeerMsgChatString + MeGuy.Name + "> " + msg + Environment.NewLine;
            PeerManager.Broadcast(peerMsg);
            ProcessPeerMessage(peerMsg);  // Always "echo" to "ourselves" into our queue before taking any action locally.
        }

        void ILobbyUI.HostGame(string gameName, string gameDirName, AddressAndPort hostingAddressAndPort)
        {
            MyStateManager.HostGame(gameName, gameDirName, hostingAddressAndPort);
        }

        void ILobbyUI.JoinGame(String hostAddress, int hostPort, Suid hostSuid)
        {
            MyStateManager.JoinGame(hostAddress, hostPort, hostSuid);
            SendStateToAll();
        }

        void ILobbyUI.CancelHostOrJoin()
        {
            MyStateManager.Cancel();
            SendStateToAll();
        }

        void ILobbyUI.LeaveTheLobby()
        {
            PeerManager.SendLeaveLobbyMessage(MeGuy);
            Timers.ShutOffTimers();
            OfficialConnector.LeaveTheLobby(OurSerial);
            NetworkFacade.Lobby.CloseLobby();
        }

        bool ILobbyUI.AmIHosting()
        {
            return MyStateManager.AmIHosting();
 }

        bool ILobbyUI.ViewForum(String id)
        {
            return OfficialConnector.ViewForum(id);
        }

        bool ILobbyUI.ViewForum()
        {
            return OfficialConnector.ViewForum();
        }

        bool ILobbyUI.ViewTopicForum(String id)
        {
            return OfficialConnector.ViewTopicForum(id);
        }

        void ILobbyUI.ReplyToTopicForum(String topicId, String text)
        {
            OfficialConnector.ReplyForum(topicId, text);
        }

        void ILobbyUI.NewTopicForum(String forumId, String topicName, String firstPost)
        {
            OfficialConnector.NewTopicForum(forumId, topicName, firstPost);
        }

        Guy ILobbyUI.GetMyGuy()
        {
            return MeGuy;
        }

        public event Action<String> Chatting;
        public event Action<List<LobbyGame>> GameListChanging;
        public event Action<List<Guy>> GuyListChanging;
        public event Action<String> StatusMessaging;
        public event Action<ConfirmOrRejectJoin, String> ConfirmOrRejectJoining;

        public void SendStateToAll()
        {
            // First, serialize data for other guys...
            string state = JsonGuy.Serialize(MeGuy);

            // Second broadcast meta-data with proper command (notice how it knows about
            // the details of the command implicitly and can act as a interpreter of sorts).
            string peerMsg = PeerMsgStateString + state;
            PeerManager.Broadcast(peerMsg);

            // Third, always "echo" to "ourselves" into our queue before taking any other action locally.
            ProcessPeerMessage(peerMsg);  // process echo'd message

        }

        public void TimerCallback(Object stateInfo, EventArgs eventArgs)
        {
            // Since we are using foreach and LINQ in the processing of messages received...
            // We cannot exit/return out early from the statements in the processing, which means we
            // must also be very careful to set flags such as IsBusy to false!
            if (TimerCallbackIsBusy)
            {
                return;
            }
            TimerCallbackIsBusy = true;

            CheckIncomingMessages();

            // Now process the queued (packetized) messages.
            string messages;
            lock (PacketQueue)
            {
                while (PacketQueue.Count > 0)
                {
                    messages = PacketQueue.Dequeue();
                    ProcessPeerMessageAndMaintainGuyAndGameLists(messages);
                }
            }
            if (TimerCount % 11 == 0 || ShouldWeSendStateForJoinRequestNow())
            {
                SendOurStateToAll();
            }
            TimerCount++;
            TimerCallbackIsBusy = false;

            RebuildGuyAndGamerListsIfNecessary();
        }

        private int TimerCount = 0;
        private bool TimerCallbackIsBusy = false;

        // This ensures we only RebuildGameList when we KNOW the process has ended.
        private bool GuyListDirty = false;
        private bool GameListDirty = false;


        // PollTimerCallback is started at the end of ConnectToLobby() in its own separate timer
        private bool PollTimerCallbackIsBusy = false;

        public void PollTimerCallback(Object stateInfo, EventArgs eventArgs)
        {
            if (PollTimerCallbackIsBusy)
            {
                return;
            }
            PollTimerCallbackIsBusy = true;
            if (!string.IsNullOrEmpty(Password))
            {
                PollLobby(Password);
            }
            PollTimerCallbackIsBusy = false;
        }

        private void CheckIncomingMessages()
        {
            if ( IsSuspended )
            {
                // We are not doing any work while suspended.
                return;
            }

            string msg;
            int iReceivePktBatchLimit = 25;
            do
            {
                msg = PeerManager.Receive();
                ProcessPeerMessage(msg);
                if (msg == null)
                {
                    break;
                }
            } while (--iReceivePktBatchLimit > 0);
            
            RebuildGuyAndGamerListsIfNecessary();
        }

        private void RebuildGameList()
        {
            // Has to be re-entrant!!!
            if (IsSuspended)
            {
                // We are not doing any work while suspended.
                return;
            }

            LobbyGames.Clear();
            String joiner;
            lock (GuyList)
            {
                foreach (Guy host in GuyList)
                {
                    if (!string.IsNullOrEmpty(host.HostingGameName))
                    {
                        joiner = "";
                        // We don't want to process a guy in here unless he is confirmed as a host, even though the list
                        // of guys who have sent in "state" assume that if they're a guy they are a host.
                        foreach (Guy guy in GuyList)
                        {
                            if (guy.JoiningAddressAndPort == host.HostingAddressAndPort &&
                                guy.JoinConfirmed && guy.JoiningSuid == host.Suid && guy.Suid != host.Suid)
                            {
                                joiner = guy.Name;
                            }
                        }

                        int numPlayers = GuyList.Sum(x => (x.JoiningSuid == host.Suid || x.Suid == host.Suid) ? 1 : 0);

                        LobbyGames.Add(new LobbyGame(host.Name, joiner, host.Suid, host.HostingAddressAndPort, host.HostingGameName, host.HostingGameDir, numPlayers));
                    }
                }
            }
            if (GameListChanging != null)
            {
                GameListChanging(LobbyGames);
            }
        }

        public AddressAndPort GetGameServerAddress(String gameName, String hostName)
        {
            return PeerManager.GetGameAddress(gameName, hostName);
        }

        #region Private methods

        private bool ShouldWeSendStateForJoinRequestNow()
        {
            if ( IsSuspended )
            {
                // We are not doing any work while suspended.
                return false;
            }
            if (!string.IsNullOrEmpty(MeGuy.HostingGameName ))
            {
 int unused;
                int n = NoPlayersToConfirm(out unused);
                if (n > 0)
                {
                    return true; // Hurry up and tell the Joining players "Yes or No"
                }
            }
            return false;
        }

        // end any unconfirmed joining player
        private void SendOurStateToAll()
        {

            if (IsSuspended)
            {
                SendStateToAll();
                return;
            }
            if (!string.IsNullOrEmpty(MeGuy.HostingGameName))
            {
 int alreadyConfirmed;
                int n = NoPlayersToConfirm(out alreadyConfirmed);
                if (n < 0)
                {
                    lock (GuyList)
                    {
                        foreach (var guy in GuyList)
                        {
                            if (guy.JoiningAddressAndPort == MeGuy.HostingAddressAndPort && guy.JoiningSuid ==
                                MeGuy.Suid && guy.Name != MeGuy.Name)
                            {
                                guy.JoinConfirmed = false;
                            }
                        }
                    }
                }
                else if (n > 0)
                {
                    lock (GuyList)
                    {
                        foreach (var guy in GuyList)
                        {
                            if (n > 0 && guy.JoiningAddressAndPort == MeGuy.HostingAddressAndPort && guy.JoiningSuid ==
                                MeGuy.Suid && !guy.JoinConfirmed)
                            {
                                guy.JoinConfirmed = true;
                                PeerManager.SendConfirmOrRejectJoin(MeGuy, guy, true, StatusMessaging);  // Finalize connection between two clients
                                n--;
                            }
                        }
                    }
                }
                lock (GuyList)
                {
                    foreach (var guy in GuyList)
                    {
                        if (guy.JoiningAddressAndPort == MeGuy.HostingAddressAndPort && guy.JoiningSuid ==
                            MeGuy.Suid && !guy.JoinConfirmed)
                        {
                            PeerManager.SendConfirmOrRejectJoin(MeGuy, guy, false , StatusMessaging ); // Finalize blacklisting
                        }
                    }
                }
            }

            SendStateToAll();
        }

        // Determines how further to lock things down.
        private int NoPlayersToConfirm(out int alreadyConfirmedGuys)
        {

            lock (GuyList)
            {
                alreadyConfirmedGuys = GuyList.Count(g => (g.JoiningAddressAndPort == MeGuy.HostingAddressAndPort && g.JoiningSuid ==
                                                          MeGuy.Suid && g.JoinConfirmed));
            }
            var playersRequestingJoin = 2 - alreadyConfirmedGuys - 1;
            return playersRequestingJoin;
        }
        #endregion

        private void PollLobby(String password)
        {
            Password = password;
            OfficialConnector.PingTheLobby(OurSerial, MeGuy.Name, password);
            if (IsSuspended)
            {
                return;
            }
            PeerManager.PollLobbyForOtherUsers();
        }

        String Password;

        private void StartSplash(String msg)
        {
            SplashWindow = new Window
            {
                Title = "Message",
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Height = 220,
                Width = 450,
                Content = new MsgSplash(msg)
            };
            SplashWindow.Show();

        }

        private void ChangeSplash(String msg)
        {
            if (SplashWindow != null)
            {
                EndSplash();
            }
            StartSplash(msg);
        }

        private void EndSplash()
        {
            if (SplashWindow != null)
            {
                SplashWindow.Close();
                SplashWindow = null;
            }
        }

        private Window SplashWindow;

        #region Static private helper methods



        bool ProcessPeerMessage(string stringData)
        {
            if (IsSuspended)
            {
                // We are not doing any work while suspended.
                return false;
            }

            //  A "fresh" copy of the local guy list and game list must always happen first.
            List<Guy> newGuyList;

            lock (GuyList)
            {
                newGuyList = new List<Guy>(GuyList);
            }

            // Then, we need to lock on any/all peer messages being investigated because the entire involved process must run atomically!
            lock (_Locker)
            {
                bool gotSomething = false; // assume we didn't process anything of import here

                if (stringData != null)
                {
                    if (stringData.StartsWith(LeaveLobbyString))
                    {
                        string name = stringData.Remove(0, LeaveLobbyString.Length);
                        newGuyList.RemoveAll(x => x.Name == name);
                        GuyListDirty = true;
                        GameListDirty = true;
                    }
                    else if (stringData.StartsWith(PeerMsgStateString))
                    {
                        string state = stringData.Remove(0, PeerMsgStateString.Length);

                        bool success;
                        Guy guy = JsonGuy.Deserialize(state, out success);
                        if (guy != null)
                        {
                            if (success)
                            {

                                guy.UpdateTime();

                                // So...we are 'hiding' the fact...
                                //    that we are processing the received Guy state from the Host Server...

                                bool keepLocalGuy = false;
                                if (guy.JoiningAddressAndPort == MeGuy.HostingAddressAndPort && guy.JoiningSuid ==
                                    MeGuy.Suid && !guy.JoinConfirmed)
                                {

                                    // copy the local guy "knowledge" of the joining guy into his "JSON-released" state!

                                    // Note that: "JoinConfirmed" values always come from where the 'guy' is...and that is idempotent...
                                    keepLocalGuy = newGuyList.Any(x => x.Name == guy.Name && x.JoiningAddressAndPort ==
                                        MeGuy.HostingAddressAndPort && x.JoiningSuid == MeGuy.Suid && x.JoinConfirmed);
                                }
                                if (!keepLocalGuy)
                                {
                                    newGuyList.RemoveAll(x => x.Name == guy.Name);
                                    newGuyList.Add(guy);
                                    // Note that: after this point, the guy instance that was created by process decode step above
                                    // is "gone"!
                                }
                                GameListDirty = true;
                                GuyListDirty = true;
                                gotSomething = true;
                            }
                        }
                    }
                    else if (stringData.StartsWith(PeerMsgChatString))
                    {
                        string msg = stringData.Remove(0, PeerMsgChatString.Length);
                        if (Chatting != null)
                        {
                            Chatting(msg);
                        }
                        gotSomething = true;
                    }
                    else if (stringData.StartsWith(ConfirmOrRejectString))
                    {
                        string data = stringData.Remove(0, ConfirmOrRejectString.Length);
                        bool success;
                        ConfirmOrRejectJoin corj = JsonMakerConfirmOrRejectJoin.Deserialize(data, out success);
                        if (corj != null)
                        {
                            if (success)
                            {
                                foreach (var guy in newGuyList.Where(x => x.JoiningAddressAndPort ==
                                    corj.AddressAndPortOfGame && x.JoiningSuid == corj.SuidOfHost && x.Name == corj.GuyNameWhoIsConfirmedOrRejected))
                                {
                                    guy.SetJoinConfirmed(corj.Confirmed);
                                    if (MeGuy.Name == guy.Name)
				                    {
                                        MeGuy.SetJoinConfirmed(corj.Confirmed);
                                        if (!corj.Confirmed)
                                        {
                                            MeGuy.Cancel();
                                            guy.Cancel(); // Clear the confirmation message
                                            // Not successful at actual game joining yet, but they are accepted as joiners in game
                                            DebugMessaging("YOUR REQUEST TO JOIN THE GAME FAILS." + Environment.NewLine);
                                        }
                                        else
                                        {
                                            DebugMessaging("GAME JOINED" + Environment.NewLine);
                                        }
                                    }
                                    GameListDirty = true;
                                    GuyListDirty = true;
                                }
                                string gameName = "";
                                foreach (var host in GuyList.Where(host => host.Suid == corj.SuidOfHost))
                                {
                                    gameName = host.HostingGameName;
                                }
                                if (ConfirmOrRejectJoining != null)
                                {
                                    ConfirmOrRejectJoining(corj, gameName);
                                    // It is no longer this class's job to show "final" message to user either way.
                                }
                                gotSomething = true;
                            }
                        }
                    }
                }
                // Finalize changes to the guy list
                lock (GuyList)
                {
                    GuyList = newGuyList;
                }

                return gotSomething;
            }
        }


        private bool ProcessPeerMessageAndMaintainGuyAndGameLists(string text)
        {
            bool retval = ProcessPeerMessage(text);
            RebuildGuyAndGamerListsIfNecessary();
            return retval;
        }

        private void RebuildGuyAndGamerListsIfNecessary()
        {
            // Removing an obsolete guy from the guy list is a very CPU-friendly operation.
            // Removing an obsolete guy from the game list is a very CPU-heavy operation.
            // Therefore, we want to make sure we call RebuildGameList only ONCE per MsgCheck processing cycle!
            if (GameListDirty)
            {
                RebuildGameList();
            }

            if (GuyListDirty)
            {
                lock (GuyList)
                {
                    GuyList.RemoveAll(x => x.UpdateTimedOut());
                    if (GuyListChanging != null)
                    {
                        GuyListChanging(GuyList);
                    }
                }
            }
            GuyListDirty = false;
            GameListDirty = false;
        }

        #endregion


        public bool Parse(String packet)
        {
            if (IsSuspended)
            {
                // We are not doing any work while suspended.
                return false;
            }
            lock (PacketQueue)
            {
                PacketQueue.Enqueue(packet);
            }
            return true;
        }

        readonly Queue<string> PacketQueue = new Queue<string>();

        private static readonly object _Locker = new object();

        // Causes the packet's "receive event handler" to basically do nothing.
        private void PacketPoppingHandler(String text)
        {
            if ( IsSuspended )
            {
                // We are not doing any work while suspended.
                return;
            }
            lock (PacketQueue)
            {
                PacketQueue.Enqueue(text);
            }
        }
    }
}
