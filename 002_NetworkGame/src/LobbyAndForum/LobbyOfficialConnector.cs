/*
 * Talks to the web portal over HTTP for serial verification, account registration, login, forum
 * browsing and posting, and lobby and game-server discovery. Every request goes through Fetch,
 * which POSTs to a URL, keeps session cookies in one static jar shared by all instances, and
 * returns the reply split into lines. The first line carries a numeric status, where 0 means
 * success. DisplayError turns non-zero codes into messages using the code table and shows them
 * both through the StatusMessaging event and a splash box. Results come back through return
 * values, out and ref parameters, static events, and static caches (game servers, routing server,
 * address-to-Suid map) that the getters at the end read.
 */
namespace NetworkGame.LobbyAndForum
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Windows;

    using NetworkGame.DataObjects;

    public class LobbyOfficialConnector
    {
        #region Fields

        private const string LobbyUrlBase = "http://www.gameportal.example/games_exchange/coh_pc/";
        private const string ForumUrlBase = "http://www.gameportal.example/forum/ingame/coh_pc/";
        private const string ForumOtherUrlBase = "http://www.gameportal.example/forum/ingame/coh_pc/";
        private const string ForumAuthenticationUrlBase = "http://www.gameportal.example/forum/ingame/coh_pc/";
        private const string PortalHost = "http://www.gameportal.example";
        // Points the portal requests at another host, e.g. GAME_PORTAL_URL=http://127.0.0.1:8088
        private const string PortalSetting = "GAME_PORTAL_URL";

        /// <summary>
        /// Static, so every instance and every request shares the same session cookies. Fetch
        /// attaches the jar to each request and adds each response's cookies to it, which is how a
        /// login carries over to later calls.
        /// </summary>
        private static readonly CookieContainer _CookieJar = new CookieContainer();
        /// <summary>
        /// Filled by FindServers and copied out by GetGameServers; its contents are replaced as a
        /// whole on each FindServers that gets past the routing-server line.
        /// </summary>
        private static readonly List<AddressAndPort> _GameServers = new List<AddressAndPort>();
        /// <summary>
        /// Rebuilt by each PollLobby that receives a peer list, and queried by FindSuid.
        /// </summary>
        private static readonly Dictionary<AddressAndPort, Suid> _AddressAndPortToSuidDict = new Dictionary<AddressAndPort, Suid>();

        /// <summary>
        /// Maps the portal's status codes to user-facing text for DisplayError. -1 is also the code
        /// Fetch itself returns when the request or read fails, and codes missing here are shown as
        /// unspecified.
        /// </summary>
        private static readonly Dictionary<int, String> ErrorsDictionary = new Dictionary<int, String>
                                                                               {
                                                                                   {-1, "Empty or bad response from server."},
                                                                                   { 1, "Transfered not enough data."},
                                                                                   { 2, "Serial number blacklisted."},
                                                                                   { 3, "Serial number is nonexistent."},
                                                                                   { 4, "Serial number is registered already.  Please use the Torletro login and password to which this serial number has been registered."},
                                                                                   { 5, "Serial number isn’t registered."},
                                                                                   { 6, "User hasn’t logged in."},
                                                                                   { 7, "Login already exists.  Please choose a new login name."},
                                                                                   { 8, "Login syntax error."},
                                                                                   { 9, "Login isn’t activated."},
                                                                                   {10, "Login and/or password are/is wrong for serial number. Authorization was failed."},
                                                                                   {11, "User has 1 or more serials."},
                                                                                   {12, "E-mail already exists in database.  Please use the login name associated with this e-mail or use a different e-mail address."},
                                                                                   {13, "E-mail isn't correct."},
                                                                                   {14, "Password is too short."},
                                                                                   {15, "Generic error"},
                                                                                   {20, "Game url is undefined."},
                                                                                   {21, "Game URL does not exist."},
                                                                                   {22, "Game is not active for serial exchange."},
                                                                               };

        /// <summary>
        /// Static events, raised synchronously on the calling thread and only when a handler is
        /// attached: status lines, parsed forum lists, parsed topic posts, and a reply that was
        /// accepted.
        /// </summary>
        public static event Action<string> StatusMessaging;
        public static event Action<List<ViewForumJson>> ForumViewing;
        public static event Action<List<ViewTopicJson>> TopicInfoGetting;
        public static event Action<PostMessageForumJson> ForumReplying;
        /// <summary>
        /// Routing server from the last FindServers that parsed its routing line; null before that.
        /// </summary>
        private static AddressAndPort _lobbyAddressAndPort;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Sends the request with no body.
        /// </summary>
        private static String[] Fetch(String address)
        {
            return Fetch(address, null);
        }

        /// <summary>
        /// Performs one request and returns the reply text split into lines, with carriage returns
        /// removed. Any WebException on connect or read, or a missing response stream, is reported
        /// via StatusMessaging and returned as the single line "-1", which DisplayError maps to the
        /// empty-or-bad-response message. Because Split always yields at least one element, element
        /// 0 always exists; an empty body gives one empty string.
        /// </summary>
        private static String[] Fetch(String address, String jsonToPost)
        {
            var sb = new StringBuilder();
            var buffer = new byte[8192];
            // One stateful decoder is used across all reads, so a multi-byte UTF-8 character split
            // between two 8192-byte chunks still decodes correctly. The char array is sized with
            // GetMaxCharCount, so decoding one chunk never overflows it.
            var decoder = Encoding.UTF8.GetDecoder();
            var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            var portal = Environment.GetEnvironmentVariable(PortalSetting);
            // When the variable is set, the PortalHost prefix in the address is swapped for its
            // value with any trailing slash removed. The path and query after the host are kept
            // unchanged.
            if (!String.IsNullOrEmpty(portal)) address = address.Replace(PortalHost, portal.TrimEnd('/'));
            // ReSharper disable once PossibleNullReferenceException
            var request = (HttpWebRequest) WebRequest.Create(address);
            request.CookieContainer = _CookieJar;

            // Every request is sent as POST, including those with no body; the parameters still
            // travel in the query string.
            request.Method = "POST";
            // Only the forum post methods pass a body. It is written as JSON, and the writer is
            // closed before GetResponse so the whole body has been written.
            if (jsonToPost != null)
            {
                request.ContentType = "application/json";
                var sw = new System.IO.StreamWriter(request.GetRequestStream());
                sw.Write(jsonToPost);
                sw.Close();
            }
            HttpWebResponse response;
            try
            {
                // GetResponse throws WebException both for transport failures and for HTTP error
                // statuses, so both end up as "-1".
                response = (HttpWebResponse) request.GetResponse();
            }
            catch (WebException e)
            {
                StatusMessageLine("Web Exception: " + e.Message);
                return new[] {"-1"};
            }

            // Each cookie from the reply is given an expiry 3000 days ahead, is marked unexpired
            // and has its path cleared before it goes into the jar. This keeps it in the jar well
            // beyond any lifetime the server set.
            for (int i = 0; i < response.Cookies.Count; i++)
            {
                var cookie = response.Cookies[i];
                cookie.Expires = DateTime.Now + new TimeSpan(3000, 0, 0, 0);
                cookie.Expired = false;
                cookie.Path = String.Empty;
            }
            _CookieJar.Add(response.Cookies);

            var stream = response.GetResponseStream();
            if (stream == null)
            {
                StatusMessageLine("Error: No response from server.");
                response.Close();
                return new[] {"-1"};
            }

            Int32 nBytesRead;
            // Reads until Read returns 0 at end of stream. A WebException mid-read discards the
            // partial text and returns "-1".
            do
            {
                try
                {
                    nBytesRead = stream.Read(buffer, 0, buffer.Length);
                }
                catch (WebException e)
                {
                    StatusMessageLine("Web Exception: " + e.Message);
                    response.Close();
                    return new[] { "-1" };
                }
                if (nBytesRead != 0)
                {
                    String text = new String(chars, 0, decoder.GetChars(buffer, 0, nBytesRead, chars, 0));
                    sb.Append(text);
                }
            } while (nBytesRead > 0);
            response.Close();

            String returnValue = sb.ToString();
            // Removing every '\r' before splitting on '\n' makes CRLF and LF replies give the same
            // lines, and a trailing newline leaves an empty last element. Example:
            // "0\r\n{...}\r\n" becomes ["0", "{...}", ""].
            returnValue = returnValue.Replace("\r", "");
            return returnValue.Split('\n');
        }

        /// <summary>
        /// Appends a newline so each message reaches subscribers as a complete line.
        /// </summary>
        private static void StatusMessageLine(String msg)
        {
            if (StatusMessaging != null)
            {
                StatusMessaging(msg + System.Environment.NewLine);
            }
        }

        /// <summary>
        /// Fetches one forum's listing. On status 0, the second line is a JSON object whose values
        /// are ViewForumJson entries, and these are passed as a list to ForumViewing. On a non-zero
        /// status the raw first line is shown instead of the table text. Invalid JSON returns false
        /// without a message, and a non-numeric first line makes Convert.ToInt32 throw to the
        /// caller.
        /// </summary>
        public Boolean ViewForum(String forumId)
        {
            String parsStr = String.Format("{0}view_forum.php?forumID={1}", ForumUrlBase, forumId);
            var result = Fetch(parsStr);

            if (result == null)
            {
                MsgSplash.Show("Error Logging In to Forum: No response from server", "Forum Error");
                return false;
            }
            var resultLines = result;
            // An empty first line is what an empty body produces, so it is reported as no
            // response.
            if (String.IsNullOrEmpty(resultLines[0]))
            {
                MsgSplash.Show("Error Logging In to Forum: No response from server", "Forum Error");
                return false;
            }
            var errNo = Convert.ToInt32(resultLines[0].Replace("/r", ""));
            if (errNo == 0)
            {
                var json = resultLines[1];

                var jsonMaker = new JsonMaker<Dictionary<string, ViewForumJson>>();
                bool validJson;

                var book = jsonMaker.Deserialize(json, out validJson);
                if (!validJson)
                {
                    return false;
                }
                var list = book.Values.ToList();
                if (ForumViewing != null)
                {
                    ForumViewing(list);
                }
            }
            else
            {
                var errStr = resultLines[0];
                MsgSplash.Show("Error Viewing Forum: " + errStr, "Forum Error");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same flow as the forumId overload but for the top-level listing. Here a non-zero status
        /// is shown through the error table rather than as the raw line.
        /// </summary>
        public Boolean ViewForum()
        {
            String parsStr = String.Format("{0}view_forum.php", ForumUrlBase);
            var result = Fetch(parsStr);

            if (result == null)
            {
                MsgSplash.Show("Error Logging In to Forum: No response from server", "Forum Error");
                return false;
            }
            if (String.IsNullOrEmpty(result[0]))
            {
                MsgSplash.Show("Error Logging In to Forum: No response from server", "Forum Error");
                return false;
            }
            var errNo = Convert.ToInt32(result[0].Replace("/r", ""));
            if (errNo == 0)
            {
                var json = result[1];

                var jsonMaker = new JsonMaker<Dictionary<string, ViewForumJson>>();
                bool validJson;

                var book = jsonMaker.Deserialize(json, out validJson);
                if (!validJson)
                {
                    return false;
                }
                var list = book.Values.ToList();
                if (ForumViewing != null)
                {
                    ForumViewing(list);
                }
                return true;
            }
            else
            {
                DisplayError(errNo, "Error Logging In to Forum");
                return false;
            }
        }

        /// <summary>
        /// Turns a raw status line into a code: empty or non-integer text becomes -1 and shows the
        /// empty-or-bad-response message. Example: "12" shows the e-mail-exists text, "abc" shows
        /// the -1 text, and "0" shows nothing.
        /// </summary>
        private static void DisplayError(String error, String title)
        {
            if (String.IsNullOrEmpty(error))
            {
                DisplayError(-1, title);
                return;
            }

            int errorNo;
            try
            {
                errorNo = Convert.ToInt32(error);
            }
            catch (FormatException)
            {
                errorNo = -1;
            }
            DisplayError(errorNo, title);
        }

        /// <summary>
        /// Code 0 is silent, which lets callers pass every reply's status here unconditionally.
        /// Known codes show their table text and others show text such as "Unspecified Error: 16".
        /// Each message goes both to StatusMessaging and to a splash box with the given title.
        /// </summary>
        private static void DisplayError(int errorNo, String title)
        {
            if (errorNo == 0) return;
            String errStr;
            if (ErrorsDictionary.TryGetValue(errorNo, out errStr))
            {
                StatusMessageLine(errStr);
                MsgSplash.Show(errStr, title);
                return;
            }
            errStr = "Unspecified Error: " + errorNo;
            StatusMessageLine(errStr);
            MsgSplash.Show(errStr ,title);
        }


        /// <summary>
        /// Posts a reply as a JSON body to post_message.php and passes the first line to
        /// DisplayError, which stays silent on 0. Only a line that trims to "0" counts as success,
        /// after which ForumReplying receives the same post object that was sent. A transport
        /// failure arrives as "-1", so it is shown and returns false.
        /// </summary>
        public Boolean ReplyForum(String topicId, String text)
        {
            var post = new PostMessageForumJson(topicId, text);
            var jsonMaker = new JsonMaker<PostMessageForumJson>();
            var postString = jsonMaker.Serialize(post);

            String parsStr = String.Format("{0}post_message.php", ForumUrlBase);
            var result = Fetch(parsStr, postString);
            DisplayError(result[0], "Error Replying to Forum");
            if (result[0].Trim() != "0") return false;
            if (ForumReplying != null)
            {
                ForumReplying(post);
            }
            return true;
        }


        /// <summary>
        /// Uses the same endpoint as ReplyForum but with a NewTopicForumJson body. Success is a
        /// first line that trims to "0", and no event is raised.
        /// </summary>
        public Boolean NewTopicForum(String forumId, String name, String textFirstPost)
        {
            var post = new NewTopicForumJson(forumId, textFirstPost, name);
            var jsonMaker = new JsonMaker<NewTopicForumJson>();
            var postString = jsonMaker.Serialize(post);

            String parsStr = String.Format("{0}post_message.php", ForumUrlBase);
            var result = Fetch(parsStr, postString);
            DisplayError(result[0], "Error Posting Message");
            return result[0].Trim() == "0";
        }

        /// <summary>
        /// The status display and the parse are independent. Whenever a second line exists, it is
        /// parsed as a dictionary of ViewTopicJson and the values go to TopicInfoGetting. The
        /// method returns false only for invalid JSON; with a one-line reply nothing is parsed and
        /// the result is true.
        /// </summary>
        public Boolean ViewTopicForum(String topicId)
        {
            String parsStr = String.Format("{0}view_topic.php?topicID={1}", ForumUrlBase, topicId);
            var resultLines = Fetch(parsStr);
            DisplayError(resultLines[0], "Error Displaying Topic");
            if (resultLines.Count() > 1)
            {
                var json = resultLines[1];

                var jsonMaker = new JsonMaker<Dictionary<string, ViewTopicJson>>();
                bool validJson;

                var book = jsonMaker.Deserialize(json, out validJson);
                if (!validJson)
                {
                    return false;
                }
                var list = book.Values.ToList();
                if (TopicInfoGetting != null)
                {
                    TopicInfoGetting(list);
                }
            }
            return true;
        }

        /// <summary>
        /// Checks a serial with the portal, then runs the login dialog, which may switch into
        /// account registration. The first reply line starts with a status code followed by a
        /// space, and an optional second line holds the current game version. Returns true when the
        /// user closed the login dialog without asking to create an account, or when registration
        /// succeeded; login, password and lobbyPort then hold what the dialogs returned. Error
        /// statuses reset them to null, null and 0.
        /// </summary>
        public Boolean VerifySerialNumberAndPromptForLoginAndPassword(String serial, String gameVersion, ref String login, ref String password, ref Int32 lobbyPort)
        {
            String parsStr = String.Format("{0}serial_information.php?serial_num={1}&password=EXCHANGE_PASSWORD", ForumAuthenticationUrlBase, serial);
            String[] result = Fetch(parsStr);
            if (result == null)
            {
                MsgSplash.Show("Serial verification error: No response from server", "Serial Number Error");
                login = null;
                password = null;
                lobbyPort = 0;
                return false;
            }
            if (result.Length > 1)
            {
                var ver = result[1];
                // A version mismatch only warns and verification continues. The check is skipped
                // when the caller passes no version.
                if (!String.IsNullOrEmpty(gameVersion) && ver != gameVersion)
                {
                    MsgSplash.Show("Incorrect Game Version.  You do not have the most up-to-date version of the game.  " +
                                   "It is recommended to get the most up-to-date version.  " +
                                   "You may try to play with your older version, but you may experience critical issues.  " +
                                   "The current version is " + ver,
                                   "Incorrect Version");
                }
            }
            // The first space-separated token is the status code, for example "0" from a line "0
            // name".
            var lines = result[0].Split(new[] {' '});

            if (!lines.Any())
            {
                MsgSplash.Show("Serial verification error: No response from server", "Serial Number Error");
                login = null;
                password = null;
                lobbyPort = 0;
                return false;
            }
            // An empty first token covers both an empty body and a line that starts with a space.
            if (lines[0] == "")
            {
                MsgSplash.Show("Serial verification error: Bad response from server", "Serial Number Error");
                login = null;
                password = null;
                lobbyPort = 0;
                return false;
            }
            var errNo = Convert.ToInt32(lines[0]);
            if (errNo == 0)
            {
                // On success, the first line minus its first character is taken as the registered
                // login and offered as the dialog's initial value; any stray line breaks are
                // removed.
                login = result[0].Substring(1, result[0].Length-1);
                login = login.Replace("\r", "");
                login = login.Replace("\n", "");
                StatusMessageLine("Serial verification success.");
                LoginAndPasswordWpfDialog wpf = null;
                // PromptForLoginAndPassword returns false only when the dialog could not be built.
                // In that case wpf is null and this returns false. After a normal close wpf is
                // set, so CreateAccount is read from a real dialog.
                if (!PromptForLoginAndPassword(ref login, ref password, ref lobbyPort, out wpf))
                {
                    if (wpf == null || !wpf.CreateAccount) return false;
                }
                // Choosing to create an account discards the entered login and runs the
                // registration loop, whose outcome becomes the overall result.
                if (wpf.CreateAccount)
                {
                    login = null;
                    bool verifySerialNumber;
                    if (RegisterSerialNumber(serial, ref login, out password, out lobbyPort, out verifySerialNumber))
                    {
                        return verifySerialNumber;
                    }
                    return false;
                }
                return true;
            }
            // Code 5 is the table's serial-not-registered status. The login is cleared so the
            // dialog opens blank, and the same login-or-register choice follows. A failed
            // registration falls through to the final false.
            if (errNo == 5)
            {
                login = null;
                LoginAndPasswordWpfDialog wpf = null;
                if (!PromptForLoginAndPassword(ref login, ref password, ref lobbyPort, out wpf))
                {
                    return false;
                }
                if (wpf.CreateAccount)
                {
                    login = null;
                    bool verifySerialNumber;
                    if (RegisterSerialNumber(serial, ref login, out password, out lobbyPort, out verifySerialNumber))
                    {
                        return verifySerialNumber;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // Any other status shows its message and resets the outputs.
                DisplayError(result[0], "Serial Number Verification Error");
                login = null;
                password = null;
                lobbyPort = 0;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Shows the login dialog in a borderless, fixed-size 300 by 450 modal window, prefilled
        /// with the current values. ShowDialog returns only after the window closes; then login,
        /// password and port are copied back from the dialog and true is returned. A
        /// SocketException while building the dialog resets the outputs and returns false with wpf
        /// left null.
        /// </summary>
        private static Boolean PromptForLoginAndPassword(ref String login, 
                                                         ref String password,
                                                         ref Int32 lobbyPort,
                                                         out LoginAndPasswordWpfDialog wpf)
        {

            var window = new System.Windows.Window
                             {
                                 Title = "Login and Password",
                                 WindowStyle = WindowStyle.None,
                                 ResizeMode = ResizeMode.NoResize,
                                 Height = 450d,
                                 Width = 300d
                             };
            wpf = null;
            try
            {
                wpf = new LoginAndPasswordWpfDialog(window, login, password, lobbyPort, false);
            }
            catch(System.Net.Sockets.SocketException)
            {
                login = null;
                password = null;
                lobbyPort = 0;
                return false;
            }
            window.Content = wpf;
            window.ShowDialog();
            login = wpf.Login;
            password = wpf.Password;
            lobbyPort = wpf.LobbyPort;
            return true;
        }

        /// <summary>
        /// Loops over the registration dialog until the portal accepts a registration or the user
        /// cancels. A dialog result with login, password and e-mail all null counts as a cancel and
        /// returns false. Any empty field re-prompts with a reminder, and a rejected registration,
        /// already explained by RegisterUser, opens the dialog again. verifySerialNumber is true
        /// only on the success path; password and lobbyPort hold the values from the last dialog
        /// shown.
        /// </summary>
        private Boolean RegisterSerialNumber(String serial, ref String login, out String password, out Int32 lobbyPort, out Boolean verifySerialNumber)
        {
            String email = PromptRegistrationDialog(ref login, out password, out lobbyPort);
            if (login == null && password == null && email == null)
            {
                verifySerialNumber = false;
                return false;
            }
            verifySerialNumber = false;
            while (true)
            {
                while (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(email))
                {
                    MsgSplash.Show("Please enter all required information.");
                    email = PromptRegistrationDialog(ref login, out password, out lobbyPort);
                    if (login == null && password == null && email == null)
                    {
                        return false;
                    }
                }
                if (login != null)
                {
                    verifySerialNumber = RegisterUser(serial, login, password, email);
                    if (verifySerialNumber)
                    {
                        return true;
                    }
                }
                email = PromptRegistrationDialog(ref login, out password, out lobbyPort);
                if (login == null && password == null && email == null)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Shows the registration dialog in a borderless, fixed-size 450 by 630 modal window
        /// prefilled with login. After it closes, login, password and port are copied back and the
        /// e-mail is returned. RegisterSerialNumber treats all three strings being null as a
        /// cancel.
        /// </summary>
        private static String PromptRegistrationDialog(ref String login, out String password, out Int32 lobbyPort)
        {
            var window = new System.Windows.Window()
            {
                Title = "Registration",
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                Height = 630d,
                Width = 450d
            };
            var wpf = new RegisterWpfDialog(window, login);
            window.Content = wpf;
            window.ShowDialog();
            login = wpf.Login;
            password = wpf.Password;
            lobbyPort = wpf.LobbyPort;
            String email = wpf.Email;
            return email;
        }

        /// <summary>
        /// Registers the serial with the chosen login, password and e-mail, which are URL-encoded
        /// into the query; the serial is inserted as given. Status 0 reports success, and other
        /// codes are shown through the error table. A first line that is not an integer makes
        /// Convert.ToInt32 throw to the caller.
        /// </summary>
        private Boolean RegisterUser(String serial, String login, String password, String email)
        {
            String parsStr = String.Format("{0}register.php?serial_num={1}&login={2}&password={3}&email={4}",
                                           LobbyUrlBase,
                                           serial,
                                           WebUtility.UrlEncode(login),
                                           WebUtility.UrlEncode(password),
                                           WebUtility.UrlEncode(email));
            String[] result = Fetch(parsStr);
            var errNo = Convert.ToInt32(result[0].Replace("/r", ""));
            if (errNo == 0)
            {
                StatusMessageLine("Registration success.");
                return true;
            }
            DisplayError(errNo, "Registration Error");
            return false;
        }

        /// <summary>
        /// Logs in to the lobby and sends the local lobby port as AccessPort. On status 0, the
        /// first line minus its first two characters is returned in ourAddress; for example "0 abc"
        /// gives "abc". A non-numeric status token makes Convert.ToInt32 throw to the caller.
        /// </summary>
        public Boolean LoginUser(String serial, String login, String password, Int32 lobbyPort, out String ourAddress)
        {
            String parsStr = String.Format("{0}auth.php?serial_num={1}&login={2}&password={3}&AccessPort={4}",
                                           LobbyUrlBase,
                                           serial,
                                           WebUtility.UrlEncode(login),
                                           WebUtility.UrlEncode(password),
                                           lobbyPort);
            String[] result = Fetch(parsStr);
            if (result == null)
            {
                ourAddress = null;
                StatusMessageLine("Login User Error: No response from server");
                MsgSplash.Show("Login Error: No response from server");
                return false;
            }
            var lines = result[0].Split(new[] { ' ' });

            if (!lines.Any())
            {
                MsgSplash.Show("Login Error: No response from server", "Error");
                ourAddress = null;
                return false;
            }
            Int32 errNo = Convert.ToInt32(lines[0]);
            if (errNo == 0)
            {
                ourAddress = result[0].Substring(2, result[0].Length-2);
                StatusMessageLine("Login success.");
                return true;
            }
            ourAddress = null;
            DisplayError(errNo, "Login Error");
            return false;
        }

        /// <summary>
        /// Same pattern as LoginUser, but against the forum's auth endpoint and without a port. On
        /// status 0, ourAddress is everything after the first character of the first line.
        /// </summary>
        public Boolean LoginForumUser(String serial, String login, String password, Int32 lobbyPort, out String ourAddress)
        {
            String parsStr = String.Format("{0}auth.php?serial_num={1}&login={2}&password={3}",
                                           ForumUrlBase,
                                           serial,
                                           WebUtility.UrlEncode(login),
                                           WebUtility.UrlEncode(password));
            String[] result = Fetch(parsStr);
            if (result == null)
            {
                ourAddress = null;
                StatusMessageLine("Login Forum User error: No response from server");
                return false;
            }
            var lines = result[0].Split(new[]{' '});

            if (!lines.Any())
            {
                MsgSplash.Show("Login Forum User error: No response from server", "Serial Number Error");
                ourAddress = null;
                return false;
            }
            var errNo = Convert.ToInt32(lines[0]);
            if (errNo == 0)
            {
                    ourAddress = result[0].Substring(1);
                StatusMessageLine("Forum Login success.");
                return true;
            }
            ourAddress = null;
            DisplayError(errNo, "Forum Login Error");
            return false;
        }

        /// <summary>
        /// Requests ping.php for the serial. Any reply other than exactly "0", including the "-1"
        /// from a failed request, is shown as an error.
        /// </summary>
        public void PingTheLobby(String serial, String login, String password)
        {
            String parsStr = String.Format("{0}ping.php?serial_num={1}&password=EXCHANGE_PASSWORD", LobbyUrlBase, serial);
            var result = Fetch(parsStr);
            if (result[0] != "0")
            {
                DisplayError(result[0], "Ping Error");
            }
        }

        /// <summary>
        /// Loads the routing server and the game-server list. The expected reply is a status line,
        /// a routing port, the routing server as "address;port", then one "address;port" line per
        /// game server; fewer than three lines is rejected. A bad routing line returns false before
        /// the cached list is touched. Game-server lines that do not parse, such as the empty line
        /// left by a trailing newline, are skipped.
        /// </summary>
        public Boolean FindServers()
        {
            String parsStr = String.Format("{0}servers.php?password=EXCHANGE_PASSWORD", LobbyUrlBase);
            var result = Fetch(parsStr);
            if (result == null)
            {
                MsgSplash.Show("No response from servers.php.", "Forum Error");
                return false;
            }
            var resultLines = Fetch(parsStr).ToList();
            DisplayError(resultLines[0], "Fetch Game Servers Error");
            if (resultLines.Count >= 3)
            {
                // Each RemoveAt(0) shifts the next field to index 0, so index 0 is read three
                // times for three different fields.
                resultLines.RemoveAt(0);
                var routingPort = Convert.ToInt32(resultLines[0]);
                resultLines.RemoveAt(0);
                _lobbyAddressAndPort = StringToAddressAndPort(resultLines[0]);
                if (_lobbyAddressAndPort == null)
                {
                    MsgSplash.Show("Invalid format from servers.php.", "Forum Error");
                    return false;
                }
                resultLines.RemoveAt(0);
                // Cleared only after the routing line parsed, so the list is replaced as a whole
                // by this reply's servers.
                _GameServers.Clear();
                foreach (var line in resultLines)
                {
                    var addressAndPort = StringToAddressAndPort(line);
                    if (addressAndPort != null)
                    {
                        _GameServers.Add(addressAndPort);
                    }
                }
                return true;
            }
            MsgSplash.Show("Too short response from servers.php.", "Forum Error");
            return false;
        }

        /// <summary>
        /// Parses "address;port" with a semicolon as separator. Anything without exactly two parts,
        /// or with a non-integer port, yields null. Example: "host;27015" gives host with port
        /// 27015, while "host" or "a;b;c" give null; the address part is not checked.
        /// </summary>
        private static AddressAndPort StringToAddressAndPort(String s)
        {
            if (s == null)
            {
                return null;
            }
            var ipColonPort = s.Split(new[] { ';' });
            if (ipColonPort.Count() != 2)
            {
                return null; 
            }
            Int32 port;
            var address = ipColonPort[0];
            try
            {
                port = Convert.ToInt32(ipColonPort[1]);
            }
            catch(FormatException)
            {
                return null;
            }
            var addressAndPort = new AddressAndPort(address, port);
            return addressAndPort;
        }

        /// <summary>
        /// Fetches the peer list, where each line is "address port id" separated by single spaces.
        /// The reply counts as a list only when its first line is longer than three characters. For
        /// a list, peerAddressList and the address-to-Suid map are cleared and rebuilt, while the
        /// id list is only appended to.
        /// </summary>
        public static void PollLobby(List<String> peerAddressList, List<Int32> peerTorletroUserIds)
        {
            String parsStr = String.Format("{0}lobby.php?password=EXCHANGE_PASSWORD&AccessPort=true&GetUID=true", LobbyUrlBase);
            var result = Fetch(parsStr);
            if (result.Length > 0 && result[0].Length > 3)
            {
                peerAddressList.Clear();
                _AddressAndPortToSuidDict.Clear();
                foreach (String s in result)
                {
                   var fieldStrings = s.Split(new[]{' '}) ;
                    // Lines with any other number of fields, including the trailing empty line,
                    // are skipped. Example: "h 5000 42" adds "h 5000" to the address list and 42
                    // to the id list, and maps (h, 5000) to Suid 42.
                    if (fieldStrings.Count() == 3)
                    {
                        var address = fieldStrings[0] + " " + fieldStrings[1];
                        // The address is added before the numbers are parsed, so it stays in the
                        // list even when they fail.
                        peerAddressList.Add(address);
                        // A non-numeric port or id shows the reply's first line through the error
                        // table. An out-of-range number skips that line's id and mapping without a
                        // message.
                        try
                        {
                            var ipString = fieldStrings[0];
                            var portInt = Convert.ToInt32(fieldStrings[1]);
                            var suid = Convert.ToInt32(fieldStrings[2]);
                            peerTorletroUserIds.Add(suid);
                            _AddressAndPortToSuidDict[new AddressAndPort(ipString, portInt)] = new Suid(suid);
                        }
                        catch (FormatException)
                        {
                            DisplayError(result[0], "Format Error from Lobby.php");
                        }
                        catch (OverflowException)
                        {
                        }
                    }
                }
            }
            else
            {
                // A first line of three characters or fewer is treated as a status, and "0" is
                // silent.
                if (result[0] != null && result[0] != "0")
                {
                    DisplayError(result[0], "Poll Lobby Error");
                }
            }
        }

        /// <summary>
        /// Looks up the id recorded by the last PollLobby and returns null when that address and
        /// port were not listed. Matching relies on AddressAndPort's Equals and GetHashCode.
        /// </summary>
        public Suid FindSuid(AddressAndPort ap)
        {
            Suid sUid;
            var success = _AddressAndPortToSuidDict.TryGetValue(ap, out sUid);
            return success ? sUid : null;
        }

        /// <summary>
        /// Requests logout for the serial and ignores the reply. A failed request is still reported
        /// through StatusMessaging by Fetch.
        /// </summary>
        public void LeaveTheLobby(String serial)
        {
            String parsStr = String.Format("{0}logout.php?pwd=LOGOUT_PASSWORD&serial={1}",
                                           LobbyUrlBase, serial);
            Fetch(parsStr);
        }

        /// <summary>
        /// Returns a new list so callers cannot change the cached one; the AddressAndPort objects
        /// themselves are shared.
        /// </summary>
        public List<AddressAndPort> GetGameServers()
        {
            return _GameServers.ToList();
        }

        /// <summary>
        /// Null until FindServers has parsed a routing line.
        /// </summary>
        public AddressAndPort GetRoutingServer()
        {
            return _lobbyAddressAndPort;
        }

        #endregion Methods
    }
}
