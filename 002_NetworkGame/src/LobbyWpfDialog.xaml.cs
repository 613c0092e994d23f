/*
 * Drives the lobby screen. It connects to the lobby through ILobbyUI during construction. It then
 * reacts to that object's chat, player-list, game-list, status and join-decision events,
 * marshalling each onto the UI thread with Dispatcher.Invoke and rebuilding the matching control.
 * Button handlers call back into ILobbyUI to chat, host, join, cancel and browse the forum, while
 * forum listings and topic posts arrive through LobbyOfficialConnector events and are cached in
 * ViewForumJson for later navigation. Hosting opens a modal scenario picker and then a modeless
 * ServerWpfDialog, and a confirmed join opens a modeless ClientWpfDialog. When a network game
 * starts the window is hidden and the lobby suspended until RestartLobby resumes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;

using NetworkGame.DataObjects;
using NetworkGame.Interfaces;
using NetworkGame.LobbyAndForum;
using NetworkGame.LoginDialogs;

using Game = NetworkGame.NetworkFacade.Game;
using NetworkGame.Packets;

namespace NetworkGame
{
    public partial class LobbyWpfDialog : UserControl
    {
        /// <summary>
        /// Owner window hosting this control; it is hidden when a game starts, closed on leave or
        /// failed connect, and set as Owner of every child window opened here.
        /// </summary>
        private readonly Window Window = null;
        /// <summary>
        /// Handed to ServerWpfDialog when hosting.
        /// </summary>
        private readonly ITcpGameLauncher Launcher = null;
        private readonly ILobbyUI LobbyUi = null;
        /// <summary>
        /// Scenarios installed locally; the host picker chooses from it, and joining is refused
        /// when the selected game's category and name pair is absent from it.
        /// </summary>
        private readonly List<DirectoryAndFirefight> FirefightList = null;
        /// <summary>
        /// Handed to ServerWpfDialog when hosting.
        /// </summary>
        private readonly string SaveGamePath;

        /// <summary>
        /// Filled by ConnectToLobby in the constructor, Login by ref and Password by out; readonly
        /// fields allow this because the call is made inside the constructor.
        /// </summary>
        private readonly string Login = null;
        private readonly string Password = null;

        /// <summary>
        /// Last listing received from ForumViewing; each entry may carry a subforum, a topic, the
        /// viewed forum (This) or its parent. It is null until the first listing arrives.
        /// </summary>
        private List<ViewForumJson> ViewForumJson = null;
        /// <summary>
        /// ID of the topic last selected in TopicsListView; replies are posted to it, and nothing
        /// is posted while it is null.
        /// </summary>
        private string CurrentTopicId = null;

        /// <summary>
        /// Rows of the Games list, rebuilt wholesale on every game-list change; GameListBox binds
        /// to its default view.
        /// </summary>
        private readonly ObservableCollection<GameData> GameDataCollection;
        private readonly ICollectionView GameDataSource;

        /// <summary>
        /// Topics of the viewed forum, shown in TopicsListView through TopicDataSource.
        /// </summary>
        private readonly ObservableCollection<ForumInfo> TopicDataCollection;
        private readonly ICollectionView TopicDataSource;

        /// <summary>
        /// Subforum entries of the viewed forum, also reused to hold a single placeholder entry
        /// when the forum cannot be viewed or demo mode blocks it.
        /// </summary>
        private readonly ObservableCollection<ForumInfo> SubforumDataCollection;
        private readonly ICollectionView SubforumDataSource;

        private readonly Image TopicDividerImage;
        private InlineUIContainer TopicDividerContainer;
        /// <summary>
        /// Decoded once and shared as the Source of every divider Image; one bitmap can back many
        /// Images, while one Image element can sit in only one parent.
        /// </summary>
        private readonly BitmapImage TopicDividerBitmapImage;

        /// <summary>
        /// ClientWpfDialog is reset to null when its window closes, which lets a later join
        /// confirmation open a new one.
        /// </summary>
        private ClientWpfDialog ClientWpfDialog = null;
        private ServerWpfDialog ServerWpfDialog = null;

        /// <summary>
        /// Chat is one FlowDocument with a single paragraph; every message is appended as an inline
        /// of ChatParagraph.
        /// </summary>
        private readonly FlowDocument ChatFlowDocument = new FlowDocument();
        private readonly Paragraph ChatParagraph = new Paragraph();

        /// <summary>
        /// Set by NetworkGameStarting_Common; nothing in this class clears it, RestartLobby
        /// included.
        /// </summary>
        public bool IsNetworkGameStarting { get; private set; }
        /// <summary>
        /// Set in the window's Closing handler, before the lobby is left.
        /// </summary>
        public bool IsWindowClosed { get; private set; }

        /// <summary>
        /// Message of the exception the constructor throws when ConnectToLobby fails, so callers
        /// can recognise that case.
        /// </summary>
        public const string Connectfail = "CONNECTFAIL";

        /// <summary>
        /// Raised by LeaveTheLobby after ILobbyUI has left; being static, subscribers need no
        /// reference to this control.
        /// </summary>
        public static event Action LobbyIsClosing;

        /// <summary>
        /// May be null, in which case the Options button does nothing.
        /// </summary>
        private readonly IOptionController OptionController;

        /// <summary>
        /// Order matters: fields are set before InitializeComponent, and handlers and collection
        /// views are wired before ConnectToLobby, so events raised once connected find the controls
        /// bound. If connecting fails the window is closed and an exception with message
        /// Connectfail is thrown, so no half-built lobby is returned.
        /// </summary>
        public LobbyWpfDialog(Window window, ITcpGameLauncher launcher, string serial, ILobbyUI lobbyUi, List<DirectoryAndFirefight> firefightList, string saveGamePath, string version, IOptionController optionController)
        {
            Window = window;
            Launcher = launcher;
            LobbyUi = lobbyUi;
            FirefightList = firefightList;
            SaveGamePath = saveGamePath;
            OptionController = optionController;

            InitializeComponent();

            LobbyUi.Chatting += LobbyUi_ChattingHandler;
            LobbyUi.GameListChanging += LobbyUi_GameListChangingHandler;
            LobbyUi.GuyListChanging += LobbyUi_GuyListChangingHandler;
            LobbyUi.StatusMessaging += LobbyUi_StatusMessageHandler;
            LobbyUi.ConfirmOrRejectJoining += LobbyUi_ConfirmOrRejectJoinHandlerInvoker;
            // Cancel and close notifications from the setup dialogs; each cancel also cancels the
            // lobby host or join state.
            ServerWpfDialog.Canceling += ServerWpfDialog_CancelHandler;
            ClientWpfDialog.Canceling += ClientWpfDialog_Canceling;
            ClientWpfDialog.WindowClosing += ClientWpfDialogOnWindowClosing;
            LobbyOfficialConnector.ForumViewing += LobbyOfficialConnector_ForumViewing;
            LobbyOfficialConnector.ForumReplying += LobbyOfficialConnector_ForumReplying;
            LobbyOfficialConnector.TopicInfoGetting += LobbyOfficialConnector_TopicInfoGetting;

            // A server-ready packet starts the network game through the same path as
            // OnNetworkGameStarting.
            Game.FacadeGamePacketParser.ServerReadyingHandler += FacadeGamePacketParserOnServerReadyingHandler;

            // Closing the window by any means leaves the lobby.
            Window.Closing += WindowOnClosingHandler;


            // Lobby has notifications that a forum is not available in demo mode.
            Lobby.ForumInDemoModeMessaging += ForumInDemoModeMessaging;

            // Games tab.
            GameDataCollection = new ObservableCollection<GameData>();
            // Binding the default view lets Refresh re-evaluate the list after a rebuild.
            GameDataSource = CollectionViewSource.GetDefaultView(GameDataCollection);
            GameListBox.ItemsSource = GameDataSource;


            // Forum
            TopicDataCollection = new ObservableCollection<ForumInfo>();
            TopicDataSource = CollectionViewSource.GetDefaultView(TopicDataCollection);
            TopicsListView.ItemsSource = TopicDataSource;


            SubforumDataCollection = new ObservableCollection<ForumInfo>();
            SubforumDataSource = CollectionViewSource.GetDefaultView(SubforumDataCollection);


            // Resolved against the current working directory, so the image is found only when the
            // process runs from the folder that holds Images.
            string topicDividerFilename = Path.Combine(Directory.GetCurrentDirectory(), "Images/TopicDivider.png");
            TopicDividerBitmapImage = new BitmapImage(new Uri(topicDividerFilename));
            TopicDividerImage = new Image
            {
                Source = TopicDividerBitmapImage
            };
            TopicDividerContainer = new InlineUIContainer(TopicDividerImage);
            
            // The single paragraph is added once here and grows with each chat message.
            ChatTextBox.Document = ChatFlowDocument;
            ChatFlowDocument.Blocks.Add(ChatParagraph);

            if (!LobbyUi.ConnectToLobby(ref Login, out Password, version))
            {
                Window.Close();
                throw new Exception(Connectfail);
            }
        }

        /// <summary>
        /// Replaces the subforum list with one placeholder entry when the lobby reports demo mode.
        /// </summary>
        private void ForumInDemoModeMessaging()
        {
            this.SubforumDataCollection.Clear();
            this.SubforumDataCollection.Add(new ForumInfo() { Name = "FORUM NOT AVAILABLE IN DEMO" });
        }

        /// <summary>
        /// Dropping the reference lets the next confirmed join open a fresh client dialog.
        /// </summary>
        private void ClientWpfDialogOnWindowClosing()
        {
            ClientWpfDialog = null;
        }

        /// <summary>
        /// Renders a topic into a fresh FlowDocument: one paragraph per post, with a bold "poster
        /// (date)" header, a line break, the text, two blank lines and a divider. Entries without a
        /// Post are skipped, and the whole document is swapped at once and scrolled to the last
        /// post.
        /// </summary>
        private void LobbyOfficialConnector_TopicInfoGetting(List<ViewTopicJson> vtj)
        {
            var newFlowDocument = new FlowDocument();

            foreach (ViewTopicJson viewTopicJson in vtj)
            {
                if (viewTopicJson.Post != null)
                {
                    var p = new Paragraph();

                    p.Inlines.Add(new Bold(new Run(viewTopicJson.Post.Poster + "  (" + viewTopicJson.Post.PostDate + ")")));
                    p.Inlines.Add(new Run(System.Environment.NewLine));
                    p.Inlines.Add(new Run(viewTopicJson.Post.Text));

                    p.Inlines.Add(new Run(System.Environment.NewLine));
                    p.Inlines.Add(new Run(System.Environment.NewLine));

                    // A new Image per post, because a WPF element can belong to only one parent
                    // and so one Image cannot appear in several paragraphs.
                    var topicDividerImage = new Image
                    {
                        Source = TopicDividerBitmapImage
                    };

                    var topicDividerContainer = new InlineUIContainer(topicDividerImage);
                    p.Inlines.Add(topicDividerContainer);

                    newFlowDocument.Blocks.Add(p);
                }
            }

            this.TopicTextBox.Document = newFlowDocument;
            TopicTextBox.ScrollToEnd();
        }

        private void LobbyOfficialConnector_ForumReplying(PostMessageForumJson obj)
        {
        }


        /// <summary>
        /// Caches the listing for navigation, then splits it: entries with Forum fill the subforum
        /// list and entries with Topic fill the topic list. Each list is cleared first, so a
        /// listing fully replaces the previous one.
        /// </summary>
        private void LobbyOfficialConnector_ForumViewing(List<ViewForumJson> vfj)
        {
            this.ViewForumJson = vfj;

            // subforum list
            this.SubforumDataCollection.Clear();
            foreach (ViewForumJson viewForumJson in vfj)
            {
                if (viewForumJson.Forum != null)
                {
                    this.SubforumDataCollection.Add(viewForumJson.Forum);
                }
            }

            // topic list
            this.TopicDataCollection.Clear();
            foreach ( ViewForumJson viewForumJson in vfj)
            {
                if (viewForumJson.Topic != null)
                {
                    TopicDataCollection.Add(viewForumJson.Topic);
                }
            }
            TopicDataSource.Refresh();
        }

        /// <summary>
        /// Forwards the client dialog's cancel to the lobby and logs it; the dialog itself is not
        /// closed here.
        /// </summary>
        private void ClientWpfDialog_Canceling()
        {
            LobbyUi.CancelHostOrJoin();
            StatusTextBox.Text += "Canceling Join Game..." + System.Environment.NewLine;
        }

        private void ServerWpfDialog_CancelHandler()
        {
            LobbyUi.CancelHostOrJoin();
            StatusTextBox.Text += "Canceling Host Game..." + System.Environment.NewLine;
        }

        /// <summary>
        /// Public entry for starting a game; it shares its steps with the server-ready packet
        /// handler.
        /// </summary>
        public void OnNetworkGameStarting()
        {
            NetworkGameStarting_Common();
        }

        private void FacadeGamePacketParserOnServerReadyingHandler()
        {
            NetworkGameStarting_Common();
        }

        /// <summary>
        /// Hides the lobby window on the UI thread, and Invoke blocks until that is done. Only then
        /// are the game flagged as starting and the lobby suspended, so this can be called from a
        /// non-UI thread.
        /// </summary>
        private void NetworkGameStarting_Common()
        {
            Dispatcher.Invoke(new Action(HideWindowHandler), null);
            IsNetworkGameStarting = true;
            LobbyUi.IsSuspended = true;
        }

        private void HideWindowHandler()
        {
            this.Window.Hide();
        }


        /// <summary>
        /// Returns from a finished game: closes it, clears the gamer list and re-enables the lobby,
        /// with CancelHostOrJoin run both before and after IsSuspended is cleared. The window is
        /// not shown again here.
        /// </summary>
        public void RestartLobby()
        {
            Game.CloseGame();
            Game.ClearGamerList();

            LobbyUi.CancelHostOrJoin();
            LobbyUi.IsSuspended = false;
            LobbyUi.CancelHostOrJoin();
        }


        /// <summary>
        /// Marks the window closed and leaves the lobby; Cancel is set to false so this handler
        /// never blocks the close.
        /// </summary>
        private void WindowOnClosingHandler(object sender, CancelEventArgs cancelEventArgs)
        {
            IsWindowClosed = true;
            LeaveTheLobby();
            ServerWpfDialog.Canceling -= ServerWpfDialog_CancelHandler;
            ClientWpfDialog.Canceling -= ClientWpfDialog_Canceling;
            ClientWpfDialog.WindowClosing -= ClientWpfDialogOnWindowClosing;
            LobbyOfficialConnector.ForumViewing -= LobbyOfficialConnector_ForumViewing;
            LobbyOfficialConnector.ForumReplying -= LobbyOfficialConnector_ForumReplying;
            LobbyOfficialConnector.TopicInfoGetting -= LobbyOfficialConnector_TopicInfoGetting;
            Game.FacadeGamePacketParser.ServerReadyingHandler -= FacadeGamePacketParserOnServerReadyingHandler;
            Lobby.ForumInDemoModeMessaging -= ForumInDemoModeMessaging;
            cancelEventArgs.Cancel = false;
        }

        /// <summary>
        /// Join decisions are forwarded synchronously to the dispatcher so the handler can touch
        /// controls and create windows.
        /// </summary>
        private void LobbyUi_ConfirmOrRejectJoinHandlerInvoker(ConfirmOrRejectJoin corj, string joiningGameName)
        {
            Dispatcher.Invoke(new Action<ConfirmOrRejectJoin, string>(LobbyUi_ConfirmOrRejectJoinHandler), corj, joiningGameName);
        }

        /// <summary>
        /// Only confirmed decisions are handled; a rejection returns at once. When the host or the
        /// confirmed player is this user, a status line is written. When this user is the joiner
        /// and no client dialog is open, a modeless Client Setup window is built and shown.
        /// </summary>
        private void LobbyUi_ConfirmOrRejectJoinHandler(ConfirmOrRejectJoin corj, string joiningGameName)

        {
            // notifies hoster and joiner when its been confirmed or rejected.

            if (!corj.Confirmed)
            {
                return;
            }

            var myGuy = LobbyUi.GetMyGuy();
            if (myGuy != null)
            {
                bool isHostNameMe = corj.HostName == myGuy.Name;
                bool isGuyWithJoinDecisionName = corj.GuyNameWhoIsConfirmedOrRejected == myGuy.Name;
                if (isHostNameMe || isGuyWithJoinDecisionName)
                {
                    string msg = string.Format("{0}'s request to join game is {1}" + Environment.NewLine, 
                                               corj.GuyNameWhoIsConfirmedOrRejected, corj.Confirmed ? "CONFIRMED" : "Denied");
                    StatusTextBox.Dispatcher.Invoke(new Action<string>(LobbyUi_StatusMessageInvoked), msg);

                    // The null check keeps a repeated confirmation from opening a second client
                    // dialog while one is open.
                    if (isGuyWithJoinDecisionName && this.ClientWpfDialog == null)
                    {
                        Game.ClearGamerList();

                        var joinGameWindow = new Window
                        {
                            Title = "Client Setup",
                            WindowStyle = WindowStyle.None,
                            ResizeMode = ResizeMode.NoResize,
                            Height = 768,
                            Width = 1024,
                            WindowStartupLocation = WindowStartupLocation.CenterScreen,
                            Owner = Window
                        };

                        // The host's version comes from the last player list; an unknown host
                        // gives an empty string, which counts as a mismatch unless this user's
                        // version is also empty. Example: mine "1.4" and the host's "1.3" gives
                        // isVersionMisMatch true.
                        var hostGuy = GuyList.Find(x => x.Name == corj.HostName);
                        string hostVersion = hostGuy != null ? hostGuy.Version : "";
                        bool isJoinerVersionMisMatch = myGuy.Version != hostVersion;
                        this.ClientWpfDialog = new ClientWpfDialog(joinGameWindow,
                                                                   corj.AddressAndPortOfGame,
                                                                   corj.SuidOfHost,
                                                                   true,
                                                                   corj.AddressAndPortOfGame,
                                                                   myGuy.Suid,
                                                                   true, 
                                                                   true, 
                                                                   LobbyUi.GetMyGuy().Name, 
                                                                   new List<string> { "Germans", "Russians" },
                                                                   joiningGameName,
                                                                   isJoinerVersionMisMatch);
                        joinGameWindow.Content = ClientWpfDialog;
                        // Lets the modeless WPF window receive keyboard input when the message
                        // loop is run by Windows Forms.
                        System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(joinGameWindow);
                        joinGameWindow.Show();
                    }
                }
            }
        }



        /// <summary>
        /// Marshals status text to the UI thread, where it is appended and scrolled into view.
        /// </summary>
        private void LobbyUi_StatusMessageHandler(string msg)
        {
            StatusTextBox.Dispatcher.Invoke(new Action<string>(LobbyUi_StatusMessageInvoked), msg);
        }

        /// <summary>
        /// Appends the text as given, so callers supply their own line break.
        /// </summary>
        private void LobbyUi_StatusMessageInvoked(string msg)
        {
            StatusTextBox.AppendText(msg);
            StatusTextBox.ScrollToEnd();
        }



        private void LobbyUi_GuyListChangingHandler(List<Guy> guyList)
        {
            PlayerListBox.Dispatcher.Invoke(new Action<List<Guy>>(LobbyUi_GuyListChangingInvoked), guyList);
        }

        /// <summary>
        /// Latest player list, used to look up the host's version when a join is confirmed.
        /// </summary>
        private List<Guy> GuyList = new List<Guy>();

        /// <summary>
        /// Rebuilds PlayerListBox, sorted by name, in two passes: first players whose version
        /// equals this user's, then players whose version differs, who get a "*" prefix. Example:
        /// with this user on 2, Anna on 1, and Bob and Carl on 2, the order is Bob, Carl, Anna.
        /// </summary>
        private void LobbyUi_GuyListChangingInvoked(List<Guy> guyList)
        {
            GuyList = guyList;
            PlayerListBox.Items.Clear();

            Guy myGuy = LobbyUi.GetMyGuy();

            var gl = guyList.Select(g => g).OrderBy(x => x.Name);

            foreach (var guy in gl.ToArray())
            {
                var item = new ListBoxItem();
                string guyIsNotMe = guy.Version != myGuy.Version ? "*" : "";

                if (guyIsNotMe == "") 
                    LobbyUi_GuyListChangingInvoked_AddToPlayerList(guyIsNotMe, item, guy);
            }

            foreach (var guy in gl.ToArray())
            {
                var item = new ListBoxItem();
                string guyIsNotMe = guy.Version != myGuy.Version ? "*" : "";

                if (guyIsNotMe != "")
                    LobbyUi_GuyListChangingInvoked_AddToPlayerList(guyIsNotMe, item, guy);
            }
        }

        /// <summary>
        /// Labels one player. Hosting wins over joining; a join address without confirmation shows
        /// (Joining), and with confirmation (Joined); otherwise only the name. A non-empty version
        /// is appended, e.g. "*Anna (Hosting) [V1.2]". The prefix appears only together with one of
        /// the three status labels.
        /// </summary>
        private void LobbyUi_GuyListChangingInvoked_AddToPlayerList(string prefix, ListBoxItem item, Guy guy)
        {
            if (!string.IsNullOrEmpty(guy.HostingGameName))
            {
                item.Content = string.Format("{0}{1} (Hosting)", prefix, guy.Name);
            }
            else if (guy.JoiningAddressAndPort != null && !guy.JoinConfirmed)
            {
                item.Content = string.Format("{0}{1} (Joining)", prefix, guy.Name);
            }
            else if (guy.JoiningAddressAndPort != null && guy.JoinConfirmed)
            {
                item.Content = string.Format("{0}{1} (Joined)", prefix, guy.Name);
            }
            else
            {
                item.Content = guy.Name;
            }

            if (!string.IsNullOrEmpty(guy.Version))
            {
                item.Content += " [V" + guy.Version + "]";
            }


            PlayerListBox.Items.Add(item);
        }




        private void LobbyUi_GameListChangingHandler(List<LobbyGame> gameList)
        {
            GameListBox.Dispatcher.Invoke(new Action<List<LobbyGame>>(LobbyUi_GameListChangingInvoked), gameList);
        }

        /// <summary>
        /// Rebuilds the game rows from scratch and restores the selection. New GameData objects
        /// replace the old ones, so the previous selection is matched by GameName and HostName. If
        /// several rows match, the last stays selected; if none match, nothing is selected.
        /// </summary>
        private void LobbyUi_GameListChangingInvoked(List<LobbyGame> gameList)
        {
            var selectedGameData = GameListBox.SelectedValue as GameData;
            GameDataCollection.Clear();

            foreach (var lobbyGame in gameList)
            {
                GameDataCollection.Add(new GameData(lobbyGame.GameName,
                                                    lobbyGame.GameDirName,
                                                    lobbyGame.OpponentName,
                                                    lobbyGame.NumberJoined,
                                                    lobbyGame.HostName,
                                                    lobbyGame.HostAddressAndPort.Address,
                                                    lobbyGame.HostAddressAndPort.Port,
                                                    lobbyGame.HostSuid,
                                                    lobbyGame.NumberJoined.ToString(CultureInfo.InvariantCulture)));
            }

            GameDataSource.Refresh();

            if (selectedGameData != null)
            {
                // if there was a selected game data
                GameListBox.SelectedItem = null;
                foreach (GameData data in GameListBox.Items)
                {
                    if (data.GameName == selectedGameData.GameName &&
                        data.HostName == selectedGameData.HostName)
                    {
                        GameListBox.SelectedItem = data;
                    }
                }
            }
        }



        private void LobbyUi_ChattingHandler(string msg)
        {
            ChatTextBox.Dispatcher.Invoke(new Action<string>(LobbyUi_ChattingInvoked), msg);
        }

        /// <summary>
        /// Messages that start with this user's name count as this user's own: they are shown bold
        /// and never beep. Other messages are plain and beep only when the checkbox is ticked;
        /// IsChecked is a nullable bool, so an indeterminate box stays silent. Before GetMyGuy
        /// returns a player, every message counts as another player's.
        /// </summary>
        private void LobbyUi_ChattingInvoked(string msg)
        {
            bool guyIsMe = false;

            var myGuy = LobbyUi.GetMyGuy();
            if (myGuy != null)
            {
                if (msg.StartsWith(myGuy.Name))
                {
                    guyIsMe = true;
                }
            }

            if (guyIsMe)
            {
                ChatParagraph.Inlines.Add(new Bold(new Run(msg)));
            }
            else
            {
                ChatParagraph.Inlines.Add(new Run(msg));
                if (BeepChatCheckBox.IsChecked != null)
                {
                    if (BeepChatCheckBox.IsChecked.Value)
                    {
                        SystemSounds.Beep.Play();
                    }
                }
            }
            ChatTextBox.ScrollToEnd();
        }

        /// <summary>
        /// Closing the window runs WindowOnClosingHandler, which sets IsWindowClosed and leaves the
        /// lobby.
        /// </summary>
        private void LeaveLobbyButton_Click(object sender, RoutedEventArgs e)
        {
            Window.Close();
        }

        /// <summary>
        /// Tells ILobbyUI to leave, then raises the static LobbyIsClosing if anyone subscribed.
        /// </summary>
        private void LeaveTheLobby()
        {
            LobbyUi.LeaveTheLobby();

            if (LobbyIsClosing != null)
            {
                LobbyIsClosing();
            }
        }

        private void SendChatButton_Click(object sender, RoutedEventArgs e)
        {
            SendChat();
        }

        /// <summary>
        /// Sends the box text as is, empty text included, then clears the box.
        /// </summary>
        private void SendChat()
        {
            LobbyUi.SendChat(ChatLineTextBox.Text);
            ChatLineTextBox.Text = "";
        }

        /// <summary>
        /// Joins only scenarios present locally: the selected game's category and name must match a
        /// FirefightList entry, otherwise a splash names the missing path. The request carries the
        /// host's address, port and Suid; the client dialog opens later, when ILobbyUI reports a
        /// confirmation.
        /// </summary>
        private void JoinSelectedGameButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedGameData = GameListBox.SelectedValue as GameData;
            if (selectedGameData != null)
            {
                if (!FirefightList.Any(x => x.Category == selectedGameData.GameDirName && x.Firefight == selectedGameData.GameName))
                {
                    MsgSplash.Show("You have attempted to join a firefight that does not exist on your computer:" + selectedGameData.GameDirName + "/" + selectedGameData.GameName, "Firefight Does Not Exist");
                    return;
                }

                string hostIpPublicAddress = selectedGameData.HostAddress;  
                int hostIpPublicPort = selectedGameData.HostPort;
                Suid hostSuid = selectedGameData.HostSuid;
                LobbyUi.JoinGame(hostIpPublicAddress, hostIpPublicPort, hostSuid);
                StatusTextBox.Text += "Joining..." + System.Environment.NewLine;
            }
        }

        /// <summary>
        /// Refuses while already hosting. The host picker is modal, so execution waits for it. A
        /// null GameFirefightNameSelected means nothing was chosen and hosting stops there, though
        /// "Hosting..." is already logged. Otherwise the modeless Server Setup window is shown
        /// before the game is announced through HostGame.
        /// </summary>
        private void HostNewGameButton_Click(object sender, RoutedEventArgs e)
        {
            if (LobbyUi.AmIHosting())
            {
                MessageBox.Show("You are already hosting a game.  Press 'Cancel Host/Join' to cancel hosting.", "Cannot Host New Game", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            StatusTextBox.Text += "Hosting..." + System.Environment.NewLine;


            HostGameWpfDialog hostGameWpfDialog = null;

            var hostWindow = new Window
            {
                Title = "Host a Game",
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                Height = 634,
                Width = 460,
                Owner = Window
            };
            hostGameWpfDialog = new HostGameWpfDialog(hostWindow, FirefightList);
            hostWindow.Content = hostGameWpfDialog;
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(hostWindow);
            hostWindow.ShowDialog();
            

            if (hostGameWpfDialog.GameFirefightNameSelected != null)
            {
                string gameNameSelected = hostGameWpfDialog.GameFirefightNameSelected;
                string gameFilenameSelected = hostGameWpfDialog.GameFilenameSelected;
                string gameDirSelected = hostGameWpfDialog.GameDirSelected;

                Game.ClearGamerList();
                var setupWindow = new Window
                {
                    Title = "Server Setup",
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    Height = 768,
                    Width = 1024,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Owner = Window
                };

                var thisGuy = LobbyUi.GetMyGuy();
                // The server address is requested by game and player name, and the same value goes
                // to both the setup dialog and HostGame.
                var myServerAddressAndPort = LobbyUi.GetGameServerAddress(gameNameSelected, thisGuy.Name);
                

                ServerWpfDialog = new ServerWpfDialog(thisGuy.AddressAndPort.Address, setupWindow, Launcher, LobbyUi.UsingRoutingServer, thisGuy.Suid, 
                    myServerAddressAndPort, gameNameSelected, gameFilenameSelected, 
                    1500,
                    true,
                    LobbyUi.GetMyGuy().Name, 
                    new List<string> { "Germans", "Russians" }, 
                    this.SaveGamePath,
                    LobbyUi);
                setupWindow.Content = ServerWpfDialog;
                System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(setupWindow);
                setupWindow.Show();

                LobbyUi.HostGame(gameNameSelected, gameDirSelected, myServerAddressAndPort);
            }
        }

        /// <summary>
        /// Cancels in the lobby first, then closes whichever setup dialogs are still referenced as
        /// cancelled.
        /// </summary>
        private void CancelHostOrJoinButton_Click(object sender, RoutedEventArgs e)
        {
            LobbyUi.CancelHostOrJoin();

            if (ServerWpfDialog != null)
            {
                ServerWpfDialog.CloseAsCancel();
            }

            if (ClientWpfDialog != null)
            {
                ClientWpfDialog.CloseAsCancel();
            }
        }

        /// <summary>
        /// Enter in the chat line sends, same as the Send button.
        /// </summary>
        private void OnSendChatKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SendChat();
                ChatTextBox.ScrollToEnd();
            }
        }

        private void TopicsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshTopicInformation();
        }

        /// <summary>
        /// Reloads the viewed forum, or the root when none is known, then the selected topic.
        /// </summary>
        private void RefreshForumsBtn_Click(object sender, RoutedEventArgs e)
        {
            RefreshForumInformation();
            RefreshTopicInformation();
        }

        private void GameListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void SubforumListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }


        /// <summary>
        /// A new topic needs a known current forum. After the modal editor closes, both title and
        /// first post must be non-empty; the topic is then posted and the current forum viewed
        /// again so the topic list updates, with a placeholder shown on failure.
        /// </summary>
        private void NewTopicButton_Click(object sender, RoutedEventArgs e)
        {
            string forumId = FindCurrentForumId();
            if (!string.IsNullOrEmpty(forumId))
            {
                var newTopicWindow = new Window
                {
                    Title = "Create New Post",
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    Height = 480,
                    Width = 700,
                    Owner = Window
                };
                var newTopicWpfDialog = new NewTopicWpfDialog(newTopicWindow);
                newTopicWindow.Content = newTopicWpfDialog;
                newTopicWindow.ShowDialog();

                string topicName = newTopicWpfDialog.TopicName;
                string firstPost = newTopicWpfDialog.FirstPost;

                if (!string.IsNullOrEmpty(topicName) && !string.IsNullOrEmpty(firstPost))
                {
                    LobbyUi.NewTopicForum(forumId, topicName, firstPost);

                    string refreshedForumId = FindCurrentForumId();
                    if (refreshedForumId != null)
                    {
                        if (!LobbyUi.ViewForum(refreshedForumId))
                        {
                            ShowForumViewError();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Goes to the parent forum, or to the root forum when no parent is known.
        /// </summary>
        private void SubforumNavigateUpButton_Click(object sender, RoutedEventArgs e)
        {
            string forumParentId = FindCurrentParentForumId();

            if (string.IsNullOrEmpty(forumParentId))
            {
                // get root
                if (!LobbyUi.ViewForum())
                {
                    ShowForumViewError();
                }
                return;
            }

            if (!LobbyUi.ViewForum(forumParentId))
            {
                ShowForumViewError();
            }
        }


        /// <summary>
        /// Posts only with a selected topic and non-empty text, but always clears the box and
        /// reloads the topic.
        /// </summary>
        private void ReplyToForum_Click(object sender, RoutedEventArgs e)
        {
            string replyText = ReplyTextBox.Text;
            if (!string.IsNullOrEmpty(CurrentTopicId) && !string.IsNullOrEmpty(replyText))
            {
                LobbyUi.ReplyToTopicForum(CurrentTopicId, replyText);
            }

            ReplyTextBox.Text = "";
            RefreshTopicInformation();
        }

        /// <summary>
        /// Makes the selected topic current and lets the ViewTopicForum result pick the caption.
        /// Without a selection nothing changes, CurrentTopicId included.
        /// </summary>
        private void RefreshTopicInformation()
        {
            var ti = TopicsListView.SelectedValue as ForumInfo;
            if (ti != null)
            {
                this.CurrentTopicId = ti.ID;
                if (!LobbyUi.ViewTopicForum(CurrentTopicId))
                {
                    this.CurrentTopicTextBlock.Text = "FORUM NOT AVAILABLE";
                }
                else
                {
                    this.CurrentTopicTextBlock.Text = "Current Topic: " + ti.Name;
                }
            }
        }

        /// <summary>
        /// Views the forum from the last listing, or the root forum before any listing or when the
        /// listing has no This entry.
        /// </summary>
        private void RefreshForumInformation()
        {
            string forumId = FindCurrentForumId();

            if (string.IsNullOrEmpty(forumId))
            {
                // get root
                if (!LobbyUi.ViewForum())
                {
                    ShowForumViewError();
                }
                return;
            }
            if (!LobbyUi.ViewForum(forumId))
            {
                ShowForumViewError();
            }
        }

        /// <summary>
        /// Reports failure as a single placeholder entry in the subforum list.
        /// </summary>
        private void ShowForumViewError()
        {
            this.SubforumDataCollection.Clear();
            this.SubforumDataCollection.Add(new ForumInfo{Name="FORUM NOT AVAILABLE"});
        }


        /// <summary>
        /// The entry whose This is set describes the viewed forum; its ID is returned, or null when
        /// there is no listing or no such entry.
        /// </summary>
        private string FindCurrentForumId()
        {
            if (this.ViewForumJson == null)
            {
                return null;
            }

            ViewForumJson vf = ViewForumJson.Find(x => x.This != null);
            if (vf == null)
            {
                return null;
            }

            if (vf.This == null)
            {
                return null;
            }

            return vf.This.ID;
        }
        /// <summary>
        /// Takes the first entry with a Parent and returns the parent's ID only if that same entry
        /// also has This; otherwise null, which callers treat as the root.
        /// </summary>
        private string FindCurrentParentForumId()
        {
            if (this.ViewForumJson == null)
            {
                return null;
            }

            ViewForumJson vf = ViewForumJson.Find(x => x.Parent != null);
            if (vf == null)
            {
                return null;
            }

            if (vf.This == null)
            {
                return null;
            }

            return vf.Parent.ID;
        }

        private void BkgImage_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens the modal options window only when an option controller was given.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (OptionController == null) return;
            var optionsWindow = new Window
            {
                Title = "Set Options",
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Height = 300,
                Width = 300,
                Owner = Window
            };
            var optionsWpfDialog = new OptionsWpfDialog(OptionController, optionsWindow);
            optionsWindow.Content = optionsWpfDialog;
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(optionsWindow);
            optionsWindow.ShowDialog();
        }
    }
}
