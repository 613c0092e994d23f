/*
 * Holds the data a scenario is built from, mostly as public properties for XML serialization,
 * along with small per-player records for CAP grants, card draws and default scripts. After
 * construction or loading, InitializeNulls fills any collections that are still null. It also
 * makes this instance the responder for HexRegionDescription's static region lookup. Describe
 * turns the turn-by-turn artillery, reinforcement and victory data into display lines, and
 * LoadIntros replaces the intro textures from disk. ConfirmHashForScenario checks a scenario file
 * and its XML companion against a stored list of file names and hashes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using global::ZalteVan.ModelSpace.Conflict_of_Heroes;
using global::ZalteVan.ModelSpace.GameOptions;
using global::ZalteVan.ModelSpace.Map.TerrainStuff;
using global::ZalteVan.ModelSpace.Pieces;
using global::ZalteVan.ModelSpace.Players;
using global::ZalteVan.Properties;
using global::ZalteVan.DORVADEX;
using global::ZalteVan.DORVADEX.Crypto;
using global::ZalteVan.DORVADEX.Euclid;
using global::ZalteVan.DORVADEX.Serializers;
using global::ZalteVan.DORVADEX.Validation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZalteVan.ModelSpace.Scenarios
{
    /// <summary>
    /// Plain data record naming a player, a CAP amount, and either a specific Turn or, through
    /// AllTurns, every turn. The constructor's card-draw defaults follow the same pattern and leave
    /// Turn unset on AllTurns entries.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Name = {Name}")]
    public class PlayerCapsForTurn
    {
        public PlayerName PlayerName;
        public int CAPS;
        public int Turn;
        public bool AllTurns;
    }

    /// <summary>
    /// Same shape as the CAP record, but it counts cards to draw.
    /// </summary>
    [Serializable]
    public class PlayerCardsForTurn
    {
        public PlayerName PlayerName;
        public int CardsToDraw;
        public int Turn;
        public bool AllTurns;
    }

    /// <summary>
    /// Maps a player to the script file that GetDefaultReinforcementScriptFilename returns.
    /// </summary>
    [Serializable]
    public class DefaultScriptForPlayer
    {
        public PlayerName PlayerName;
        public string ScriptFilename;
    }


    [Serializable]
    public class Scenario : IValidate
    {
        public List<DefaultScriptForPlayer> DefaultScriptForPlayerList = new List<DefaultScriptForPlayer>();

        /// <summary>
        /// Textures are graphics resources and are left out of both binary and XML serialization.
        /// LoadIntros rebuilds them and disposes the old ones.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public readonly List<Texture2D> Intros = new List<Texture2D>();

        /// <summary>
        /// This backing field lets the setter normalize the stored vector in place. Vector3 is a
        /// struct, so Normalize must run on the field itself and not on a copy.
        /// </summary>
        private Vector3 m_SkyLightDirection;
        private WaterProperty m_WaterProperty = new WaterProperty();

        /// <summary>
        /// Static because the region handler event is static. It remembers which scenario
        /// subscribed last, so InitializeNulls can detach that one before attaching a new one.
        /// </summary>
        private static Scenario s_RegionHandlerOwner;

        public Scenario()
        {
            GermanOfficerTextureName = "GermanOfficer001.png";
            RussianOfficerTextureName = "RussianOfficer001.png";

            Name = "ScenarioName";
            Description = "ScenarioDescription";
            GameLengthInTurns = 5;
            ArtilleryList = new List<ArtilleryScenarioData>();
            ReinforcementList = new List<CohReinforcements>();
            VictoryData = new CohScenarioVictoryData();
            RegionList = new List<HexRegionDescription>();
            PlayerCapsForTurnList = new List<PlayerCapsForTurn>();
            // Default draw rules: each side gets a turn-1 entry of 2 cards plus an AllTurns entry
            // of 1 card. Turn stays 0 on the AllTurns entries.
            PlayerCardsForTurnList = new List<PlayerCardsForTurn>
                                         {
                                             new PlayerCardsForTurn
                                                 {
                                                     PlayerName = PlayerName.Germans,
                                                     AllTurns = false,
                                                     CardsToDraw = 2,
                                                     Turn = 1
                                                 },
                                             new PlayerCardsForTurn
                                                 {
                                                     PlayerName = PlayerName.Russians,
                                                     AllTurns = false,
                                                     CardsToDraw = 2,
                                                     Turn = 1
                                                 },
                                             new PlayerCardsForTurn
                                                 {
                                                     PlayerName = PlayerName.Germans,
                                                     AllTurns = true,
                                                     CardsToDraw = 1
                                                 },
                                             new PlayerCardsForTurn
                                                 {
                                                     PlayerName = PlayerName.Russians,
                                                     AllTurns = true,
                                                     CardsToDraw = 1
                                                 },
                                         };
            MapTagList = new List<MapTag>();
            PlaceDataList = new List<PlaceData>();
            HasWaterPlane = true;
            // Assigned through the property, so it is stored normalized, at roughly (0.577,
            // -0.577, -0.577).
            SkyLightDirection = new Vector3(1, -1, -1);
        }

        public Scenario(PlayerManager playerManager)
            : this()
        {
            // Only this constructor creates CohPlayerScores; the parameterless one leaves it null
            // until InitializeNulls runs.
            CohPlayerScores = new CohPlayerScores(playerManager);
        }

        public string Name { get; set; }

        public PlayerName HumanPrefer { get; set; }

        public string Description { get; set; }

        public string MapFilename { get; set; }

        public int GameLengthInTurns { get; set; }

        public string DeckListFilename { get; set; }

        public List<ArtilleryScenarioData> ArtilleryList { get; set; }

        public List<CohReinforcements> ReinforcementList { get; set; }

        public List<PlayerCapsForTurn> PlayerCapsForTurnList { get; set; }

        public List<PlayerCardsForTurn> PlayerCardsForTurnList { get; set; }

        public CameraPositionAndRotation StartCameraHere { get; set; }

        public bool HasWaterPlane { get; set; }

        public ScenarioPointBuyData ScenarioPointBuyData { get; set; }

        public List<PlaceData> PlaceDataList { get; set; }

        public List<MapTag> MapTagList { get; set; }

        public string GermanOfficerTextureName { get; set; }

        public string RussianOfficerTextureName { get; set; }

        public string VideoName { get; set; }

        /// <summary>
        /// Left out of XML, so a scenario read from XML has no scores until InitializeNulls creates
        /// them with a PlayerManager.
        /// </summary>
        [XmlIgnore]
        public CohPlayerScores CohPlayerScores { get; set; }

        /// <summary>
        /// Not stored in XML. Validate complains when it is empty, so whatever loads a scenario has
        /// to set it.
        /// </summary>
        [XmlIgnore]
        public string Filename { get; set; }

        public WaterProperty WaterProperty
        {
            get { return m_WaterProperty; }
            set { m_WaterProperty = value; }
        }

        public Vector3 SkyLightDirection
        {
            get { return m_SkyLightDirection; }
            set
            {
                m_SkyLightDirection = value;
                m_SkyLightDirection.Normalize();
            }
        }

        public Vector3 SkyLightPosition
        {
            // Places the light 50 units back along the incoming direction; with the default
            // direction this is about (-28.9, 28.9, 28.9).
            get { return -50.0f*SkyLightDirection; }
        }

        public CohScenarioVictoryData VictoryData { get; set; }

        public List<HexRegionDescription> RegionList { get; set; }

        /// <summary>
        /// Linear search on ReferenceName that returns the first match, or null when none matches.
        /// The static handler further down matches on Name instead.
        /// </summary>
        public HexRegionDescription GetReferencedRegion(string referenceName)
        {
            foreach (HexRegionDescription r in RegionList)
            {
                if (r.ReferenceName == referenceName)
                {
                    return r;
                }
            }
            return null;
        }

        public int ScenarioVersion { get; set; }

        public void SetZalteVan(Application.ZalteVan zalteVan)
        {
        }

        /// <summary>
        /// Gets or sets the campaign required data for this scenario.
        /// For this to work, the campaign that uses this scenario must also contain
        /// the data.
        /// </summary>
        public string GetPiecesFromCampaignName { get; set; }


        /// <summary>
        /// how many experience points are gained if the scenario is played as part of campaign
        /// </summary>
        public float CampaignGainExperienceFactor { get; set; }

        public string ScenarioDesignerName { get; set; }

        /// <summary>
        /// Replaces each null collection or object with a usable default. The artillery and
        /// reinforcement lists get one default entry each, and the others start empty.
        /// </summary>
        public void InitializeNulls(PlayerManager playerManager)
        {
            if (ArtilleryList == null)
            {
                ArtilleryList = new List<ArtilleryScenarioData> {new ArtilleryScenarioData()};
            }

            if (ReinforcementList == null)
            {
                ReinforcementList = new List<CohReinforcements> {new CohReinforcements()};
            }

            if (MapTagList == null)
            {
                MapTagList = new List<MapTag>();
            }

            if (VictoryData == null)
            {
                VictoryData = new CohScenarioVictoryData();
            }

            if (RegionList == null)
            {
                RegionList = new List<HexRegionDescription>();
            }

            if (CohPlayerScores == null)
            {
                CohPlayerScores = new CohPlayerScores(playerManager);
            }

            if (PlayerCapsForTurnList == null)
            {
                PlayerCapsForTurnList = new List<PlayerCapsForTurn>();
            }

            if (PlayerCardsForTurnList == null)
            {
                PlayerCardsForTurnList = new List<PlayerCardsForTurn>();
            }

            // Detaches the previous owner's handler before attaching this one. This keeps only one
            // Scenario subscribed through this class, and a discarded scenario is not kept
            // reachable through the event. Calling this twice on the same instance detaches and
            // then reattaches it, which leaves a single subscription.
            if (s_RegionHandlerOwner != null)
            {
                HexRegionDescription.GetReferencedRegionHandler -=
                    s_RegionHandlerOwner.HexRegionDescription_GetReferencedRegionHandler;
            }
            s_RegionHandlerOwner = this;
            HexRegionDescription.GetReferencedRegionHandler +=
                HexRegionDescription_GetReferencedRegionHandler;
        }

        /// <summary>
        /// Answers region lookups by Name through List.Find, which returns null when nothing
        /// matches.
        /// </summary>
        private HexRegionDescription HexRegionDescription_GetReferencedRegionHandler(string referenceName)
        {
            return RegionList.Find(x => x.Name == referenceName);
        }

        #region IValidate Members

        /// <summary>
        /// Shows a separate message box for a missing name, map file name or file name instead of
        /// throwing. It then validates every place, artillery and map tag entry.
        /// </summary>
        public void Validate()
        {
            if (string.IsNullOrEmpty(Name))
            {
                MessageBox.Show(Resources.Scenario_Validate_Scenario_Validation_Error___Name__is_not_initialized_);
            }

            if (string.IsNullOrEmpty(MapFilename))
            {
                MessageBox.Show(
                    Resources.Scenario_Validate_Scenario_Validation_Error___MapFileName__is_not_initialized_);
            }

            if (string.IsNullOrEmpty(Filename))
            {
                MessageBox.Show(
                    Resources.Scenario_Validate_Scenario_Validation_Error___Filename__was_not_set_properly_when_scenario_was_loaded_);
            }

            foreach (PlaceData pd in PlaceDataList)
            {
                pd.Validate();
            }

            foreach (ArtilleryScenarioData ad in ArtilleryList)
            {
                ad.Validate();
            }

            foreach (MapTag m in MapTagList)
            {
                m.Validate();
            }
        }

        #endregion

        public List<string> Describe(PlayerManager playerManager, int turn)
        {
            var list = new List<string>();

            // Starts with the name and a blank line; the description and its own blank line are
            // added only when the description is non-empty.
            list.Add(Name);
            list.Add("");

            if (!string.IsNullOrEmpty(Description))
            {
                list.Add(Description);
                list.Add("");
            }

            // Covers the turns from the given one up to GameLengthInTurns inclusive. If turn is
            // already past the end, only the any-time scoring and options sections are produced.
            for (int t = turn; t <= GameLengthInTurns; t++)
            {
                list.Add(string.Format(Resources.Scenario_Describe_DURING_TURN__0_, t));

                foreach (ArtilleryScenarioData ad in ArtilleryList)
                {
                    if (ad.PlanOnTurn == t)
                    {
                        list.Add(string.Format(Resources.Scenario_Describe__0__plan_artillery_strike,
                                               Convert.ToString(ad.PlayerName)));
                    }
                }

                foreach (Player player in playerManager.PlayerList)
                {
                    // Counts the reinforcement entries for this player and turn; a player with
                    // none gets no line.
                    int reinforcements = 0;
                    foreach (CohReinforcements cr in ReinforcementList)
                    {
                        if (cr.ForTurn == t && cr.PlayerName == player.Name)
                        {
                            reinforcements++;
                        }
                    }
                    if (reinforcements > 0)
                    {
                        list.Add(string.Format(Resources.Scenario_Describe__0__receive__1__reinforcements,
                                               Convert.ToString(player.Name),
                                               reinforcements));
                    }
                }

                foreach (TeamName teamName in playerManager.TeamNames)
                {
                    // The flag records that the team's scoring header has already been written.
                    // The header therefore appears once, and only when some hex scores for that
                    // team on this turn.
                    bool first = false;
                    foreach (VictoryHex h in VictoryData.HexList)
                    {
                        // GetValue is checked per team and turn, and hexes worth 0 to this team on
                        // this turn are left out.
                        if (h.GetValue(teamName, t) > 0)
                        {
                            if (!first)
                            {
                                list.Add(string.Format(Resources.Scenario_Describe__0__scoring_, teamName));
                                first = true;
                            }

                            string s;
                            // A deactivated hex is listed with just a deactivated note, without
                            // its point value or conditions.
                            if (h.Deactivated)
                            {
                                s = string.Format(Resources.Scenario_Describe_______0__has_been_deactivated, h.Name);
                            }
                            else
                            {
                                // An active hex shows its point value, then appends any
                                // deactivate-on-score note, the allowed unit list, the unit
                                // removal note and the CAP gain, in that order.
                                s = string.Format(Resources.Scenario_Describe_______0__for__1__points, h.Name,
                                                  h.GetValue(teamName, t));
                                foreach (TeamAndValue tv in h.TeamValuesList)
                                {
                                    if (tv.TeamName == teamName && tv.DeactivateOnScore)
                                    {
                                        s += Resources.Scenario_Describe___Deactivate_upon_scoring_;
                                        break;
                                    }
                                }

                                string command = "";
                                // Joins the allowed unit names with commas: for the names A and B,
                                // the text is the can-score prefix, then A, B, then a closing
                                // parenthesis.
                                if (h.UnitMasterNamesThatCanScoreList != null &&
                                    h.UnitMasterNamesThatCanScoreList.Count > 0)
                                {
                                    command += Resources.Scenario_Describe___Can_score__;
                                    bool firstTime = true;
                                    foreach (string umnt in h.UnitMasterNamesThatCanScoreList)
                                    {
                                        if (!firstTime)
                                        {
                                            command += ", ";
                                        }
                                        firstTime = false;
                                        command += umnt;
                                    }
                                    command += ")";
                                    s += command;
                                }

                                if (h.RemoveScoringUnit)
                                {
                                    s += Resources.Scenario_Describe___Scoring_unit_is_removed_;
                                }

                                if (h.CapsGainedWhenScoring > 0)
                                {
                                    s += string.Format(Resources.Scenario_Describe___CAPs_gained___0__,
                                                       h.CapsGainedWhenScoring);
                                }
                            }
                            list.Add(s);
                        }
                    }
                }
                list.Add("");
            }

            // After the per-turn sections comes a section that lists per-kill and per-unit scoring
            // from VictoryData.
            list.Add(Resources.Scenario_Describe_AT_ANY_TIME);
            foreach (TeamAndValue tv in VictoryData.KillsValueList)
            {
                list.Add(string.Format(Resources.Scenario_Describe__0__score__1__for_each_enemy_unit_destroyed,
                                       tv.TeamName, tv.Value));
            }

            foreach (PieceAndValue pv in VictoryData.PieceAndValueList)
            {
                list.Add(string.Format(Resources.Scenario_Describe__0__score__1__points_for_destroying__2_,
                                       pv.ScoringTeamName, pv.Value, pv.UnitName));
            }

            list.Add("");
            list.Add(Resources.Scenario_Describe_GAME_OPTIONS);
            foreach (Option option in OptionManager.Instance.GameOptionsInUse)
            {
                // Game options come from the global OptionManager, not from the scenario, so the
                // description shows whatever options are in use right now.
                list.Add(string.Format("     {0}: {1}", option.Name, option.Value));
            }
            return list;
        }

        public void LoadIntros(string path, string filename, GraphicsDevice device)
        {
            // Disposes the old textures before clearing the list, so their graphics resources are
            // released.
            foreach (Texture2D intro in Intros)
            {
                intro.Dispose();
            }
            Intros.Clear();

            var directoryInfo = new DirectoryInfo(path);
            FileInfo[] fileInfo = directoryInfo.GetFiles();

            foreach (FileInfo fi in fileInfo)
            {
                // Both tests are substring checks, so a file qualifies when its name contains
                // Intro_ and the given filename anywhere. Files are added in the order GetFiles
                // returns them.
                if (fi.Name.Contains("Intro_") && fi.Name.Contains(filename))
                {
                    Texture2D t = Texture2D.FromFile(device, fi.FullName);
                    Intros.Add(t);
                }
            }
        }

        public string GetDefaultReinforcementScriptFilename(PlayerName playerName)
        {
            // Returns the script of the first matching entry, or null when the player has no
            // entry.
            DefaultScriptForPlayer p = DefaultScriptForPlayerList.Find(x => x.PlayerName == playerName);

            if (p != null)
            {
                return p.ScriptFilename;
            }
            return null;
        }

        /// <summary>
        /// Both files must pass. The key list is read from a path relative to the working directory
        /// on every call.
        /// </summary>
        public static bool ConfirmHashForScenario(string scenarioFilename, string xmlFilename)
        {
            var xmlSerializer = new XmlSerializer<FileAndHashList>();
            FileAndHashList fileList = xmlSerializer.Read(@"Data\Scenarios\ScenarioKeys.xml");

            if (!CheckHash(scenarioFilename, fileList))
            {
                return false;
            }

            if (!CheckHash(xmlFilename, fileList))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the whole file, Base64-encodes it, encrypts that text with AES under a fixed key
        /// string, and takes the MD5 sum of the result. The file is confirmed only when some entry
        /// has the same bare file name and that hash. Directory parts of the path play no role in
        /// the name match, and an empty list never confirms.
        /// </summary>
        private static bool CheckHash(string filename, FileAndHashList fileAndHashList)
        {
            byte[] data = File.ReadAllBytes(filename);
            string fileString = Convert.ToBase64String(data);
            string encoded = StringCrypto.EncryptStringAes(fileString, "<SCENARIO_HASH_KEY>");
            string hash = HashUtil.GetMd5Sum(encoded);

            return fileAndHashList.List.Any(x => x.Filename == Path.GetFileName(filename) && x.Hash == hash);
        }
    }
}
