/*
 * Sends each player action in a networked game as a packet and then applies the same action to the
 * local game. Every public method marked NetworkMethod first calls SendPacketForThisMethod, which
 * puts together the caller's name, the random seed (or -1 for Ping) and the tokens, logs them and
 * passes them to NetworkFacade. The method then turns its tokens into pieces, players, coordinates
 * or enum values and runs the matching game command or raises a static event. The constructor
 * records these methods by name through reflection, and the two start methods load a scenario or
 * save and mark which players are local.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using ZalteVan.Application;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.Network;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;
using ZalteVan.DORVADEX.RandomNumbers;
using Lib;
using Microsoft.Xna.Framework.Graphics;
using NetworkGame;
using NetworkGame.Gamers;
using FileDialog = System.Windows.Forms.OpenFileDialog;
using MessageBox = System.Windows.Forms.MessageBox;

namespace ZalteVan.Controllers.Network
{
    [Localizable(false)]
    public class UserInterface
    {
        /// <summary>
        /// Token text that stands for an absent value: a missing save game, a missing entry
        /// direction, a missing carrier name or no piece to activate.
        /// </summary>
        public static string NullString = "null";

        /// <summary>
        /// The delegates below give the shapes of the static events that network methods raise.
        /// Whatever game state subscribes to an event receives the parsed values.
        /// </summary>
        public delegate void UserInterfacing(string[] tokens);

        public delegate void ArtilleryStrikeNexting();

        public delegate void ReinforcementSetting(int rnfIndex);

        public delegate void ReinforcementAdding(MapCoord coord, Directions? dir, string loadOnPieceName);

        public delegate void ReinforcementUndoing();

        public delegate void SomethingPlacing(MapCoord coord);

        public delegate void SomethingUnPlacing(MapCoord coord);

        public delegate void PlacementDoneing();

        public delegate void PointBuySelecting(string masterName);

        public delegate void PointBuyUnselecting(string masterName);

        public delegate void PointBuyDoneing();

        public delegate void PickSomethingStateHexPicking(MapCoord coord);

        public delegate void PickSomethingStatePiecePicking(Piece piece);

        public delegate void PickSomethingStateCanceling();

        public delegate void GamerLeaving(string gamerName);

        /// <summary>
        /// Maps a method name to its MethodInfo, so a name token can be matched to the public
        /// method it came from.
        /// </summary>
        protected readonly Dictionary<string, MethodInfo> CallDict = new Dictionary<string, MethodInfo>();

        /// <summary>
        /// Maps the same method names to the StringValue of their NetworkMethod attribute. The
        /// value is null when no such attribute is found.
        /// </summary>
        protected readonly Dictionary<string, string> NetworkMethodTypeDict = new Dictionary<string, string>();

        protected readonly GameScene.GameScene GameScene;

        protected readonly Context Context;

        /// <summary>
        /// All events are static, so they are shared by every UserInterface instance.
        /// </summary>
        public static event UserInterfacing StartNetworkGameHandler;

        public static event Action NetworkGameStarting;

        public static event Action NetworkGameEnding;

        public static event ArtilleryStrikeNexting ArtilleryStrikeNextingHandler;

        public static event ReinforcementSetting ReinforcementSettingHandler;

        public static event ReinforcementAdding ReinforcementAddingHandler;

        public static event ReinforcementUndoing ReinforcementUndoingHandler;

        public static event SomethingPlacing SomethingPlacingHandler;

        public static event SomethingUnPlacing SomethingUnPlacingHandler;

        public static event PlacementDoneing PlacementDoneingHandler;

        public static event PointBuySelecting PointBuySelectHandler;

        public static event PointBuyUnselecting PointBuyUnselectingHandler;

        public static event PointBuyDoneing PointBuyDoneingHandler;

        public static event PickSomethingStateHexPicking PickSomethingStateHexPickingHandler;

        public static event PickSomethingStatePiecePicking PickSomethingStatePiecePickingHandler;

        public static event PickSomethingStateCanceling PickSomethingStateCancelingHandler;

        public static event GamerLeaving GamerLeavingHandler;

        /// <summary>
        /// A single chat channel shared by every instance. ChatString and GamerLeaveTheGame report
        /// to it.
        /// </summary>
        public static readonly Subject ChatSubject = new Subject();

        public UserInterface(Context context, GameScene.GameScene gameScene)
        {
            Context = context;
            GameScene = gameScene;
            // GetMethods returns only public methods, so a non-public method is never registered
            // even if it carries NetworkMethod.
            MethodInfo[] methods = typeof (UserInterface).GetMethods();
            foreach (MethodInfo method in methods)
            {
                if (IsMemberNetworkMethod(method))
                {
                    CallDict[method.Name] = method;
                    // Null is stored first and then replaced by the attribute's StringValue. For
                    // example, StartNetworkGame ends up with "ZalteVan", while Pass keeps whatever
                    // the bare attribute holds.
                    NetworkMethodTypeDict[method.Name] = null;
                    foreach (Attribute attr in method.GetCustomAttributes(true))
                    {
                        var msgCommand = attr as NetworkMethod;
                        if (null != msgCommand)
                            NetworkMethodTypeDict[method.Name] = msgCommand.StringValue;
                    }
                }
            }
        }

        /// <summary>
        /// Leaves Context and GameScene null and both dictionaries empty.
        /// </summary>
        protected UserInterface()
        {
        }

        protected static bool IsMemberNetworkMethod(MemberInfo member)
        {
            // Counts attributes found with inheritance enabled. A single NetworkMethod attribute
            // is enough.
            return
                member.GetCustomAttributes(true).OfType<NetworkMethod>().Any();
        }

        protected virtual void SendPacketForThisMethod(string[] tokenArguments)
        {
            // Frame 0 is this method and frame 1 is its immediate caller. The caller must
            // therefore be the network method itself, not a helper, or the wrong name goes into
            // the packet.
            var stackTrace = new StackTrace();
            string thisMethodName = stackTrace.GetFrame(1).GetMethod().Name;
            var tokenList = new List<string>()
                                {
                                    thisMethodName
                                };
            // The packet layout is name, seed, then the tokens in order. Ping sends -1 instead of
            // reading RandGen. Every other method sends the current seed, so the packet carries
            // the generator state from the moment it was sent.
            if (thisMethodName == "Ping")
                tokenList.Add(Convert.ToString(-1));
            else tokenList.Add(Convert.ToString(RandGen.GetSeed()));
            if (tokenArguments != null)
                tokenList.AddRange(tokenArguments);
            // Only for the log. For example, Stall with token "P1" logs "Send: Stall|<seed>|P1|"
            // with a trailing bar.
            string s = "";
            foreach (string t in tokenList)
                s += t + "|";
            LogFile.Network.Log("Send: " + s);
            NetworkFacade.Game.SendPacketForGame(tokenList.ToArray());
        }

        private Piece FindPiece(string name)
        {
            return Context.PieceManager.PieceList.FirstOrDefault(x => x.UnitName == name);
        }

        private Player FindPlayer(string name)
        {
            return Context.PlayerManager[name];
        }

        /// <summary>
        /// Combines a folder and a file name taken from tokens. It throws if the resolved path
        /// leaves the folder. It returns the combined path, not the full path.
        /// </summary>
        private static string CombineInsideFolder(string baseFolder, string name)
        {
            string combined = Path.Combine(baseFolder ?? "", name);
            // A null or empty folder is checked against the current directory. The separator is
            // appended so that a sibling folder whose name starts with the same text is not
            // treated as inside.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(combined);
            // The check ignores case. For example, folder "Scenarios" and name "..\x.xml" resolve
            // outside the root, so an ArgumentException is thrown before any file is opened.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("File name is outside its folder: " + name);
            return combined;
        }

        #region Network

        /// <summary>
        /// Tokens: scenario file name inside the custom scenario folder, option string, and save
        /// name or "null".
        /// </summary>
        [NetworkMethod(StringValue = "ZalteVan")]
        public void StartNetworkGameCustomScenario(params string[] tokens)
        {
            // The path check runs before the packet is sent, so a name outside the folder is never
            // forwarded.
            string localFilename = CombineInsideFolder(AppPath.CustomScenarioPath, tokens[0]);
            string optionString = tokens[1];
            string saveGame = tokens[2];
            SendPacketForThisMethod(tokens);
            StartNetworkGame_Common(localFilename, optionString, saveGame);

            // Subscribers get the raw tokens after the game has been loaded. NetworkGameStarting
            // is raised last and only if it has subscribers.
            StartNetworkGameHandler(tokens);
            if (NetworkGameStarting != null)
                NetworkGameStarting();
        }

        /// <summary>
        /// Same token layout as the custom version, but the scenario is resolved against the
        /// standard scenario folder.
        /// </summary>
        [NetworkMethod(StringValue = "ZalteVan")]
        public void StartNetworkGame(params string[] tokens)
        {
            string localFilename = CombineInsideFolder(AppPath.ScenarioPath, tokens[0]);
            string optionString = tokens[1];
            string saveGame = tokens[2];
            SendPacketForThisMethod(tokens);
            StartNetworkGame_Common(localFilename, optionString, saveGame);

            StartNetworkGameHandler(tokens);
            if (NetworkGameStarting != null)
                NetworkGameStarting();
        }

        /// <summary>
        /// Loads either a multiplayer save, when saveGame is not "null", or a fresh scenario. Both
        /// paths switch the scene to PlayVideoState and stop the main menu.
        /// </summary>
        private void StartNetworkGame_Common(string localFilename, string optionString, string saveGame)
        {
            if (saveGame != NullString)
            {
                // The save name is also confined to the multiplayer save folder.
                Context.GameScene.OpenGameFromWithinGame(CombineInsideFolder(AppPath.SaveMultiPlayerGamePath, saveGame));
                Context.GameScene.GameSceneStateMachine.SwitchCommand(
                    (int)CohMachineFactory.States.PlayVideoState).Execute();
                Context.GameScene.ZalteVan.StopMainMenu();
            }
            else
            {
                // Options are applied and the scene is cleared before the scenario opens, so the
                // new scenario starts with these options.
                OptionManager.Instance.SetOptionsFromOptionString(optionString);
                GameScene.Clear();
                Context.GameScene.GameSceneStateMachine.SwitchCommand(
                    (int)CohMachineFactory.States.PlayVideoState).Execute();
                Context.GameScene.ZalteVan.StopMainMenu();
                GameScene.OpenScenario(localFilename, false, false);
                // Every player is reset to human and remote first, so no local flag from an
                // earlier game carries over.
                foreach (Player p in Context.PlayerManager)
                    p.IsComputer = false;
                foreach (Player p in Context.PlayerManager)
                    p.IsLocal = false;

                // Only the nation played by our own gamer name becomes local. Gamers whose nation
                // name matches no player are skipped.
                List<GamerData> gamerList = NetworkFacade.Game.GetGamerList();
                foreach (GamerData d in gamerList)
                {
                    Player playerNating = Context.PlayerManager[d.PlayingNationName];
                    if (playerNating != null)
                    {
                        if (d.GamerName == NetworkFacade.Game.OurGamerName)
                            playerNating.IsLocal = true;
                    }
                }
            }
        }


        [NetworkMethod]
        public void Pass(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            new Pass_Command().Execute();
        }

        [NetworkMethod]
        public void Stall(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            new Stall_Command(piece).Execute();
        }

        [NetworkMethod]
        public void SwitchToNormalOrders(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            new SwitchToNormalOrders_Command().Execute();
        }

        [NetworkMethod]
        public void SwitchToCommandOrders(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            new SwitchToCommandOrders_Command().Execute();
        }

        [NetworkMethod]
        public void SwitchToCapOrders(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            new SwitchToCapOrders_Command().Execute();
        }

        /// <summary>
        /// Converts one CAP to AP only when the order mode is not CAP. The packet is sent either
        /// way.
        /// </summary>
        [NetworkMethod]
        public void CapToAp(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            if (Context.OrderMode.orderMode != OrderMode.Type.CAP)
                new CAPToAP_Command(1).Execute();
        }

        [NetworkMethod]
        public void CapToRollBonus(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            new CAPToRollBonus_Command(1).Execute();
        }

        [NetworkMethod]
        public void RollBonusToCap(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            new RollBonusToCAP_Command(1).Execute();
        }

        [NetworkMethod]
        public void CapsToInitBonus(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            new CycleCAPForInitBonus_Command().Execute();
        }

        [NetworkMethod]
        public void Rally(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            // A fresh random value is taken for the rally roll. This happens after the seed was
            // already put into the packet.
            new Rally_Command(RandGen.GetRandom(), piece, false, true).Execute();
        }

        [NetworkMethod]
        public void Hide(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            new Hide_Command(piece).Execute();
        }

        [NetworkMethod]
        public void Unhide(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            new Unhide_Command(piece).Execute();
        }

        [NetworkMethod]
        public void EnterBunker(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            new EnterBunker_Command(piece, false).Execute();
        }

        [NetworkMethod]
        public void EnterGunPit(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            new EnterGunPit_Command(piece, false).Execute();
        }

        [NetworkMethod]
        public void EnterTrench(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            new EnterTrench_Command(piece, false).Execute();
        }

        [NetworkMethod]
        public void ExitDefense(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            new ExitDefense_Command(piece).Execute();
        }

        [NetworkMethod]
        public void CreateHastyDefense(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            new HastyDefense_Command(piece).Execute();
        }

        [NetworkMethod]
        public void EnterLoadMode(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            new EnterLoadMode_Command().Execute();
        }

        [NetworkMethod]
        public void Unload(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            new Unload_Command(piece).Execute();
        }

        [NetworkMethod]
        public void UnloadCarriedPiece(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            // Only the first carried piece is unloaded, and only if its command reports it can be
            // done. With an empty carry list nothing happens.
            List<Piece> carryList = piece.Carrier.GetCarryList();
            if (carryList.Count > 0)
            {
                if (new Unload_Command(carryList[0]).CanDo())
                    new Unload_Command(carryList[0]).Execute();
            }
        }

        [NetworkMethod]
        public void PlayCard(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            // tokens[0] is the player name and tokens[1] the card name.
            Player player = FindPlayer(tokens[0]);
            string cardName = tokens[1];

            IEnumerable<CohCards> cards = GameScene.CardManager.GetCardsForPlayer(player);
            if (cards != null)
            {
                // The first card matching both the player and the card name is played. The break
                // ensures at most one card is played per packet.
                foreach (CohCards card in cards)
                {
                    if ((card.PlayerName == player.Name) && (card.Name == cardName))
                    {
                        new PlayCard_Command(card).Execute();
                        break;
                    }
                }
            }
        }

        [NetworkMethod]
        public void PickHexInPickSomethingState(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            // A coordinate always takes two tokens, which are passed together to MapCoord.Parse.
            var coord = MapCoord.Parse(tokens[0], tokens[1]);
            // With no subscriber, a message box is shown instead of acting on the hex.
            if (PickSomethingStateHexPickingHandler == null)
                MessageBox.Show(@"PickSomethingStateHexPickingHandler not set.");
            else
                PickSomethingStateHexPickingHandler(coord);
        }

        [NetworkMethod]
        public void PickPieceInPickSomethingState(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            if (PickSomethingStatePiecePickingHandler == null)
                MessageBox.Show(@"PickSomethingStatePiecePickingHandler not set.");
            else
                PickSomethingStatePiecePickingHandler(piece);
        }

        [NetworkMethod]
        public void CancelPickSomethingState(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            PickSomethingStateCancelingHandler();
        }

        [NetworkMethod]
        public void LaySmoke(params string[] tokens)
        {
            // Tokens: piece name, then the two coordinate tokens of the target hex.
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            MapCoord coord = MapCoord.Parse(tokens[1], tokens[2]);
            new SmokeLocation_Command(RandGen.GetRandom(), piece, coord).Execute();
        }

        [NetworkMethod]
        public void AttackLocation(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            MapCoord coord = MapCoord.Parse(tokens[1], tokens[2]);
            // A missing piece stops the attack, but the packet has already been sent by then.
            if (piece == null)
                return;
            new AttackLocation_Command(piece, coord).Execute();
        }

        [NetworkMethod]
        public void GroupAddUnit(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            new GroupAddUnit_Command(Context, piece).Execute();
        }

        [NetworkMethod]
        public void LoadUnit(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            // tokens[0] is the piece being loaded and tokens[1] the piece carrying it.
            Piece mover = FindPiece(tokens[0]);
            Piece carrier = FindPiece(tokens[1]);
            new Load_Command(mover, carrier).Execute();
        }

        [NetworkMethod]
        public void GroupActivateUnit(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            new GroupActivateUnit_Command(Context, piece).Execute();
        }

        [NetworkMethod]
        public void ActivateUnit(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            // "null" means no piece. The current activation is ended and then a null activation is
            // executed.
            if (tokens[0] == NullString)
            {
                new EndActivation_Command().Execute();
                new ActivateUnit_Command(null).Execute();
                return;
            }
            Piece piece = FindPiece(tokens[0]);
            // A piece that is unknown or no longer active ends the current activation first.
            // ActivateUnit_Command still runs afterwards with that piece, which may be null.
            if (piece == null || !Context.ActivePieces.Contains(piece))
            {
                //there are no more pieces to activate so end the activation
                new EndActivation_Command().Execute();
            }
            new ActivateUnit_Command(piece).Execute();
        }

        [NetworkMethod]
        public void GroupMovePiece(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);

            // Tokens: piece name, two coordinate tokens, entry direction or "null", and the
            // deployment flag.
            Piece piece = FindPiece(tokens[0]);
            MapCoord coord = MapCoord.Parse(tokens[1], tokens[2]);
            // Enum.Parse matches the enum member name and throws on an unknown one. For example,
            // "null" gives no direction.
            Directions? entryDir = tokens[3] == NullString ? null : (Directions?)Enum.Parse(typeof(Directions), tokens[3]);
            // bool.Parse accepts "True" or "False" in any case and throws on anything else.
            bool isDeployment = bool.Parse(tokens[4]);
            new GroupMovePiece_Command(RandGen.GetRandom(), piece, coord, entryDir, isDeployment).Execute();
        }

        [NetworkMethod]
        public void MovePiece(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            // The early return comes after sending, so the move is still broadcast even when the
            // piece is not found here.
            if (piece == null)
                return;
            MapCoord coord = MapCoord.Parse(tokens[1], tokens[2]);
            Directions? entryDir = tokens[3] == NullString ? null : (Directions?)Enum.Parse(typeof(Directions), tokens[3]);
            bool isDeployment = bool.Parse(tokens[4]);
            new MovePiece_Command(piece, coord, entryDir, isDeployment, false).Execute();
        }

        [NetworkMethod]
        public void NextPlayer(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            new NextPlayer_Command().Execute();
        }

        [NetworkMethod]
        public void FinishBonusMovesInGroupActivation(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            if (piece == null)
                return;
            new FinishBonusMoves_Command(piece).Execute();
        }

        [NetworkMethod]
        public void PivotPiece(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            // The direction token must name a Directions member. No "null" form is allowed here,
            // unlike the move methods.
            var dir = (Directions)Enum.Parse(typeof(Directions), tokens[1]);
            new PivotPiece_Command(piece, dir).Execute();
        }

        [NetworkMethod]
        public void GroupPivotPiece(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            var dir = (Directions)Enum.Parse(typeof(Directions), tokens[1]);
            new GroupPivotPiece_Command(piece, dir).Execute();
        }

        [NetworkMethod]
        public void PivotPieceAsAction(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            Piece piece = FindPiece(tokens[0]);
            if (piece == null)
                return;
            var dir = (Directions)Enum.Parse(typeof(Directions), tokens[1]);
            new PivotPieceAsAction_Command(piece, dir).Execute();
        }

        [NetworkMethod]
        public void SelectNextRoute(params string[] tokens)
        {
            // The coordinate is parsed before sending, so a bad coordinate throws before any
            // packet is sent.
            MapCoord coord = MapCoord.Parse(tokens[0], tokens[1]);
            SendPacketForThisMethod(tokens);
            Context.MovingPiece.Mover.SelectNextRoute(coord);
        }

        [NetworkMethod]
        public void SaveGame(params string[] tokens)
        {
            // Builds a name like "<folder><scenario file> - A v.s. B Turn 3.2". Gamers appear in
            // GetGamerList order, followed by turn and activation numbers. The folder path is
            // appended without a separator, so it must already end with one.
            var fileName = new StringBuilder();
            fileName.Append(AppPath.SaveMultiPlayerGamePath);
            fileName.Append(Path.GetFileName(Context.GameScene.Scenario.Filename));
            fileName.Append(" - ");
            bool first = true;
            List<GamerData> gamerList = NetworkFacade.Game.GetGamerList();
            foreach (GamerData d in gamerList)
            {
                if (!first)
                    fileName.Append(" v.s. ");
                first = false;
                fileName.Append(d.GamerName);
            }
            fileName.Append(" Turn ");
            fileName.Append(Context.TurnNumber);
            fileName.Append(".");
            fileName.Append(Context.ActivationNumberForTurn);
            string fileName1 = fileName.ToString();
            // The game is saved before the packet is sent, so the packet goes out only after
            // SaveGame returns without throwing.
            Context.GameScene.SaveGame(fileName1);

            SendPacketForThisMethod(tokens);
        }

        [NetworkMethod]
        public void AddArtilleryStrike(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            // Tokens: two coordinate tokens, artillery type, optimistic dice, pessimistic dice,
            // player name and artillery card number. Convert.ToInt32 throws on non-numeric text.
            MapCoord coord = MapCoord.Parse(tokens[0], tokens[1]);
            var artType = (ArtilleryType)Enum.Parse(typeof(ArtilleryType), tokens[2]);
            int optimisticDice = Convert.ToInt32(tokens[3]);
            int pessimisticDice = Convert.ToInt32(tokens[4]);
            var player = (PlayerName)Enum.Parse(typeof(PlayerName), tokens[5]);
            int artCardNum = Convert.ToInt32(tokens[6]);
            Context.GameScene.ArtilleryStrikes.AddStrike(coord, artType, optimisticDice,
                                                         pessimisticDice, player, artCardNum);
        }

        [NetworkMethod]
        public void NextArtilleryPlan(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            ArtilleryStrikeNextingHandler();
        }

        [NetworkMethod]
        public void SetReinforcement(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            // The reinforcement index is parsed as an integer and passed to the subscriber
            // unchanged.
            int rnfIndex = Convert.ToInt32(tokens[0]);
            ReinforcementSettingHandler(rnfIndex);
        }

        [NetworkMethod]
        public void AddReinforcement(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            MapCoord coord = MapCoord.Parse(tokens[0], tokens[1]);
            // The direction and the carrier name both use "null" for absent. Both are turned into
            // real nulls before the handler is called.
            Directions? dir = tokens[2] == NullString ? null : (Directions?)Enum.Parse(typeof(Directions), tokens[2]);
            string loadOn = tokens[3] == NullString ? null : tokens[3];
            ReinforcementAddingHandler(coord, dir, loadOn);
        }

        [NetworkMethod]
        public void UndoReinforcement(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            ReinforcementUndoingHandler();
        }

        [NetworkMethod]
        public void Ping(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            string gamer = tokens[0];
            // Records when this gamer was last heard from, using local time. tokens[0] is the
            // gamer name.
            NetworkFacade.Game.IGamerManager.SetPing(gamer, DateTime.Now);
        }

        [NetworkMethod]
        public void PlaceSomething(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            MapCoord coord = MapCoord.Parse(tokens[0], tokens[1]);
            SomethingPlacingHandler(coord);
        }

        [NetworkMethod]
        public void UnPlaceSomething(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            MapCoord coord = MapCoord.Parse(tokens[0], tokens[1]);
            SomethingUnPlacingHandler(coord);
        }

        [NetworkMethod]
        public void PlacementDone(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            // Unlike most handlers here, this one is checked for null, so the step is skipped when
            // nothing listens.
            if (PlacementDoneingHandler != null)
                PlacementDoneingHandler();
        }

        [NetworkMethod]
        public void PointBuySelect(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            // tokens[0] is the master name of the entry selected in point buy.
            string masterName = tokens[0];
            PointBuySelectHandler(masterName);
        }

        [NetworkMethod]
        public void PointBuyUnselect(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            string masterName = tokens[0];
            PointBuyUnselectingHandler(masterName);
        }

        [NetworkMethod]
        public void PointBuyDone(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            PointBuyDoneingHandler();
        }

        [NetworkMethod]
        public void ChatString(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            // The chat text is shown in yellow. Any tokens after the first are sent but not
            // displayed.
            ChatSubject.Report(tokens[0], Color.Yellow);
        }

        [NetworkMethod]
        public void GamerLeaveTheGame(params string[] tokens)
        {
            SendPacketForThisMethod(tokens);
            string gamerName = tokens[0];
            // Order matters here: the departure is announced, then the network game is closed, and
            // only then are GamerLeaving subscribers told the gamer's name.
            ChatSubject.Report(String.Format(Resources.UserInterface_GamerLeaveTheGame__0__HAS_LEFT_THE_GAME, gamerName));
            NetworkFacade.Game.CloseGame();
            if (GamerLeavingHandler != null)
                GamerLeavingHandler(gamerName);
        }

        #endregion
    }
}
