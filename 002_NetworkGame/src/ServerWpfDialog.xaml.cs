/*
 * Runs the host side of a multiplayer lobby through the static Game object. It starts or joins a
 * session, relays chat, lets each gamer claim or release a nation and set a handicap, and launches
 * the match. When Game reports a gamer-list or scenario-name change, the handlers pass it to the
 * UI thread with Dispatcher.Invoke. They rebuild the gamer and nation lists and show the start
 * button once every playable nation has a gamer. Nation and handicap choices are ignored while
 * Game.OurGamerName is null, so listening must begin first, either from the checkbox or from
 * MustListen in the constructor. Starting resends the final assignments and ServerReady, then
 * hands the scenario and chosen save file to the launcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Threading;
using Game = NetworkGame.NetworkFacade.Game;
using NetworkGame.Gamers;
using NetworkGame.Interfaces;
using NetworkGame.LobbyAndForum;
using NetworkGame.Packets;

namespace NetworkGame
{
    public partial class ServerWpfDialog : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Sentinel first entry of the save list; selecting it sets SaveGameFilename to null, which
        /// is what the launcher then receives as the save file.
        /// </summary>
        private const string NoSaveFile = "<Start New Game>";
        private readonly Window Window;
        private readonly ITcpGameLauncher Launcher;
        /// <summary>
        /// When true, BeginListening connects through the routing server with the stored SUID and
        /// address instead of hosting on the entered port.
        /// </summary>
        private readonly bool UsingRoutingServer;
        private readonly Suid OurSuidForRoutingServer;
        private readonly List<AddressAndPort> GameServers;
        /// <summary>
        /// Nations that must each be claimed before the start button appears; the constructor
        /// replaces this empty list with the caller's sequence.
        /// </summary>
        private readonly List<string> PlayableNations = new List<string>();
        /// <summary>
        /// Passed to the launcher on start; when null or empty, starting closes the window without
        /// calling the launcher.
        /// </summary>
        private readonly string MustUseScenarioFilename;
        private readonly AddressAndPort AddressAndPortForRoutingServer;
        /// <summary>
        /// When set, the port is fixed and the port, listen and external address controls are
        /// hidden.
        /// </summary>
        private readonly int? MustUsePort;
        /// <summary>
        /// Makes the constructor start listening and keeps the listen checkbox checked from then
        /// on.
        /// </summary>
        private readonly bool MustListen;
        private readonly string MustUseName;

        /// <summary>
        /// Save file name as listed, without its folder, or null for a new game; set only by the
        /// save list selection.
        /// </summary>
        public string SaveGameFilename
        {
            get;
            private set;
        }


        /// <summary>
        /// Static, so subscribers hear a cancel from any instance; it is raised before the cancel
        /// packet is sent and the window closes.
        /// </summary>
        public static event System.Action Canceling;

        //Convenience constructor for when we're in enetrgame and are the server
        public ServerWpfDialog(string myIpAddress, Window window, ITcpGameLauncher launcher, string scenarioName, IEnumerable<string> playableNations, string saveGamePath)
        : this(myIpAddress, window, launcher, false, null, null, scenarioName, null, null, false, null, playableNations, saveGamePath)
        {

        }
        //Convenience constructor for when we're lobbing and are advanced using Torletro routing server
        private ServerWpfDialog(string myIpAddress, Window window, ITcpGameLauncher launcher,
            bool usingRoutingServer, AddressAndPort addressAndPortForRoutingServer, Suid ourSuidForRoutingServer,
            string scenarioName, string mustUseScenarioFilename, int? mustUsePort, bool mustListen,
            string mustUseName, IEnumerable<string> playableNations, string saveGamePath)
            : this(myIpAddress, window, launcher, usingRoutingServer, ourSuidForRoutingServer, addressAndPortForRoutingServer,
            scenarioName, mustUseScenarioFilename, mustUsePort, mustListen,
            mustUseName, playableNations, saveGamePath, null)
        {

        }

        //Constructor used by both convenience constructors.  
        //Use UsingRoutingServer and MustUsePort to distinguish whether we're using Torletro's routing server for a lobby game.
        public ServerWpfDialog(string myIpAddress, Window window, ITcpGameLauncher launcher,
            bool usingRoutingServer, Suid ourSuidForRoutingServer, AddressAndPort addressAndPortForRoutingServer,
            string scenarioName, string mustUseScenarioFilename, int? mustUsePort, bool mustListen,
            string mustUseName, IEnumerable<string> playableNations, string saveGamePath, ILobbyUI lobbyUi)
        {
            Window = window;
            Launcher = launcher;
            UsingRoutingServer = usingRoutingServer;
            OurSuidForRoutingServer = ourSuidForRoutingServer;
            MustUseScenarioFilename = mustUseScenarioFilename;
            AddressAndPortForRoutingServer = addressAndPortForRoutingServer;
            // The named controls exist only after InitializeComponent, so every step that touches
            // them comes after it.
            InitializeComponent();
            MustUsePort = mustUsePort;
            MustListen = mustListen;
            MustUseName = mustUseName;
            // A List argument is shared rather than copied, any other sequence is copied, and null
            // stays null.
            PlayableNations = playableNations as List<string> ?? (playableNations != null ? playableNations.ToList() : null);
            if (MustUsePort.HasValue)
            {
                // The text is still set so BeginListening can parse the fixed port even though the
                // box is hidden.
                PortTextBox.Text = MustUsePort.Value.ToString();
                PortTextBox.IsReadOnly = true;
                PortLabel.Visibility = Visibility.Hidden;
                PortTextBox.Visibility = Visibility.Hidden;
                ListenCheckBox.Visibility = Visibility.Hidden;
                ExternalIpLabel.Visibility = Visibility.Hidden;
                WanIpTextBox.Visibility = Visibility.Hidden;
            }

            if (!String.IsNullOrEmpty(MustUseName))
            {
                NameTextBox.Text = MustUseName;
                NameTextBox.IsReadOnly = true;
            }
            else
            {
                // Default display name joins the Windows user name and the machine name with " -
                // ".
                NameTextBox.Text = Environment.UserName + " - " + Environment.MachineName;
            }
            // Shows every nation, marked with its gamer when Game already lists one.
            UpdatePlayableNationsListBox(PlayableNations);

            // Game calls these handlers when the gamer list or the scenario name changes.
            Game.GamerListUpdatingHandler += GamerListBoxInvoker;
            Game.ScenarioNameUpdatingHandler += NetworkSession_ScenarioNameUpdatingHandler;
            ScenarioLabel.Text = scenarioName;
            if (!String.IsNullOrEmpty(saveGamePath))
            {
                // Offered only when a save folder is given. Files are listed by bare name and kept
                // only if that name starts with the scenario name, for example scenario "Hill"
                // lists "Hill_turn3.sav".
                SaveGameListBox.Items.Add(NoSaveFile);
                string[] files = Directory.GetFiles(saveGamePath);
                foreach (string file in files)
                {
                    if (Path.GetFileName(file).StartsWith(scenarioName))
                    {
                        SaveGameListBox.Items.Add((Path.GetFileName(file)));
                    }
                }
            }

            // Hidden until UpdateGamerAndFactionListBoxes finds every playable nation claimed.
            CloseButton.Visibility = Visibility.Hidden;
            // Handicap runs from 0 to 10 in whole steps; snapping makes ValueChanged report only
            // integers.
            CapsSlider.Minimum = 0;
            CapsSlider.Maximum = 10;
            CapsSlider.Value = 0;
            CapsSlider.TickFrequency = 1;
            CapsSlider.IsSnapToTickEnabled = true;
            CapsSlider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.TopLeft;
            {
                IPAddress externalIp;
                try
                {
                    // Any parse failure, including a null string, shows "???" instead of stopping
                    // construction.
                    externalIp = IPAddress.Parse(myIpAddress);
                }
                catch (Exception)
                {
                    externalIp = null;
                }
                WanIpTextBox.Text = externalIp == null ? "???" : externalIp.ToString();
                // Listening starts here before the box is checked. The Checked handler then sees
                // MustListen and returns, so listening does not begin twice.
                if (MustListen)
                {
                    BeginListening();
                    ListenCheckBox.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the nation list from scratch and shows a claimed nation as "nation (gamer)",
        /// e.g. NationA claimed by Host becomes "NationA (Host)". If several gamers list the same
        /// nation, the last one in the gamer list is shown. The selection handler relies on the
        /// text starting with the nation name.
        /// </summary>
        private void UpdatePlayableNationsListBox(IEnumerable<string> playableNations)
        {
            NationListBox.Items.Clear();
            foreach (var nation in playableNations)
            {
                string gamer = null;
				var gamerList = Game.GetGamerList();
                foreach (var gamerData in gamerList)
                {
                    if (gamerData.PlayingNationName == nation)
                    {
                        gamer = gamerData.GamerName;

                    }
                }
                if (gamer == null)
                {
                    NationListBox.Items.Add(nation);
                }
                else
                {
                    NationListBox.Items.Add(nation + " (" + gamer + ")");
                }

            }
        }


        /// <summary>
        /// Downloads a response body, decodes it as UTF-8 and parses it as an IP address. A
        /// WebException returns null; other failures propagate.
        /// </summary>
        private static IPAddress GetExternalIp()
        {
            string strUrl = "http://automation.whatismyip.com/n09230945.asp";
            WebClient client = new WebClient();
            UTF8Encoding objUTF8 = new UTF8Encoding();
            string m_strSourceCode = "";

            try
            {
                m_strSourceCode = objUTF8.GetString(client.DownloadData(strUrl));
            }
            catch (WebException)
            {
                return null;
            }

            IPAddress address = IPAddress.Parse(m_strSourceCode);

            return address;
        }


        /// <summary>
        /// Passes the new scenario name to the UI thread and waits until the label is set.
        /// </summary>
        private void NetworkSession_ScenarioNameUpdatingHandler(string name)
        {
            Dispatcher.Invoke(new InvokingSetScenarioName(InvokeSetScenarioName), new object[] { name });
        }
        private void InvokeSetScenarioName(string name)
        {
            ScenarioLabel.Text = name;
        }
        delegate void InvokingSetScenarioName(string name);

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Subscribers run before the cancel packet and the three-second wait in CloseAsCancel.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (Canceling != null)
            {
                Canceling();
            }
            CloseAsCancel();
        }

        /// <summary>
        /// Each click toggles a claim: our own nation is released with WontPlay, a free nation is
        /// claimed with WillPlay, and another gamer's nation is left alone. The selection is
        /// cleared afterwards so the same item raises the event when clicked again. That clearing
        /// re-enters this handler with a null item, which the null check below ends.
        /// </summary>
        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Game.OurGamerName == null)
            {
                //This could happen if someone connects to us and clicks on a faction.
                return;
            }

            //Check for null - as it can be if the user is just unselecting something.
            if (NationListBox.SelectedItem == null)
            {
                return;
            }
            // Maps the displayed text, which may carry a " (gamer)" suffix, back to the bare
            // nation name.
            string nation = FindPlayableNationFromStringThatStartsWithPlayableNation(NationListBox.SelectedItem.ToString());
            if (nation == null)
            {
                // Text that matches no playable nation is only deselected.
                NationListBox.SelectedItem = null;
                return;
            }
            else if (FindGamerPlayingNation(nation) == Game.OurGamerName)
            {
                Game.SendAndConsumePacketForGame(new[] { "WontPlay", Game.OurGamerName });
                NationListBox.SelectedItem = null;
                return;
            }
            else if (FindGamerPlayingNation(nation) != null)
            {
                NationListBox.SelectedItem = null;
                return;
            }
            else
            {
                Game.SendAndConsumePacketForGame(new[] { "WillPlay", Game.OurGamerName, nation });
                NationListBox.SelectedItem = null;
            }
        }

        /// <summary>
        /// Returns the first gamer whose nation equals the given name, or null when nobody has
        /// claimed it.
        /// </summary>
        private string FindGamerPlayingNation(string nation)
        {
			List<GamerData> gamerlist = Game.GetGamerList();
            foreach (GamerData gamerData in gamerlist)
            {
                if (gamerData.PlayingNationName == nation)
                {
                    return gamerData.GamerName;
                }
            }

            return null; //nobody playing
        }

        /// <summary>
        /// Returns the last playable nation that prefixes the text, or null. When several names
        /// prefix it, such as A and AB for "AB (Host)", the one later in PlayableNations is
        /// returned.
        /// </summary>
        private string FindPlayableNationFromStringThatStartsWithPlayableNation(string selectedString)
        {
            //Find out which playable nation we're selecting
            string foundPlayableNation = null;
            foreach (string playableNation in PlayableNations)
            {
                if (selectedString.StartsWith(playableNation))
                {
                    foundPlayableNation = playableNation;
                }
            }
            return foundPlayableNation;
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
        /// Also fires when the constructor checks the box under MustListen; returning then avoids a
        /// second BeginListening.
        /// </summary>
        private void ConnectCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (MustListen)
            {
                ListenCheckBox.IsChecked = true;
                return;
            }
            BeginListening();
        }
        /// <summary>
        /// The port must parse even on the routing path, where it is not passed on, and a name is
        /// required. Either failure writes a message and starts nothing. On success Game receives
        /// the chat and packet callbacks, and the name and port boxes become read-only while
        /// connected.
        /// </summary>
        private void BeginListening()
        {
            int port;
            if (!int.TryParse(PortTextBox.Text, out port))
            {
                AppendError("PORT ERROR\r\n");
                return;
            }
            string name = NameTextBox.Text;
            if (String.IsNullOrEmpty(name))
            {
                AppendError("ERROR: Must enter name before connection can be made.\r\n");
                return;
            }
            if (UsingRoutingServer)
            {
                AppendError("Connect: " + AddressAndPortForRoutingServer.Address + ":" + AddressAndPortForRoutingServer.Port + "\r\n");
                AppendError("Our SUID: " + OurSuidForRoutingServer.Id + "\r\n");
                // Joins through the routing server with our SUID and the entered name.
                Game.ConnectToGameOnTorletroRoutingServer(AddressAndPortForRoutingServer.Address, AddressAndPortForRoutingServer.Port,
                    OurSuidForRoutingServer, name,
                    ChatInvoker, PacketListBoxInvoker);
            }
            else
            {
                // Hosts on the parsed port and passes the current scenario label text along with
                // the name.
                Game.MakeUsTheServer(port, name, ScenarioLabel.Text, ChatInvoker, PacketListBoxInvoker);
            }
            AppendError("--------------------------------------------" + Environment.NewLine);
            AppendError("Welcome to the 'Conflict of Heroes' multiplayer server." + Environment.NewLine);
            AppendError("After another player connects, please select a faction from the list of nations above.  After both players have chosen factions, a button will appear that will allow you to start a multiplayer game." + Environment.NewLine);
            NameTextBox.IsReadOnly = true;
            PortTextBox.IsReadOnly = true;
        }
        /// <summary>
        /// Under MustListen the box is re-checked, which fires the Checked handler that returns at
        /// once. Otherwise the game is closed, the name becomes editable again and the lists are
        /// rebuilt from what Game then reports.
        /// </summary>
        private void ConnectCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (MustListen)
            {
                ListenCheckBox.IsChecked = true;
                return;
            }
            Game.CloseGame();
            NameTextBox.IsReadOnly = false;
            PortTextBox.IsReadOnly = false;
            UpdateGamerAndFactionListBoxes();

        }

        /// <summary>
        /// Sends "name: text", e.g. "Host: ready", as a Chat packet and clears the entry box.
        /// </summary>
        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            Game.SendAndConsumePacketForGame(new[] { "Chat", Game.OurGamerName + ": " + EntryTextBox.Text });
            EntryTextBox.Text = "";
        }

        private void SendText(string text)
        {
            Game.SendAndConsumePacketForGame(new[] { "Chat", Game.OurGamerName + ": " + EntryTextBox.Text });
            EntryTextBox.Text = "";
        }
        /// <summary>
        /// Character 13 is carriage return, so Enter sends the same Chat packet as the Send button.
        /// </summary>
        private void OnEntryTextBoxKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)13)
            {
                Game.SendAndConsumePacketForGame(new[] { "Chat", Game.OurGamerName + ": " + EntryTextBox.Text });
                EntryTextBox.Text = "";
            }
        }
        delegate void UpdateChatCallback(string text);

        /// <summary>
        /// Given to Game as the chat callback; it blocks the caller until the text has been
        /// appended on the UI thread.
        /// </summary>
        private void ChatInvoker(string m)
        {
            ChatTextBox.Dispatcher.Invoke(
                 new UpdateChatCallback(this.UpdateChat),
                 new object[] { m }
                 );
        }
        /// <summary>
        /// Scrolls so the newest line stays visible.
        /// </summary>
        private void UpdateChat(string m)
        {
            ChatTextBox.AppendText(m);
            ChatTextBox.ScrollToEnd();
        }
        /// <summary>
        /// Writes status text straight into the chat box without scrolling, so it must run on the
        /// UI thread.
        /// </summary>
        private void AppendError(string m)
        {
            ChatTextBox.AppendText(m);
        }




        public delegate void UpdatePacketListBoxCallback(string text);

        /// <summary>
        /// Given to Game as the packet callback; packets are not displayed.
        /// </summary>
        private void PacketListBoxInvoker(string m)
        {
        }
        private void UpdatePacketListBox(string m)
        {
        }


        /// <summary>
        /// Rebuilds the lists on the UI thread and waits for it. Once the window is closed, the
        /// dispatcher call throws InvalidOperationException, which is ignored. When the named gamer
        /// is not us, an AddGamer packet carrying our name is sent, so each announcement of another
        /// gamer is answered with ours.
        /// </summary>
        private void GamerListBoxInvoker(string newGamerName)
        {
            try
            {
                GamerListBox.Dispatcher.Invoke(
                    new UpdateGamerListBoxCallback(this.UpdateGamerAndFactionListBoxes),
                    null
                    );
            }
            catch (InvalidOperationException)
            {
                //Happens if we close the window.
            }
            if (newGamerName != Game.OurGamerName)
                {
                    Game.SendAndConsumePacketForGame(new Packet("AddGamer", Game.OurGamerName));
                }
        }

        delegate void UpdateGamerListBoxCallback();

        /// <summary>
        /// Lists each gamer as name, optional "(nation)" and optional handicap, e.g. "Host
        /// (NationA) CAPs +2" or just "Host". The start button shows only when every playable
        /// nation appears as some gamer's nation; with no playable nations it is always shown. The
        /// nation list is rebuilt too so its claim marks match.
        /// </summary>
        private void UpdateGamerAndFactionListBoxes()
        {
            GamerListBox.Items.Clear();
			var gamerlist = Game.GetGamerList();
            foreach (var gd in gamerlist)
            {
                string gamerWithFaction = "";
                if (!String.IsNullOrEmpty(gd.PlayingNationName))
                {
                    gamerWithFaction = gd.GamerName + " (" + gd.PlayingNationName + ")";
                }
                else
                {
                    gamerWithFaction = gd.GamerName;
                }
                if (gd.Handicap > 0)
                {
                    gamerWithFaction += " CAPs +" + gd.Handicap;
                }
                GamerListBox.Items.Add(gamerWithFaction);
            }
            bool haveWeAllChosen = true;
            foreach (var nation in PlayableNations)
            {
                if (!gamerlist.Any(x => x.PlayingNationName == nation))
                {
                    haveWeAllChosen = false;
                }
            }
            CloseButton.Visibility = haveWeAllChosen ? Visibility.Visible : Visibility.Hidden;
            UpdatePlayableNationsListBox(PlayableNations);
        }

        /// <summary>
        /// Checks the opposite direction from the button's visibility: every gamer must have a
        /// nation. All assignments are resent as WillPlay packets, followed by ServerReady, before
        /// our callbacks are removed from Game. The launcher runs only when both it and a scenario
        /// filename are present, and it receives the save file or null. The window closes either
        /// way.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
			var gamerlist = Game.GetGamerList();
            if (gamerlist.Any(gamerData => String.IsNullOrEmpty(gamerData.PlayingNationName)))
            {
                AppendError("Cannot start game until all players have chosen a faction." + Environment.NewLine);
                return;
            }
            foreach (var gamerData in gamerlist)
            {
                Game.SendPacketForGame(new[] { "WillPlay", gamerData.GamerName, gamerData.PlayingNationName });
            }
            Game.SendPacketForGame(new[] { "ServerReady" });
            Game.UnsubscribeFromGame(ChatInvoker, PacketListBoxInvoker);
            Game.GamerListUpdatingHandler -= GamerListBoxInvoker;
            Game.ScenarioNameUpdatingHandler -= NetworkSession_ScenarioNameUpdatingHandler;
            if (Launcher != null)
            {
                if (!String.IsNullOrEmpty(MustUseScenarioFilename))
                {
                    Launcher.Launch(MustUseScenarioFilename, SaveGameFilename);
                }

            }
            Window.Close();
        }

        private void SaveGameListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // The sentinel entry and a cleared selection both mean a new game, stored as null.
            if (SaveGameListBox.SelectedValue != null && SaveGameListBox.SelectedValue as string != NoSaveFile)
            {
                SaveGameFilename = SaveGameListBox.SelectedValue as string;
            }
            else
            {
                SaveGameFilename = null;
            }
        }


        /// <summary>
        /// Before we are connected, the slider snaps back to 0. That assignment raises this event
        /// again, which stops at the same check without further change. Otherwise the value is sent
        /// as text, e.g. "3", in a SetHandicap packet with our name.
        /// </summary>
        private void CapsSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (Game.OurGamerName == null)
            {
                CapsSlider.Value = 0;
                return;
            }
            Game.SendAndConsumePacketForGame(new[] { "SetHandicap", Game.OurGamerName, Convert.ToString(CapsSlider.Value) });

        }

        /// <summary>
        /// Also called by the Cancel button after the Canceling event. The three-second sleep
        /// blocks the calling thread before the game and the window are closed.
        /// </summary>
        public void CloseAsCancel()
        {
            Game.SendPacketForGame(new[] { "ServerCancel" });
            // Wait for a while for the command to go through and the client to process the cancel.
            Thread.Sleep(3000);
            Game.CloseGame();
            Game.GamerListUpdatingHandler -= GamerListBoxInvoker;
            Game.ScenarioNameUpdatingHandler -= NetworkSession_ScenarioNameUpdatingHandler;
            Window.Close();
        }

        private void PortTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
