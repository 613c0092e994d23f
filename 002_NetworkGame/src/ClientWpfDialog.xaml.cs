/*
 * Runs the client side of the game lobby. It takes a name and either a host address or
 * routing-server details, then joins the game through NetworkFacade.Game. It then shows players,
 * nations, handicap and chat until the host starts or the user cancels. Facade callbacks touch
 * controls only after marshalling onto the UI thread with Dispatcher.Invoke. After connecting, an
 * AddGamer packet is sent at once and repeated by a timer every five seconds. There are two close
 * paths: a host start only unsubscribes and closes the window, while cancelling also closes the
 * game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.DirectoryServices;
using NetworkGame.LobbyAndForum;
using NetworkGame.Packets;
using System.Globalization;

namespace NetworkGame
{
    public partial class ClientWpfDialog : UserControl
    {
        // Event:  Raised when the user cancels the client dialog.
        public static event Action Canceling;

        // Event:  Raised after the dialog's window has been closed.
        public static event Action WindowClosing;

        /// <summary>
        /// Hosting window; both close paths close it and then raise WindowClosing.
        /// </summary>
        private readonly System.Windows.Window Window;
        private readonly AddressAndPort HostAddressAndPort;
        private readonly Suid HostSuid;
        private readonly bool UsingRoutingServer;
        private readonly AddressAndPort AddressAndPortForRoutingServer;
        private readonly Suid OurSuidForRoutingServer;
        private readonly int? MustUsePort;
        /// <summary>
        /// When true, both checkbox handlers force ConnectCheckBox back to checked, so the user
        /// cannot disconnect from the dialog.
        /// </summary>
        private readonly bool MustConnect;
        /// <summary>
        /// When set, the name box is filled with this value and locked, and the constructor
        /// connects at once.
        /// </summary>
        private readonly string MustUseName;
        /// <summary>
        /// Only adds a warning banner to the chat box when connecting.
        /// </summary>
        private readonly bool HaveDifferentVersions;

        /// <summary>
        /// Direct-connection form with no host, no routing server and no forced port or name: the
        /// address comes from the local network listing and the user connects with the checkbox.
        /// </summary>
        public ClientWpfDialog(System.Windows.Window window, IEnumerable<string> playableNations)
            : this(window, null, null, false, null, null, false, false, null, playableNations, null, false)
        {
        }

        /// <summary>
        /// Nation names used both to fill NationListBox and to map a clicked entry, which may carry
        /// a player suffix, back to its nation.
        /// </summary>
        private readonly List<string> PlayableNations = new List<string>();

        public ClientWpfDialog(System.Windows.Window window, AddressAndPort hostAddressAndPort, Suid hostSuid, bool usingRoutingServer, AddressAndPort addressAndPortForRoutingServer, Suid ourSuidForRoutingServer, bool mustUsePort, bool mustConnect, string mustUseName, IEnumerable<string> playableNations, string scenarioName, bool haveDifferentVersions)
        {
            this.Window = window;
            HostAddressAndPort = hostAddressAndPort;
            HostSuid = hostSuid;
            UsingRoutingServer = usingRoutingServer;
            AddressAndPortForRoutingServer = addressAndPortForRoutingServer;
            OurSuidForRoutingServer = ourSuidForRoutingServer;

            // Must run before the named controls below are touched, since it creates them.
            InitializeComponent();

            MustConnect = mustConnect;
            MustUseName = mustUseName;
            HaveDifferentVersions = haveDifferentVersions;

            // This branch reads HostAddressAndPort.Port, so a forced port needs a non-null host
            // address.
            if (mustUsePort)
            {
                //
                // Our Client uses the host's port, so the connection controls are hidden.
                //
                PortTextBox.Text = HostAddressAndPort.Port.ToString(CultureInfo.InvariantCulture);
                PortTextBox.IsReadOnly = true;
                PortLabel.Visibility = Visibility.Hidden;
                PortTextBox.Visibility = Visibility.Hidden;
                AddressLabel.Visibility = Visibility.Hidden;
                AddressTextBox.Visibility = Visibility.Hidden;
                LocalAddressesLabel.Visibility = Visibility.Hidden;
                LocalAddressesComboBox.Visibility = Visibility.Hidden;
                ConnectCheckBox.Visibility = Visibility.Hidden;
            }

            PlayableNations = new List<string>(playableNations);
            UpdatePlayableNationsListBox(PlayableNations);

            // Subscribe to event handlers.
            NetworkFacade.Game.GamerListUpdatingHandler += GamerListBoxInvoker;
            NetworkFacade.Game.ScenarioNameUpdatingHandler += NetworkSession_ScenarioNameUpdatingHandler;
            NetworkFacade.Game.FacadeGamePacketParser.ServerCancelingHandler += PacketParser_ServerCancelingHandler;
            NetworkFacade.Game.FacadeGamePacketParser.ServerReadyingHandler += PacketParser_ServerReadyingHandler;

            // A known host address is used as it is; otherwise the combo box is filled from the
            // local network and a default address is chosen.
            if (hostAddressAndPort != null && !String.IsNullOrEmpty(hostAddressAndPort.Address))
            {
                AddressTextBox.Text = hostAddressAndPort.Address;
            }
            else
            {
                //
                // List the machines on the local network:
                //

                string firstLocalAddress = null;

                // The WinNT: provider lists domains or workgroups as children, with their machines
                // beneath them; every second-level entry except Schema is taken as a machine name.
                using (DirectoryEntry localMachine = new DirectoryEntry("WinNT:"))
                {
                    string hostName = System.Environment.MachineName;
                    foreach (DirectoryEntry entry in localMachine.Children)
                    using (entry)
                    {
                        foreach (DirectoryEntry child in entry.Children)
                        using (child)
                        {
                            if (child.Name == "Schema")
                                continue;
                            LocalAddressesComboBox.Items.Add(child.Name);
                            // The first machine that is not this one becomes the default; for
                            // example, children PC1 (this machine) and PC2 are both listed, but
                            // PC2 is picked.
                            if (child.Name != hostName && firstLocalAddress == null)
                            {
                                firstLocalAddress = child.Name;
                            }
                        }
                    }
                }

                // Setting SelectedItem fires LocalAddressesComboBox_SelectionChanged, which copies
                // the name into AddressTextBox. When no other machine is found, our own machine
                // name therefore becomes the address if it was listed, and the selection stays
                // empty if it was not.
                LocalAddressesComboBox.SelectedItem = firstLocalAddress ?? Environment.MachineName;

                if (firstLocalAddress != null)
                {
                    AddressTextBox.Text = firstLocalAddress;
                }
            }

            // Handicap range is 0 to 10 in whole steps, matching the 0 and 10 labels beside the
            // slider; snapping keeps the SetHandicap values integral.
            CapsSlider.Minimum = 0;
            CapsSlider.Maximum = 10;
            CapsSlider.Value = 0;
            CapsSlider.TickFrequency = 1;
            CapsSlider.IsSnapToTickEnabled = true;
            CapsSlider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.TopLeft;

            // The connection here happens during construction, before the scenario name below is
            // set, so the welcome text is already in the chat box when the dialog appears.
            if (!String.IsNullOrEmpty(MustUseName))
            {
                NameTextBox.Text = MustUseName;
                NameTextBox.IsReadOnly = true;
                ConnectToServer();
            }
            else
            {
                // The default name has the form user - machine, for example alice - PC2.
                NameTextBox.Text = System.Environment.UserName + " - " + System.Environment.MachineName;
            }

            if (!String.IsNullOrEmpty(scenarioName))
                ScenarioLabel.Text = scenarioName;
        }

        /// <summary>
        /// Rebuilds the nation list from scratch. A nation taken by a player is shown as Nation
        /// (Player), for example Germany (Alice); if several players claim it, the last one in the
        /// gamer list is shown.
        /// </summary>
        private void UpdatePlayableNationsListBox(IEnumerable<string> playableNations)
        {
            NationListBox.Items.Clear();

            foreach (string n in playableNations)
            {
                string playedByGamerName = null;
                // See if a gamer is playing this nation:
                var gamerList = NetworkFacade.Game.GetGamerList();
                foreach (var gamer in gamerList)
                {
                    if (gamer.PlayingNationName == n)
                        playedByGamerName = gamer.GamerName;
                }

                if (playedByGamerName == null)
                {
                    NationListBox.Items.Add(n);
                }
                else
                {
                    NationListBox.Items.Add(n + " (" + playedByGamerName + ")");
                }
            }
        }

        delegate void InvokingSetScenarioName(string name);
        /// <summary>
        /// Scenario-name callback; Invoke waits until the label has been updated on the UI thread.
        /// </summary>
        private void NetworkSession_ScenarioNameUpdatingHandler(String name)
        {
            Dispatcher.Invoke(new InvokingSetScenarioName(InvokeSetScenarioName), new object[] { name });
        }
        private void InvokeSetScenarioName(string name)
        {
            ScenarioLabel.Text = name;
        }

        delegate void ClosingDelegate();
        /// <summary>
        /// Host-ready callback, meaning the game is starting: the dialog closes but, unlike
        /// CloseAsCancel, the game connection is left open.
        /// </summary>
        private void PacketParser_ServerReadyingHandler()
        {
            Dispatcher.Invoke(new ClosingDelegate(InvokeClose));
        }
        private void InvokeClose()
        {
            // The timer exists only after a connect, hence the null check; stopping it ends the
            // AddGamer resends.
            if (AddOurGamerTimer != null)
                AddOurGamerTimer.Stop();

            NetworkFacade.Game.UnsubscribeFromGame(ChatInvoker, PacketListBoxInvoker);
            NetworkFacade.Game.GamerListUpdatingHandler -= GamerListBoxInvoker;
            NetworkFacade.Game.ScenarioNameUpdatingHandler -= NetworkSession_ScenarioNameUpdatingHandler;
            NetworkFacade.Game.FacadeGamePacketParser.ServerCancelingHandler -= PacketParser_ServerCancelingHandler;
            NetworkFacade.Game.FacadeGamePacketParser.ServerReadyingHandler -= PacketParser_ServerReadyingHandler;

            Window.Close();

            if (WindowClosing != null)
                WindowClosing();
        }

        /// <summary>
        /// Called when the server signals a cancel; the refresh ignores its argument, so null is
        /// passed.
        /// </summary>
        private void PacketParser_ServerCancelingHandler()
        {
            // Update gamers list.
            GamerListBoxInvoker(null);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Canceling is raised before the close, so listeners run while the connection is still
        /// open.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (Canceling != null)
                Canceling();

            CloseAsCancel();
        }

        /// <summary>
        /// A click toggles our claim: our own nation sends WontPlay, a free nation sends WillPlay,
        /// and another player's nation is ignored. Every path clears the selection so the same
        /// entry can be clicked again. Clearing fires this handler once more, and the SelectedItem
        /// null check ends that call.
        /// </summary>
        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // No gamer name means we are not connected, so claims are ignored.
            if (NetworkFacade.Game.OurGamerName == null)
                return;

            if (NationListBox.SelectedItem == null)
                return;

            // Entries may carry a player suffix, so the nation is found by prefix.
            string selectedNationName = FindPlayableNationFromStringThatStartsWithPlayableNation(NationListBox.SelectedItem.ToString());
            if (selectedNationName == null)
            {
                // Ignore clicks on blank space in listbox.
                NationListBox.SelectedItem = null;
                return;
            }

            string playedByGamerName = FindGamerPlayingNation(selectedNationName);

            // Clicking the nation we already hold releases it.
            if (playedByGamerName == NetworkFacade.Game.OurGamerName)
            {
                // Our gamer was already selected, thus we are NOT going to play by choosing it now, time for the computer to play!
                NetworkFacade.Game.SendAndConsumePacketForGame(new String[] { "WontPlay", NetworkFacade.Game.OurGamerName});

                NationListBox.SelectedItem = null;
                return;
            }
            else if (playedByGamerName != null)
            {
                // Someone else is playing, ignore the click.
                NationListBox.SelectedItem = null;
                return;
            }

            // Otherwise sendAndConsumePacket a "WillPlay|[gamer]|[nation]" packet.
            string[] aStrings = new string[3]; aStrings[0]="WillPlay"; aStrings[1]=NetworkFacade.Game.OurGamerName; aStrings[2]=selectedNationName;
            NetworkFacade.Game.SendAndConsumePacketForGame(aStrings);

            NationListBox.SelectedItem = null;

            return;
        }

        /// <summary>
        /// Returns the name of the first gamer whose PlayingNationName equals the nation, or null
        /// when none does.
        /// </summary>
        private string FindGamerPlayingNation(string nation)
        {
            var gamerList = NetworkFacade.Game.GetGamerList();
            foreach (var gamer in gamerList)
            {
                if (gamer.PlayingNationName == nation)
                    return gamer.GamerName;
            }

            return null;
        }

        /// <summary>
        /// Returns null when no nation is a prefix of the text. For example, with Finland and
        /// Finland-POW, the entry Finland (Bob) matches only Finland, while Finland-POW (Bob)
        /// matches both and yields Finland-POW.
        /// </summary>
        private string FindPlayableNationFromStringThatStartsWithPlayableNation(string selectedString)
        {
            string playableNationName = null;

            foreach (string nation in PlayableNations)
            {
                if (selectedString.StartsWith(nation)
                    && (playableNationName == null || nation.Length > playableNationName.Length))
                {
                    // Found it, but we need to keep going to find the longest one, in case both "Germany" and
                    // "GermanyCOH" are used as two distinct game nations.

                    // Longest string that starts wins.  i.e. "Finland-POW" will win compared to "Finland".
                    playableNationName = nation;
                }
            }

            return playableNationName;
        }

        private void GamersListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void FirefightNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void BkgImage_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Null until the first connect; both close paths stop it if present.
        /// </summary>
        System.Windows.Threading.DispatcherTimer AddOurGamerTimer;

        private void ConnectCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (MustConnect)
            {
                ConnectCheckBox.IsChecked = true;
                return;
            }

            ConnectToServer();
        }

        /// <summary>
        /// Validates the port and then the name; any error is written to the chat box and the
        /// method returns without connecting. The parsed port is used only for a direct connection.
        /// Both branches send AddGamer with the facade's gamer name, then the resend timer starts
        /// and the connection fields are locked.
        /// </summary>
        private void ConnectToServer()
        {
            int port;
            if (!int.TryParse(PortTextBox.Text, out port))
            {
                AppendError("PORT ERROR" + Environment.NewLine);
                return;
            }

            //
            // Check name that we are using...
            //
            string ourName = NameTextBox.Text;
            if (String.IsNullOrEmpty(ourName))
            {
                AppendError("ERROR: Must enter name before connection can be made." + Environment.NewLine);
                return;
            }

            // Via the routing server: connect with our own SUID, set the host's SUID as the
            // target, then announce ourselves with AddGamer.
            if (UsingRoutingServer)
            {
                AppendError("Connect: " + AddressAndPortForRoutingServer.Address + ":" + AddressAndPortForRoutingServer.Port + Environment.NewLine);
                AppendError("Our SUID: " + OurSuidForRoutingServer.Id + Environment.NewLine);
                AppendError("Target SUID: " + HostSuid.Id + Environment.NewLine);

                NetworkFacade.Game.ConnectToGameOnTorletroRoutingServer(AddressAndPortForRoutingServer.Address,
                    AddressAndPortForRoutingServer.Port, OurSuidForRoutingServer, ourName, ChatInvoker, PacketListBoxInvoker);
                NetworkFacade.Game.SetTarget(HostSuid);
                NetworkFacade.Game.SendAndConsumePacketForGame(new Packet(new String[] { "AddGamer", NetworkFacade.Game.OurGamerName }));
            }
            else
            {
                NetworkFacade.Game.MakeUsAClient(AddressTextBox.Text, port, ourName, ChatInvoker, PacketListBoxInvoker);
                NetworkFacade.Game.SendAndConsumePacketForGame(new Packet(new String[] { "AddGamer", NetworkFacade.Game.OurGamerName })); 
            }

            //
            // Resend our AddGamer packet every 5 seconds, because we are not really sure how many times the host may
            // have erased our state, or performed some other "clean up the session cruft"
            // operation that left this client behind.
            //
            AddOurGamerTimer = new DispatcherTimer();
            AddOurGamerTimer.Interval = TimeSpan.FromSeconds(5);
            AddOurGamerTimer.Tick += addOurGamerTimer_Tick;
            AddOurGamerTimer.Start();

            AppendError("--------------------------------------------" + Environment.NewLine);
            AppendError("Welcome to the 'Conflict of Heroes' multiplayer client screen." + Environment.NewLine);
            AppendError("After you connect successfully to the server, please select a faction from the list of nations above.  "
                + "The server player will not be able to begin a game until all players have chosen a faction." + Environment.NewLine);
            if (HaveDifferentVersions)
            {
                AppendError("********************************************" + Environment.NewLine);
                AppendError("WARNING:  You and the other player are using different versions of the game.  This may cause game-play issues or game stability problems." + Environment.NewLine);
                AppendError("********************************************" + Environment.NewLine);
            }
            // Name, address and port are locked while connected and unlocked again on disconnect.
            SetReadOnlyOnConnectionChanged(true);                      
        }

        void addOurGamerTimer_Tick(object sender, EventArgs e)
        {
            NetworkFacade.Game.SendAndConsumePacketForGame(new Packet(new String[] { "AddGamer", NetworkFacade.Game.OurGamerName }));
        }

        private void SetReadOnlyOnConnectionChanged(bool isReadOnly)
        {
            NameTextBox.IsReadOnly = isReadOnly;
            PortTextBox.IsReadOnly = isReadOnly;
            AddressTextBox.IsReadOnly = isReadOnly;
        }

        /// <summary>
        /// Unchecking disconnects through CloseGame and unlocks the fields, then refreshes both
        /// lists from whatever gamer list the facade now returns.
        /// </summary>
        private void ConnectCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            //
            // Required to be connected to host.
            //

            if (MustConnect)
            {
                ConnectCheckBox.IsChecked = true;
                return;
            }

            //
            // Disconnect
            //
            if (AddOurGamerTimer != null)
                AddOurGamerTimer.Stop();
            NetworkFacade.Game.CloseGame();
            SetReadOnlyOnConnectionChanged(false);
            UpdateGamerListBox();
        }
        
        /// <summary>
        /// Chat text is prefixed with our name, for example Alice: hello, and the entry box is
        /// cleared after sending.
        /// </summary>
        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            NetworkFacade.Game.SendAndConsumePacketForGame(new String[] { "Chat", NetworkFacade.Game.OurGamerName + ": " + EntryTextBox.Text });
            EntryTextBox.Text = "";
        }

        private void SendText(string text)
        {
            NetworkFacade.Game.SendAndConsumePacketForGame(new String[] { "Chat", NetworkFacade.Game.OurGamerName + ": " + EntryTextBox.Text });
            EntryTextBox.Text = "";
        }

        /// <summary>
        /// Enter arrives as a carriage return in KeyChar.
        /// </summary>
        private void OnEntryTextBoxKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r') // Enter
            {
                NetworkFacade.Game.SendAndConsumePacketForGame(new String[] { "Chat", NetworkFacade.Game.OurGamerName + ": " + EntryTextBox.Text });
                EntryTextBox.Text = "";
            }
        }

        private delegate void UpdateChatCallback(string text);
        /// <summary>
        /// Passed to the connect calls as the chat callback; Invoke blocks the caller until the
        /// text has been appended on the UI thread.
        /// </summary>
        private void ChatInvoker(string m)
        {
            ChatTextBox.Dispatcher.Invoke(
                new UpdateChatCallback(UpdateChat),
                new object[] { m });
        }

        private void UpdateChat(string m)
        {
            ChatTextBox.AppendText(m);
            ChatTextBox.ScrollToEnd();
        }

        /// <summary>
        /// Writes local status text to the chat box only: nothing is sent and, unlike UpdateChat,
        /// the view is not scrolled.
        /// </summary>
        private void AppendError(string m)
        {
            ChatTextBox.AppendText(m);
        }

        public delegate void UpdatePacketListBoxCallback(string text);
        private void PacketListBoxInvoker(string m)
        {
        }

        private void UpdatePacketListBox(string m)
        {
        }

        private delegate void UpdateGamerListBoxCallback();
        /// <summary>
        /// Gamer-list callback: the name is ignored and the whole list is rebuilt. An
        /// InvalidOperationException from the dispatch is swallowed, so that refresh is simply
        /// dropped.
        /// </summary>
        private void GamerListBoxInvoker(String newGamerName)
        {
            try
            {
                GamerListBox.Dispatcher.Invoke(
                    new UpdateGamerListBoxCallback(UpdateGamerListBox),
                    (object[])null);
            }
            catch (System.InvalidOperationException)
            {
                // Do nothing.
            }
        }

        /// <summary>
        /// Each line is the gamer name, then the nation in parentheses if any, then the handicap
        /// when above zero, for example Alice (Germany) CAPs +3. The nation list is rebuilt
        /// afterwards so both views agree.
        /// </summary>
        private void UpdateGamerListBox()
        {
            GamerListBox.Items.Clear();
            List<NetworkGame.Gamers.GamerData> gamerList = NetworkFacade.Game.GetGamerList();
            foreach (var g in gamerList)
            {
                string addString = "";
                if (!string.IsNullOrEmpty(g.PlayingNationName))
                {
                    addString = g.GamerName + " (" + g.PlayingNationName + ")";
                }
                else
                {
                    addString = g.GamerName;
                }

                if (g.Handicap > 0)
                {
                    addString += " CAPs +" + g.Handicap;
                }

                GamerListBox.Items.Add(addString);
            }

            UpdatePlayableNationsListBox(PlayableNations);
        }

        /// <summary>
        /// Also fires when the constructor sets the default selection.
        /// </summary>
        private void LocalAddressesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LocalAddressesComboBox.SelectedItem != null)
            {
                AddressTextBox.Text = LocalAddressesComboBox.SelectedItem as String;
            }
        }

        /// <summary>
        /// Before connecting, the slider is pinned to 0; that reset fires this handler again, which
        /// returns at the same check. Once connected, each snapped value is sent as
        /// SetHandicap|name|value, for example a value of 3 is sent as the text 3.
        /// </summary>
        private void CapsSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (NetworkFacade.Game.OurGamerName == null)
            {
                CapsSlider.Value = 0;
                return;
            }
            NetworkFacade.Game.SendAndConsumePacketForGame(new String[] { "SetHandicap", NetworkFacade.Game.OurGamerName, Convert.ToString(CapsSlider.Value) });
        }

        /// <summary>
        /// Cancel path: besides stopping the timer and unsubscribing, it closes the game
        /// connection, then closes the window and raises WindowClosing.
        /// </summary>
        public void CloseAsCancel()
        {
            if (AddOurGamerTimer != null)
                AddOurGamerTimer.Stop();

            NetworkFacade.Game.UnsubscribeFromGame(ChatInvoker, PacketListBoxInvoker);
            NetworkFacade.Game.CloseGame();
            NetworkFacade.Game.GamerListUpdatingHandler -= GamerListBoxInvoker;
            NetworkFacade.Game.ScenarioNameUpdatingHandler -= NetworkSession_ScenarioNameUpdatingHandler;
            NetworkFacade.Game.FacadeGamePacketParser.ServerCancelingHandler -= PacketParser_ServerCancelingHandler;
            NetworkFacade.Game.FacadeGamePacketParser.ServerReadyingHandler -= PacketParser_ServerReadyingHandler;

            Window.Close();

            if (WindowClosing != null)
                WindowClosing();
        }

        private void PortTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
