/*
 * A drawable game component that owns a text console and maps typed command words to debug and
 * cheat handlers. The handlers change the shared Context or toggle flags on Application.GodMode.
 * The constructor hands HandleInput to the console prompt and fills the command table. HandleInput
 * splits a line on spaces, runs the handler keyed by the first word or prints an error, then
 * prompts again. Many handlers act on Context.MovingPiece and do nothing when it is null. No
 * handler reads its tokens.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ViewSpace.Lighting;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.DORVADEX.XNA.Console
{
    /// <summary>
    /// Marks the component's strings as not localizable, which covers the fixed command words and
    /// help text.
    /// </summary>
    [Localizable(false)]
    public class ZalteVanConsoleInterpreter : DrawableGameComponent

    {
        /// <summary>
        /// Parses a delegate to a command function that handles a command
        /// invoked when the user presses enter during console execution,
        /// with an array of tokens forming the command string parsed upon enter,
        /// separated by whitespace.
        /// </summary>
        private delegate void InputHandling(string[] tokens);

        /// <summary>
        /// Shared game state, set once in the constructor, that most handlers read and change.
        /// </summary>
        private readonly Context Context;
        /// <summary>
        /// Created by the constructor. All output and prompting goes through it.
        /// </summary>
        public XnaConsoleComponent Console;

        /// <summary>
        /// The command pattern action library for these input tokens.
        /// </summary>
        private Dictionary<string, InputHandling> HandlerDict = new Dictionary<string, InputHandling>();

        /// <summary>
        /// Used to init the console interpreter and console 
        /// </summary>
        /// <param name="game"></param>
        /// <param name="context"></param>
        /// <param name="font"></param>
        public ZalteVanConsoleInterpreter(Game game, Context context, SpriteFont font) : base(game)
        {
            Context = context;
            Console = new XnaConsoleComponent(game, font);
            // Input only arrives after the constructor returns, so the table below is complete
            // before HandleInput can run.
            Console.Prompt(">>", HandleInput);
            // Keys use the dictionary's default comparer, so they are case-sensitive: "Help" does
            // not match. Add throws on a duplicate key, so each word can be registered once.
            HandlerDict.Add("help", OnHelp);
            HandlerDict.Add("die", OnDie);
            HandlerDict.Add("hitme", OnHitMe);
            HandlerDict.Add("immob", OnImmob);
            HandlerDict.Add("rally", OnRally);
            HandlerDict.Add("hide", OnHide);
            HandlerDict.Add("bbtest", OnBbTest);
            HandlerDict.Add("morecaps", OnMoreCaps);
            HandlerDict.Add("moreaps", OnMoreAps);
            HandlerDict.Add("cards", OnCards);
            HandlerDict.Add("germancon", OnGermanCon);
            HandlerDict.Add("russiancon", OnRussianCon);
            HandlerDict.Add("undying", OnUndying);
            HandlerDict.Add("aispy", OnAiSpy);
            HandlerDict.Add("advedit", OnAdvEdit);
            HandlerDict.Add("freecam", OnFreeCamera);
            HandlerDict.Add("see", OnSee);
            HandlerDict.Add("loadlight", OnLoadLight);
        }

        private void OnLoadLight(string[] tokens)
        {
            // Reloads lighting settings through the LightManager singleton.
            LightManager.Instance.Open();
        }

        private void OnSee(string[] tokens)
        {
            // Rebuilds line of sight in the mode that reveals everything.
            Context.RebuildLOSSeeAll();
        }

        private void OnImmob(string[] tokens)
        {
            // Sets a fixed 99 immobilized turns rather than adding to the current count.
            if (Context.MovingPiece != null)
                Context.MovingPiece.ImmobilizedTurns = 99;
        }

        private static void OnAiSpy(string[] tokens)
        {
            // Each GodMode handler flips its flag, so typing the command twice restores the
            // setting.
            Application.GodMode.AISpy = !Application.GodMode.AISpy;
        }

        private static void OnAdvEdit(string[] tokens)
        {
            Application.GodMode.SceneryModelsInEditor = !Application.GodMode.SceneryModelsInEditor;
        }

        private static void OnFreeCamera(string[] tokens)
        {
            Application.GodMode.FreeCamera = !Application.GodMode.FreeCamera;
        }

        private void OnUndying(string[] tokens)
        {
            if (Context.MovingPiece != null)
            {
                // Only CohPiece instances carry the defense values, so any other piece type is
                // left unchanged.
                var piece = Context.MovingPiece as CohPiece;
                if (piece != null)
                {
                    // All four defense values, front and flank plus their armored variants, are
                    // set to 99.
                    piece.FlankDefense = 99;
                    piece.FrontDefense = 99;
                    piece.FrontDefenseIsArmored = 99;
                    piece.FlankDefenseIsArmored = 99;
                }
            }
        }

        private void OnHitMe(string[] tokens)
        {
            if (Context.MovingPiece != null)
            {
                CohDamage iDamage;
                // The damage result is not used.
                CohAttacker.GiveDamage(Context.MovingPiece as CohPiece, out iDamage);
            }
        }

        private void OnHide(string[] tokens)
        {
            // The else belongs to the inner if, so this toggles the hidden state of the moving
            // piece.
            if (Context.MovingPiece != null)
                if (Context.MovingPiece.Hider.Hidden)
                    Context.MovingPiece.Hider.Unhide();
                else
                    Context.MovingPiece.Hider.Hide();
        }

        private void OnRally(string[] tokens)
        {
            if (Context.MovingPiece != null)
            {
                var cohPiece = Context.MovingPiece as CohPiece;
                if (cohPiece != null)
                    cohPiece.HealDamage();
            }
        }

        private void OnGermanCon(string[] tokens)
        {
            // Flips whether the German player is computer-controlled. The Russian handler does the
            // same for its player.
            Context.PlayerManager[PlayerName.Germans].IsComputer = !Context.PlayerManager[PlayerName.Germans].IsComputer;
        }

        private void OnRussianCon(string[] tokens)
        {
            Context.PlayerManager[PlayerName.Russians].IsComputer = !Context.PlayerManager[PlayerName.Russians].IsComputer;
        }

        private void OnMoreAps(string[] tokens)
        {
            // Sets the moving piece's action points to exactly 999.
            if (Context.MovingPiece != null)
                Context.MovingPiece.Mover.SetAPs(999);
        }

        private void OnCards(string[] tokens)
        {
            // Gives the active player, not a piece, one of each card.
            Context.GameScene.CardManager.DrawOneOfEachCard(Context.ActivePlayer);
        }

        private void OnMoreCaps(string[] tokens)
        {
            // Writes 999 straight to Context.Caps. No piece is involved, and it does not depend on
            // a moving piece.
            Context.Caps = 999;
        }

        private void OnBbTest(string[] tokens)
        {
            Application.GodMode.BillBoardTest = !Application.GodMode.BillBoardTest;
        }

        private void OnDie(string[] tokens)
        {
            if (Context.MovingPiece != null)
            {
                // The piece is marked and then the marked pieces are removed at once, so it
                // disappears within this command.
                Context.PieceManager.MarkForRemoval(Context.MovingPiece);
                Context.PieceManager.RemoveMarkedPieces();
            }
        }

        private void OnHelp(string[] tokens)
        {
            // This list is written by hand. It must be kept in step with the keys registered in
            // the constructor.
            Console.WriteLine("     help - Shows this help list");
            Console.WriteLine("     die - Marks currently moving piece for removal");
            Console.WriteLine("     hitme - Damages currently moving piece");
            Console.WriteLine("     immob - Immobilizes currently moving piece");
            Console.WriteLine("     rally - Rallies the moving piece");
            Console.WriteLine("     hide - Hides or unhides current piece");
            Console.WriteLine("     morecaps - Gives current player 999 CAPs");
            Console.WriteLine("     moreaps - Gives current moving piece 999 APs");
            Console.WriteLine("     bbtest - Toggles billboard test mode");
            Console.WriteLine("     cards - Draw one of each card in game deck for active player");
            Console.WriteLine("     germancon - Toggles human/AI control of German player");
            Console.WriteLine("     russiancon - Toggles human/AI control of Russian player");
            Console.WriteLine("     undying - Raise unit's defense to 99");
            Console.WriteLine("     aispy - Toggles ability to see list of AI scripts in unit tooltip and always see AI-controlled units");
            Console.WriteLine("     advedit - Turns on advanced scenario editor tools (note that some of these may be obsolete)");
            Console.WriteLine("     freecam - Toggles limitations on camera heights and angles");
            Console.WriteLine("     see - Temporarily reveals entire map");
            Console.WriteLine("     loadlight - Reload lighting settings file Data/LightData.xml");
        }

        public void HandleInput(string str)
        {
            // Splits on single spaces only. "die  now" gives ["die", "", "now"], and an empty line
            // gives [""], which matches no key and prints the error.
            string[] tokens = str.Split(' '); // The first token is a command handler key. The rest are parameters.
            InputHandling action = null;
            if (HandlerDict.TryGetValue(tokens[0], out action))
            {
                action(tokens);
            }
            else
            {
                Console.WriteLine("ERROR: Unrecognized command.");
            }
            // Runs after both a handled command and an error, so the console prompts again after
            // every line.
            Console.Prompt(">>", HandleInput);
        }
    }
}
