/*
 * Keeps a deck of card templates and the cards players currently hold, draws copies from the deck
 * into that held list, and binds each card ID to a shared pair of pre- and post-pick commands. The
 * deck is built in code by InitDeckList or read from an XML file by OpenDeck, which then calls
 * AssignCommands to attach commands by matching IDs against the static definition table. Drawn
 * cards are shallow copies stamped with the player's name, so held cards can be changed or
 * discarded without touching the deck. The nested Processing object holds the card being resolved
 * and the hexes and pieces marked invalid while it resolves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.ModelSpace.Players;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.Properties;

namespace ZalteVan
{
    [Serializable]
    public class CardManager
    {
        #region Crucial for functionality, don't localize!
        /// <summary>
        /// Static table shared by every CardManager. Each ID must equal a CohCards.ID so that
        /// AssignCommands and FindCommands can pair cards with these commands, and the same Pre and
        /// Post objects go to every card with that ID. A card ID missing here makes the CohCards
        /// command getters throw, and for a repeated ID only the first entry is ever found.
        /// </summary>
        private static readonly List<CardCommandDef> _DefinitionList = new List<CardCommandDef>
            {
                new CardCommandDef
                    {
                        ID = "CommandAction",
                        Pre = new CommandAction_Pre_Command(),
                        Post = new CommandAction_Post_Command()
                    },
                new CardCommandDef
                    {
                        ID = "DefuseLandMine",
                        Pre = new DefuseLandMine_Pre_Command(),
                        Post = new DefuseLandMine_Post_Command()
                    },
                new CardCommandDef
                    {
                        ID = "Plus1D6APs",
                        Pre = new Plus1D6APs_Pre_Command(),
                        Post = new Plus1D6APs_Post_Command()
                    },
                new CardCommandDef
                    {
                        ID = "HastyDefense",
                        Pre = new HastyDefense_Pre_Command(),
                        Post = new HastyDefense_Post_Command()
                    },
                new CardCommandDef
                    {
                        ID = "RallyAttempt",
                        Pre = new RallyAttempt_Pre_Command(),
                        Post = new RallyAttempt_Post_Command()
                    },
                new CardCommandDef
                    {
                        ID = "Sniper",
                        Pre = new Sniper_Pre_Command(),
                        Post = new Sniper_Post_Command()
                    },
                new CardCommandDef
                    {
                        ID = "RevealHidden",
                        Pre = new RevealHidden_Pre_Command(),
                        Post = new RevealHidden_Post_Command()
                    },
                new CardCommandDef
                    {
                        ID = "StopVehicle",
                        Pre = new StopVehicle_Pre_Command(),
                        Post = new StopVehicle_Post_Command()
                    },
                new CardCommandDef
                    {
                        ID = "LayLandMine",
                        Pre = new LayLandMine_Pre_Command(),
                        Post = new LayLandMine_Post_Command()
                    },
                new CardCommandDef
                    {
                        ID = "DualAttack",
                        Pre = new DualAttack_Pre_Command(),
                        Post = new DualAttack_Post_Command()
                    },
                new CardCommandDef
                    {
                        ID = "MarkasUsed",
                        Pre = new MarkasUsed_Pre_Command(),
                        Post = new MarkasUsed_Post_Command()
                    },
                new CardCommandDef
                    {
                        ID = "AutoRally",
                        Pre = new AutoRally_Pre_Command(),
                        Post = new AutoRally_Post_Command()
                    }
            };
        #endregion
        /// <summary>
        /// Templates that draws copy from. AddMultiples puts the same object in several slots, so a
        /// card's weight in a draw equals its number of slots.
        /// </summary>
        private List<CohCards> DeckList;
        /// <summary>
        /// Cards drawn and not yet discarded, for all players together; the PlayerName on each
        /// entry tells whose hand it is in.
        /// </summary>
        private List<CohCards> CardList;
        public Processing Process;

        /// <summary>
        /// Leaves the deck empty until OpenDeck fills it. DrawCard on an empty deck throws
        /// ArgumentOutOfRangeException from the list indexer.
        /// </summary>
        public CardManager()
        {
            DeckList = new List<CohCards>();
            CardList = new List<CohCards>();
            Process = new Processing();
        }

        /// <summary>
        /// Builds the default deck but attaches no commands. Cards drawn from it have no
        /// PrePickScript, so the CohCards getters look their commands up by ID on first use.
        /// </summary>
        public CardManager(Context context)
        {
            CardList = new List<CohCards>();
            Process = new Processing();
            InitDeckList();

        }

        /// <summary>
        /// Replaces the deck with the built-in set: 12 CommandAction, 1 StopVehicle and 2 of each
        /// other card, 33 entries in all. Names and texts come from resources, while ID is a fixed
        /// string that must match _DefinitionList and the texture names. Cost fields left unset
        /// stay 0.
        /// </summary>
        private void InitDeckList()
        {
            DeckList = new List<CohCards>();
            AddMultiples(12, new CohCards
            {
                ID = "CommandAction",
                Name = Resources.CardManager_InitDeckList_Command_Action,
                Text = Resources.CardManager_InitDeckList_Allows_any_unit_to_take_one_action_at_no_cost_
            });
            AddMultiples(2, new CohCards
            {
                ID = "DefuseLandMine",
                Name = Resources.CardManager_InitDeckList_Defuse_Land_Mine,
                ApOrCapCost = 2,
                MustSelectHex = true,
                Text = Resources.CardManager_InitDeckList_Remove_one_visible_land_mine_in_a_hex_adjacent_to_a_unit_you_control_
            });
            AddMultiples(2, new CohCards
            {
                ID = "Plus1D6APs",
                Name = Resources.CardManager_InitDeckList_Plus_1D6_APs,
                CapCost = 1,
                Text = Resources.CardManager_InitDeckList_Currently_moving_unit_gains_1_6_Action_Points_
            });
            AddMultiples(2, new CohCards
            {
                ID = "HastyDefense",
                Name = Resources.CardManager_InitDeckList_Hasty_Defense,
                MustSelectPiece = true,
                Text = Resources.CardManager_InitDeckList_Select_a_unit_to_gain_a_hasty_defense_
            });
            AddMultiples(2, new CohCards
            {
                ID = "RallyAttempt",
                Name = Resources.CardManager_InitDeckList_Rally_Attempt,
                MustSelectPiece = true,
                Text = Resources.CardManager_InitDeckList_Allows_the_selected_damaged_unit_to_make_a_free_rally_attempt_
            });
            AddMultiples(2, new CohCards
            {
                ID = "Sniper",
                Name = Resources.CardManager_InitDeckList_Sniper,
                Text = Resources.CardManager_InitDeckList_Causes_the_enemy_to_lose_a_random_amount_of_Command_Action_Points_
            });
            AddMultiples(2, new CohCards
            {
                ID = "RevealHidden",
                Name = Resources.CardManager_InitDeckList_Reveal_Hidden,
                ApOrCapCost = 1,
                MustSelectPiece = true,
                Text = Resources.CardManager_InitDeckList_Discloses_hidden_enemy_units_within_two_hexes_of_the_selected_friendly_unit_
            });
            AddMultiples(1, new CohCards
            {
                ID = "StopVehicle",
                Name = Resources.CardManager_InitDeckList_Stop_Vehicle,
                MustSelectPiece = true,
                Text =
                    Resources.CardManager_InitDeckList_Prevents_selected_enemy_vehicle_from_taking_move_actions_this_turn_
            });
            AddMultiples(2, new CohCards
            {
                ID = "LayLandMine",
                Name = Resources.CardManager_InitDeckList_Lay_Land_Mine,
                ApOrCapCost = 2,
                MustSelectHex = true,
                Text =
                    Resources.CardManager_InitDeckList_Adds_a_land_mine_adjacent_to_a_friendly_unit_that_is_not_in_close_combat_with_the_enemy_
            });
            AddMultiples(2, new CohCards
            {
                ID = "DualAttack",
                Name = Resources.CardManager_InitDeckList_Dual_Attack,
                Text = Resources.CardManager_InitDeckList_Causes_the_enemy_player_to_skip_the_next_two_turns_
            });
            AddMultiples(2, new CohCards
            {
                ID = "MarkasUsed",
                Name = Resources.CardManager_InitDeckList_Mark_as_Used,
                ApOrCapCost = 2,
                MustSelectPiece = true,
                Text =
                    Resources.CardManager_InitDeckList_Removes_all_Action_Points_from_the_selected_enemy_unit_
            });
            AddMultiples(2, new CohCards
            {
                ID = "AutoRally",
                Name = Resources.CardManager_InitDeckList_Auto_Rally,
                ApOrCapCost = 2,
                MustSelectPiece = true,
                Text = Resources.CardManager_InitDeckList_Automatically_rallies_the_selected_damaged_unit_
            });
        }

        /// <summary>
        /// Adds the same instance number times, not copies, so setting commands on one slot sets
        /// them on all of its slots. A number of 0 or less adds nothing.
        /// </summary>
        public void AddMultiples(int number, CohCards card)
        {
            for (int i = 0; i < number; i++)
            {
                DeckList.Add(card);
            }
        }

        /// <summary>
        /// Removes the first held card equal to c. CohCards does not override Equals, so this
        /// compares by reference, and a card that is not held leaves the list unchanged.
        /// </summary>
        public void Discard(CohCards c)
        {
            CardList.Remove(c);
        }

        /// <summary>
        /// Drops the card being resolved from the held list but leaves Process.CardResolvingNow
        /// set; Processing.Clear resets that.
        /// </summary>
        public void DiscardResolving()
        {
            if (Process.CardResolvingNow != null)
                CardList.Remove(Process.CardResolvingNow);
        }

        /// <summary>
        /// For every deck entry, copies the Pre and Post commands of the first definition with the
        /// same ID. Entries with no matching ID keep whatever commands they already had. Copies
        /// drawn afterwards share these command references.
        /// </summary>
        private void AssignCommands(Context context)
        {
            RandGen.GetRandom();
            foreach (CohCards entry in DeckList)
            {
                foreach (CardCommandDef def in _DefinitionList)
                {
                    if (def.ID == entry.ID)
                    {
                        entry.SetPrePickCommand(def.Pre);
                        entry.SetPostPickCommand(def.Post);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Lookup used by CohCards when a card has no commands. An unknown or null ID returns false
        /// with both outputs null, which CohCards turns into a DataException.
        /// </summary>
        public static bool FindCommands(string id, out ICommand pre, out ICommand post)
        {
            foreach (CardCommandDef def in _DefinitionList)
            {
                if (def.ID == id)
                {
                    pre = def.Pre;
                    post = def.Post;
                    return true;
                }
            }
            pre = null;
            post = null;
            return false;
        }

        /// <summary>
        /// Picks a slot with RandGen.Next over the deck size, so duplicated templates come up more
        /// often: in the default deck CommandAction fills 12 of the 33 slots. Only the copy gets
        /// the player's name and goes into the held list. The deck is left unchanged, so the same
        /// template can be drawn again.
        /// </summary>
        public CohCards DrawCard(Player player)
        {
            int index = RandGen.Next(DeckList.Count);
            CohCards card = DeckList[index].ShallowCopy();
            card.PlayerName = player.Name;
            CardList.Add(card);
            return card;
        }

        /// <summary>
        /// Adds a copy of every deck slot, duplicates included. The default deck therefore puts 33
        /// cards into the player's hand, 12 of them CommandAction.
        /// </summary>
        public void DrawOneOfEachCard(Player player)
        {
            foreach (CohCards card in DeckList)
            {
                CohCards c = card.ShallowCopy();
                c.PlayerName = player.Name;
                CardList.Add(c);
            }
        }

        public void Clear()
        {
            CardList.Clear();
        }

        /// <summary>
        /// Lets a CardManager be used directly in foreach over the held cards. Changing CardList
        /// during such a loop makes the enumerator throw.
        /// </summary>
        public IEnumerator<CohCards> GetEnumerator()
        {
            return CardList.GetEnumerator();
        }

        public IEnumerable<CohCards> GetEnumerable()
        {
            return CardList;
        }

        /// <summary>
        /// A null player gives null, not an empty sequence, so callers must check. The query is
        /// deferred: it filters CardList each time it is enumerated, so it reflects draws and
        /// discards made after this call.
        /// </summary>
        public IEnumerable<CohCards> GetCardsForPlayer(Player player)
        {
            if (player == null)
            {
                return null;
            }

            IEnumerable<CohCards> matches = from c in CardList where c.PlayerName == player.Name select c;
            return matches;
        }

        #region XML, serializing.
        public void LoadContent(Context context)
        {
        }

        /// <summary>
        /// A null or empty filename rebuilds the built-in deck and returns before AssignCommands
        /// runs. Otherwise the file is read as a List&lt;CohCards&gt; with DTDs prohibited and no
        /// resolver, and XmlSerializer reports bad content as InvalidOperationException. On the
        /// three caught errors a message box names the file and the previous deck is kept.
        /// AssignCommands still runs over whatever deck is then in place, and other exceptions
        /// propagate.
        /// </summary>
        public void OpenDeck(string filename, Context context)
        {
            if (string.IsNullOrEmpty(filename))
            {
                InitDeckList();
                return;
            }
            try
            {
                using (FileStream f = File.Open(filename, FileMode.Open))
                {
                    var s = new XmlSerializer(DeckList.GetType());
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(f, settings))
                    {
                        DeckList = s.Deserialize(reader) as List<CohCards>;
                    }
                    f.Close();
                }
            }
            catch (InvalidOperationException)
            {
                MessageBox.Show(Resources.CardManager_OpenDeck_Scenario_card_list_file_error_ + filename);
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show(Resources.CardManager_OpenDeck_Scenario_card_list_file_not_found_ + filename);
            }
            catch (DirectoryNotFoundException)
            {
                MessageBox.Show(Resources.CardManager_OpenDeck_Scenario_card_list_directory_not_found_ + filename);
            }
            AssignCommands(context);
        }
        /// <summary>
        /// Writes the current deck to Data\CardData.xml, relative to the working directory,
        /// replacing any existing file. It uses the same format that OpenDeck reads.
        /// </summary>
        private void WriteDeckXml()
        {
            using (FileStream f = File.Open(@"Data\CardData.xml", FileMode.Create))
            {
                var s = new XmlSerializer(DeckList.GetType());
                s.Serialize(f, DeckList);
                f.Close();
            }
        }
        #endregion

        #region Processing.
        /// <summary>
        /// Holds the card currently being played and the hexes and pieces marked invalid while it
        /// resolves; Clear resets all three together.
        /// </summary>
        [Serializable]
        public class Processing
        {
            /// <summary>
            /// The lists are created once and only ever emptied, so callers holding InvalidHexList
            /// or InvalidPieceList keep seeing the current contents.
            /// </summary>
            private readonly List<MapCoord> m_InvalidHexList;
            private readonly List<Piece> m_InvalidPieceList;
            public Processing()
            {
                m_InvalidHexList = new List<MapCoord>();
                m_InvalidPieceList = new List<Piece>();
            }

            public void Clear()
            {
                CardResolvingNow = null;
                InvalidHexList.Clear();
                InvalidPieceList.Clear();
            }

            public CohCards CardResolvingNow { get; set; }

            public List<MapCoord> InvalidHexList
            {
                get { return m_InvalidHexList; }
            }

            public List<Piece> InvalidPieceList
            {
                get { return m_InvalidPieceList; }
            }

            /// <summary>
            /// Appends every coordinate without checking for duplicates, so a hex can appear more
            /// than once; a null list throws.
            /// </summary>
            public void AddToInvalidHex(IEnumerable<MapCoord> list)
            {
                foreach (MapCoord coord in list)
                {
                    InvalidHexList.Add(coord);
                }
            }
            public void AddToInvalidPiece(IEnumerable<Piece> list)
            {
                foreach (Piece piece in list)
                {
                    InvalidPieceList.Add(piece);
                }
            }
            public void AddInvalidHex(MapCoord coord)
            {
                InvalidHexList.Add(coord);
            }
            public void AddInvalidPiece(Piece piece)
            {
                InvalidPieceList.Add(piece);
            }
        }
        #endregion
    }
}
