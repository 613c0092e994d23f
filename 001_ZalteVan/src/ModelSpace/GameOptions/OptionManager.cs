/*
 * Keeps the game's rules and its display and sound preferences as dictionaries of Option entries,
 * and turns them into the typed values the game asks for. Rules live twice: HomeOptionList is
 * edited through Modify and saved to or read from the options file, while OptionList is what a
 * running game reads. StartNewGame rebuilds OptionList from HomeOptionList, and
 * RestoreWhenGameIsLoaded overwrites it from a stored option string. Preferences live only in
 * PrefList and are saved and loaded whole. Most queries compare setting text with a resource
 * string or read Index, so they depend on the settings order given in the init methods.
 */
using System;
using System.Collections.Generic;
using ZalteVan.DORVADEX.Serializers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.GameOptions
{
    /// <summary>
    /// One instance, reached through Instance, acts as the network option controller and answers
    /// every rule and preference query.
    /// </summary>
    public class OptionManager : NetworkGame.IOptionController
    {
        #region Delegates

        /// <summary>
        /// Signature of ChangingHandler, which DoneChangingOptions raises with no arguments.
        /// </summary>
        public delegate void Changing();

        #endregion

        #region OptionTypes enum

        /// <summary>
        /// Keys of the rule dictionaries. GetOptionString walks these names in declaration order
        /// and SetOptionsFromOptionString parses them back, so renaming a member changes the text
        /// kept in storage spots and exchanged between games. UnitAndPlanCameraOnly has no entry in
        /// InitOptions, so a dictionary lookup of it throws KeyNotFoundException.
        /// </summary>
        private enum OptionTypes
        {
            CautiousMovementRule,
            FogOfWar,
            RandomActionPoints,
            UnitAndPlanCameraOnly,
            Difficulty,
            RandomQuality,
            ApsRule,
        }

        #endregion

        #region PrefTypes enum

        /// <summary>
        /// Public keys of PrefList, so screens can read and write any preference through
        /// GetSettingsList, GetCurrentSetting and Set. Each member needs an entry in InitPrefs, or
        /// those calls throw KeyNotFoundException.
        /// </summary>
        public enum PrefTypes
        {
            Resolution,
            OverlayTexturedSize,
            SceneryDensity,
            MoveAndPivotUi,
            HexDisplay,
            GameDelay,
            SimplerShader,
            SimplerWater,
            ShowVictoryMedals,
            ShowAnimations,
            Use2DCounters,
            CameraPanAtScreensEdge,
            CameraAutoMotion,
            SfxVolume,
            MusicVolume,
            ShowDice,
            PlayVoiceovers,
            Autosave,
            Bloom,
            MaxAnisotropy,
            LosOverlay,
            MultiSamplingLevel,
            DrawUnitsAboveTerrain,
            BrownHeights,
            BoardgameStyleMaps,
			SmallerUnitInfo
        }

        #endregion

        /// <summary>
        /// Created on the first read of Instance and reused afterwards; the constructor is private,
        /// so no other instance is made.
        /// </summary>
        private static OptionManager _instance;

        /// <summary>
        /// Rule set that Modify edits, SaveOptions writes and OpenOptions fills; GetEnumerator,
        /// GetEnumerable, GetListOfOptionLists and GetOption read it too.
        /// </summary>
        private Dictionary<OptionTypes, Option> HomeOptionList;

        /// <summary>
        /// Rules of the game in play, read by every rule query and by GetOptionString.
        /// </summary>
        private Dictionary<OptionTypes, Option> OptionList;
        /// <summary>
        /// Player preferences, built by InitPrefs and written or read whole by SavePreferences and
        /// OpenPreferences.
        /// </summary>
        private Dictionary<PrefTypes, Option> PrefList;

        /// <summary>
        /// Both dictionaries are built here because no query checks whether a dictionary exists
        /// before indexing it.
        /// </summary>
        private OptionManager()
        {
            InitOptions();
            InitPrefs();
        }

        public static OptionManager Instance
        {
            get { return _instance ?? (_instance = new OptionManager()); }
        }

        /// <summary>
        /// Static, so subscribers can attach without holding the instance; only DoneChangingOptions
        /// raises it.
        /// </summary>
        public static event Changing ChangingHandler;

        /// <summary>
        /// Walks the saved rule set, not the rules of the game in play, which GameOptionsInUse
        /// exposes.
        /// </summary>
        public IEnumerator<Option> GetEnumerator()
        {
            return HomeOptionList.Values.GetEnumerator();
        }

        public IEnumerable<Option> GetEnumerable()
        {
            return HomeOptionList.Values;
        }

        /// <summary>
        /// Rules of the game in play, as the rule queries below read them.
        /// </summary>
        public IEnumerable<Option> GameOptionsInUse
        {
            get { return OptionList.Values; }
        }

        #region IOptionController Members

        /// <summary>
        /// Builds one token per rule: the name and value joined by '+' and followed by a space, in
        /// OptionTypes declaration order. Spaces inside a value become '_' so that the value
        /// survives the split on spaces in SetOptionsFromOptionString; for example, a Difficulty
        /// value of "A B" gives "Difficulty+A_B ". The result always ends with a space.
        /// </summary>
        public string GetOptionString()
        {
            string val = "";
            foreach (OptionTypes s in Enum.GetValues(typeof (OptionTypes)))

                try
                {
                    // UnitAndPlanCameraOnly has no entry in OptionList, so its lookup throws and
                    // the catch drops that one token instead of ending the loop.
                    val += string.Format("{0}+{1} ", s.ToString(),
                                         OptionList[s].Value.Replace(' ', '_'));
                }
                catch (KeyNotFoundException)
                {
                    // ignore
                }
            return val;
        }

        /// <summary>
        /// Reads text in the form GetOptionString writes and assigns each value to OptionList by
        /// rule name; rules that are not named keep their current value.
        /// </summary>
        public void SetOptionsFromOptionString(string val)
        {
            string[] pairs = val.Split(' ');

            foreach (string pair in pairs)
            {
                string[] setSelected = pair.Split('+');

                // Skips the empty piece left by the trailing space, any piece without a '+', and
                // any piece with more than one, such as "FogOfWar+a+b".
                if (setSelected.Length != 2) continue;

                // Enum.Parse throws ArgumentException for a name that is not an OptionTypes
                // member, and nothing here catches it, so the pairs after an unknown name are not
                // read.
                var value = (OptionTypes) Enum.Parse(typeof (OptionTypes), setSelected[0]);
                try
                {
                    // A known name with no dictionary entry, such as UnitAndPlanCameraOnly, is
                    // skipped.
                    OptionList[value].Value = setSelected[1];
                }
                catch (KeyNotFoundException)
                {
                    // ignore
                }
            }
        }

        #endregion

        #region Init Game Options

        /// <summary>
        /// Builds the rule set from its starting settings, each Option with its display name, a
        /// number and its settings in the order the queries rely on. For example, Difficulty lists
        /// Easy, Normal, Hard and Expert at indexes 0 to 3.
        /// </summary>
        private void InitOptions()
        {
            OptionList = new Dictionary<OptionTypes, Option>
                             {
                                 {
                                     OptionTypes.FogOfWar,
                                     new Option(Resources.OptionManager_InitOptions_Fog_of_War, 0,
                                                new string[] {Resources.OptionManager_InitOptions_Yes, Resources.OptionManager_InitOptions_No})
                                     },
                                 {
                                     OptionTypes.RandomActionPoints,
                                     new Option(Resources.OptionManager_InitOptions_Variable_Action_Points, 0,
                                                new string[] {Resources.OptionManager_InitOptions_No,
                                                              Resources.OptionManager_InitOptions_Yes__2D6_,
                                                              Resources.OptionManager_InitOptions_Yes__3D6_High_Low_})
                                     },
                                 {
                                     OptionTypes.Difficulty,
                                     new Option(Resources.OptionManager_InitOptions_Difficulty, 1,
                                                new string[] {Resources.OptionManager_InitOptions_Easy, Resources.OptionManager_InitOptions_Normal, Resources.OptionManager_InitOptions_Hard, Resources.OptionManager_InitOptions_Expert})
                                     },
                                 {
                                     OptionTypes.CautiousMovementRule,
                                     new Option(Resources.OptionManager_InitOptions_Foot_Unit_Cautious_Movement, 0,
                                                new string[] {Resources.OptionManager_InitOptions_Yes, Resources.OptionManager_InitOptions_No})
                                     },
                                 {
                                     OptionTypes.RandomQuality,
                                     new Option(Resources.OptionManager_InitOptions_Random_Quality, 0,
                                                new string[] {Resources.OptionManager_InitOptions_No, Resources.OptionManager_InitOptions_Yes})
                                     },
                                 {
                                     OptionTypes.ApsRule,
                                     new Option(Resources.OptionManager_InitOptions_APs_Rule, 0,
                                                new string[] {Resources.OptionManager_InitOptions_Persistent_APs, Resources.OptionManager_InitOptions_Classic_APs})
                                     }
                             };

            // The copy constructor copies the key/Option pairs, not the Option objects. Both
            // dictionaries therefore hold the same instances, and a value set through one is seen
            // through the other, including by SaveOptions.
            HomeOptionList = new Dictionary<OptionTypes, Option>(OptionList);
        }

        /// <summary>
        /// Prepares the rules for a new game from the saved set and records them as an option
        /// string in the given spot, which RestoreWhenGameIsLoaded later reads back.
        /// </summary>
        public void StartNewGame(IOptionStringStorageSpot spot)
        {
            // When HomeOptionList is missing, InitOptions rebuilds both dictionaries from their
            // starting settings; otherwise OptionList becomes a new dictionary over the same
            // Option objects as HomeOptionList.
            if (HomeOptionList == null)
            {
                InitOptions();
            }
            else
            {
                OptionList = new Dictionary<OptionTypes, Option>(HomeOptionList);
            }

            // Written after OptionList is replaced, so the stored string holds the rules this game
            // starts with.
            spot.OptionString = GetOptionString();
        }

        /// <summary>
        /// Assigns only the rules named in the stored string; OptionList is not reset from
        /// HomeOptionList first, so unnamed rules keep whatever value they have.
        /// </summary>
        public void RestoreWhenGameIsLoaded(IOptionStringStorageSpot spot)
        {
            SetOptionsFromOptionString(spot.OptionString);
        }

        #endregion

        #region Init Preferences

        /// <summary>
        /// Builds every preference in a fixed order. Queries that test Index, such as camera motion
        /// and the volumes, depend on the position of each entry in these arrays.
        /// </summary>
        private void InitPrefs()
        {
            PrefList = new Dictionary<PrefTypes, Option>();

            // Index 0 of the resolution list is the desktop-resolution entry, and the display
            // modes the adapter reports are appended after it.
            var option = new Option(Resources.OptionManager_InitPrefs_Video_Resolution, 0);
            option.AddSetting(Resources.OptionManager_InitPrefs_Use_Desktop_Resolution);
            var adapters = GraphicsAdapter.DefaultAdapter.SupportedDisplayModes;
            foreach (DisplayMode mode in adapters)
            {
                // Only modes at least 1024 wide and 768 high are offered; for example, 1280 x 720
                // is left out because 720 is below 768.
                if (mode.Width >= 1024 && mode.Height >= 768)
                {
                    string modeString = DisplayModeString(mode);
                    // The adapter can report the same width and height more than once, for example
                    // with another surface format, and each gives the same "W x H" text, so only
                    // the first one is added.
                    if (!option.SettingsList.Contains(modeString))       // some modes are too close to each other at this screen size...
                    {
                        option.AddSetting(DisplayModeString(mode));
                    }
                }
            }

            PrefList.Add(PrefTypes.Resolution, option);
            // Values are texture sizes written as digits, which OverlayTextureSize parses.
            PrefList.Add(PrefTypes.OverlayTexturedSize,
                         new Option(Resources.OptionManager_InitPrefs_Overlay_Texture_Size, 2, new[] {"2048", "1024", "512", "256"}));
            PrefList.Add(PrefTypes.SceneryDensity,
                         new Option(Resources.OptionManager_InitPrefs_Scenery_Density, 0, new[] {"1", ".9", ".8", ".7", ".6", ".5", ".4", ".3"}));
            // Entry 0 is the no-delay setting and each later entry adds half a second, matching
            // the arithmetic in GameDelayInMs.
            PrefList.Add(PrefTypes.GameDelay,
                         new Option(Resources.OptionManager_InitPrefs_Game_Delay, 2, new[]
                                                                                         {
                                                                                             Resources.OptionManager_InitPrefs_No_Delay,
                                                                                             Resources.OptionManager_InitPrefs__1___Second,
                                                                                             Resources.OptionManager_InitPrefs__1_5_Second,
                                                                                             Resources.OptionManager_InitPrefs__2___Seconds,
                                                                                             Resources.OptionManager_InitPrefs__2_5_Seconds,
                                                                                             Resources.OptionManager_InitPrefs__3___Seconds,
                                                                                             Resources.OptionManager_InitPrefs__3_5_Seconds,
                                                                                             Resources.OptionManager_InitPrefs__4___Seconds,
                                                                                             Resources.OptionManager_InitPrefs__4_5_Seconds,
                                                                                             Resources.OptionManager_InitPrefs__5___Seconds,
                                                                                             Resources.OptionManager_InitPrefs__5_5_Seconds,
                                                                                             Resources.OptionManager_InitPrefs__6___Seconds,
                                                                                             Resources.OptionManager_InitPrefs__6_5_Seconds,
                                                                                             Resources.OptionManager_InitPrefs__7___Seconds,
                                                                                             Resources.OptionManager_InitPrefs__7_5_Seconds,
                                                                                             Resources.OptionManager_InitPrefs__8___Seconds,
                                                                                             Resources.OptionManager_InitPrefs__8_5_Seconds,
                                                                                             Resources.OptionManager_InitPrefs__9___Seconds,
                                                                                             Resources.OptionManager_InitPrefs__9_5_Seconds,
                                                                                             Resources.OptionManager_InitPrefs__10__Seconds
                                                                                         }));
            // ShowMoveArrows and ShowMoveAndPivotCursor match these texts; the last entry turns
            // both off.
            PrefList.Add(PrefTypes.MoveAndPivotUi,
                         new Option(Resources.OptionManager_InitPrefs_Move_and_Pivot_Interface, 0, new[]
                                                                                      {
                                                                                          Resources.OptionManager_InitPrefs_Arrow_and_Cursor,
                                                                                          Resources.OptionManager_InitPrefs_Arrow,
                                                                                          Resources.OptionManager_InitPrefs_Cursor,
                                                                                          Resources.OptionManager_InitPrefs_Nothing
                                                                                      }));

            // ShowHexes and ShowDots each match one entry; the last entry makes both false.
            PrefList.Add(PrefTypes.HexDisplay,
                         new Option(Resources.OptionManager_InitPrefs_Hex_Display, 0, new[]
                                                                                          {
                                                                                              Resources.OptionManager_InitPrefs_Show_Hexes,
                                                                                              Resources.OptionManager_InitPrefs_Show_Center_Dots,
                                                                                              Resources.OptionManager_InitPrefs_Show_Nothing
                                                                                          }));

            PrefList.Add(PrefTypes.SimplerShader,
                         new Option(Resources.OptionManager_InitPrefs_Shader_Complexity, 0, new[] {Resources.OptionManager_InitPrefs_Normal, Resources.OptionManager_InitPrefs_Simple}));
            PrefList.Add(PrefTypes.SimplerWater, new Option(Resources.OptionManager_InitPrefs_Simpler_Water, 1, new[] { Resources.OptionManager_InitPrefs_Yes, Resources.OptionManager_InitPrefs_No }));
            PrefList.Add(PrefTypes.ShowVictoryMedals,
                         new Option(Resources.@_, 0, new[] {Resources.OptionManager_InitPrefs_Yes, Resources.OptionManager_InitPrefs_No}));
            PrefList.Add(PrefTypes.ShowAnimations,
                         new Option(Resources.OptionManager_InitPrefs_Show_Animations, 0, new[] {Resources.OptionManager_InitPrefs_Yes, Resources.OptionManager_InitPrefs_No}));

            PrefList.Add(PrefTypes.Use2DCounters,
                         new Option(Resources.OptionManager_InitPrefs_Use_Chit_Units, 1, new[] { Resources.OptionManager_InitPrefs_Yes, Resources.OptionManager_InitPrefs_No }));

            PrefList.Add(PrefTypes.CameraPanAtScreensEdge,
                         new Option(Resources.OptionManager_InitPrefs_Mouse_At_Screen_Edge_Camera_Pan, 0, new[] {Resources.OptionManager_InitPrefs_Yes, Resources.OptionManager_InitPrefs_No}));
            // The camera queries test this list by index: AutoMoveCameraToStartingPiece is true
            // for 0 and 2, AutoMoveCameraToTargetPiece for 1 and 2, and index 3 makes both false.
            PrefList.Add(PrefTypes.CameraAutoMotion,
                         new Option(Resources.OptionManager_InitPrefs_Automatic_Camera_Motion, 2, new[]
                                                                                      {
                                                                                          Resources.OptionManager_InitPrefs_Show_Unit_Starting_Turn,
                                                                                          Resources.OptionManager_InitPrefs_Show_Unit_Attacked,
                                                                                          Resources.OptionManager_InitPrefs_Show_Starting_Unit_and_Unit_Attacked,
                                                                                          Resources.OptionManager_InitPrefs_No_Automatic_Motion
                                                                                      }));
            // Volume settings step down by tenths, so SfxVolume and MusicVolume compute the level
            // from Index alone instead of parsing the text.
            PrefList.Add(PrefTypes.SfxVolume,
                         new Option(Resources.OptionManager_InitPrefs_Sound_Effects_Volume, 0, new string[] { "1.0", ".9", ".8", ".7", ".6", ".5", ".4", ".3", ".2", ".1", "0" }));
            PrefList.Add(PrefTypes.MusicVolume,
                         new Option(Resources.OptionManager_InitPrefs_Music_Volume, 0, new string[] { "1.0", ".9", ".8", ".7", ".6", ".5", ".4", ".3", ".2", ".1", "0" }));

            PrefList.Add(PrefTypes.ShowDice,
                         new Option(Resources.OptionManager_InitPrefs_Show_Dice, 1, new[] {Resources.OptionManager_InitOptions_Yes, Resources.OptionManager_InitOptions_No}));

            PrefList.Add(PrefTypes.PlayVoiceovers,
                         new Option(Resources.OptionManager_InitPrefs_Play_Voiceovers, 0, new[] {Resources.OptionManager_InitOptions_Yes, Resources.OptionManager_InitOptions_No}));
            PrefList.Add(PrefTypes.Autosave, new Option(Resources.OptionManager_InitPrefs_Auto_Save_at_Start_of_Turn, 0, new[] {Resources.OptionManager_InitOptions_Yes, Resources.OptionManager_InitOptions_No}));

            PrefList.Add(PrefTypes.Bloom,
                         new Option(Resources.OptionManager_InitPrefs_Bloom, 1, new[] {Resources.OptionManager_InitOptions_Yes, Resources.OptionManager_InitOptions_No}));
            // Digit text that MaxAnisotrophy parses; MultiSamplingLevel below is parsed the same
            // way by MultisamplingLevel.
            PrefList.Add(PrefTypes.MaxAnisotropy,
                         new Option(Resources.OptionManager_InitPrefs_Max__Anisotropy, 1, new[] {"0", "2", "4", "8", "16"}));

            // ShowLOSOverlay maps these three texts to its two flags.
            PrefList.Add(PrefTypes.LosOverlay,
                         new Option(Resources.OptionManager_InitPrefs_LOS_Overlay, 0, new[] {Resources.OptionManager_InitOptions_Normal, Resources.OptionManager_InitPrefs_None, Resources.OptionManager_InitPrefs_Saturated}));

            PrefList.Add(PrefTypes.MultiSamplingLevel,
                         new Option(Resources.OptionManager_InitPrefs_Multisampling_Level, 1, new[] { "0", "2", "4" }));

            PrefList.Add(PrefTypes.DrawUnitsAboveTerrain,
    new Option(Resources.OptionManager_InitPrefs_Draw_Units_above_Terrain, 0, new[] { Resources.OptionManager_InitOptions_No, Resources.OptionManager_InitOptions_Yes }));

            PrefList.Add(PrefTypes.BrownHeights,
new Option(Resources.OptionManager_InitPrefs_Brown_Height_Textures, 0, new[] { Resources.OptionManager_InitOptions_No, Resources.OptionManager_InitOptions_Yes }));

            // Indexes 1 and 2 both turn on boardgame-style maps; index 2 also makes
            // UseGiantBoardgameStyleMaps true.
            PrefList.Add(PrefTypes.BoardgameStyleMaps,
new Option(Resources.OptionManager_InitPrefs_Boardgame_Style_Maps, 0, new[] { Resources.OptionManager_InitOptions_No, Resources.OptionManager_InitOptions_Yes, Resources.OptionManager_InitPrefs_Giant_Sized }));

			PrefList.Add(PrefTypes.SmallerUnitInfo,
new Option(Resources.OptionManager_InitPrefs_Smaller_Unit_Info_Bar, 0, new[] { Resources.OptionManager_InitOptions_No,  Resources.OptionManager_InitOptions_Yes }));
        }

        #endregion

        #region Queries

        /// <summary>
        /// The rule queries below read OptionList, the set for the game in play, not
        /// HomeOptionList.
        /// </summary>
        public bool FogOfWar
        {
            get { return OptionList[OptionTypes.FogOfWar].Value == Resources.OptionManager_InitOptions_Yes; }
        }

        /// <summary>
        /// RandomActionPoints and RandomActionPointsWeighted test different entries of the same
        /// rule, so at most one of them is true.
        /// </summary>
        public bool RandomActionPoints
        {
            get { return OptionList[OptionTypes.RandomActionPoints].Value == Resources.OptionManager_InitOptions_Yes__2D6_; }
        }

        public bool RandomActionPointsWeighted
        {
            get { return OptionList[OptionTypes.RandomActionPoints].Value == Resources.OptionManager_InitOptions_Yes__3D6_High_Low_; }
        }

        /// <summary>
        /// Grows by 0.225 per difficulty index: index 0 gives 0, 1 gives 0.225, 2 gives 0.45 and 3
        /// gives 0.675.
        /// </summary>
        public float DifficultyComputerExtraUnitChance
        {
            get { return OptionList[OptionTypes.Difficulty].Index * .225f; }
        }

        /// <summary>
        /// Grows by 0.25 per difficulty index: 0, 0.25, 0.5 and 0.75 for indexes 0 to 3.
        /// </summary>
        public float DifficultyComputerExtraCaps
        {
            get { return OptionList[OptionTypes.Difficulty].Index * .25f; }
        }

        /// <summary>
        /// MathHelper.Max works on floats, hence the cast back to int; indexes 0 and 1 give 0, 2
        /// gives 1, and 3 gives 2.
        /// </summary>
        public int DifficultyComputerExtraAPs
        {
            get { return (int) MathHelper.Max(0, OptionList[OptionTypes.Difficulty].Index - 1); }
        }

        public bool CautiousMovementRule
        {
            get { return OptionList[OptionTypes.CautiousMovementRule].Value == Resources.OptionManager_InitOptions_Yes; }
        }

        /// <summary>
        /// Changes the shared Option object, so the saved rule set also sees index 0.
        /// </summary>
        public void SetDifficultyToEasiest()
        {
            OptionList[OptionTypes.Difficulty].Index = 0;
        }

        public string GetDifficultyName()
        {
            return OptionList[OptionTypes.Difficulty].Value;
        }

        public int GetDifficultyNumber()
        {
            return OptionList[OptionTypes.Difficulty].Index;
        }

        public bool RandomQuality()
        {
            return OptionList[OptionTypes.RandomQuality].Value == Resources.OptionManager_InitOptions_Yes;
        }

        /// <summary>
        /// Bonus per difficulty index: 0 gives 0, 1 gives 5, 2 gives 12 and 3 gives 19; any other
        /// index falls to the default of 0.
        /// </summary>
        public int DifficultyQualityRollBonus()
        {
            switch (OptionList[OptionTypes.Difficulty].Index)
            {
                case 1:
                    return 5;
                case 2:
                    return 12;
                case 3:
                    return 19;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// True only for the classic setting; SetPersistentApsRule and SetClassicApsRule switch
        /// between the two texts of this rule.
        /// </summary>
        public bool ClassicAps()
        {
            return OptionList[OptionTypes.ApsRule].Value == Resources.OptionManager_InitOptions_Classic_APs;
        }

        public void SetPersistentApsRule()
        {
            OptionList[OptionTypes.ApsRule].Value = Resources.OptionManager_InitOptions_Persistent_APs;
        }

        public void SetClassicApsRule()
        {
            OptionList[OptionTypes.ApsRule].Value = Resources.OptionManager_InitOptions_Classic_APs;
        }

        #endregion

        #region Queries

        /// <summary>
        /// Always true; no setting is consulted.
        /// </summary>
        public bool IsWindowedMode
        {
            get { return true; }
        }

        /// <summary>
        /// Convert.ToInt32 parses the chosen text; for example, "1024" gives 1024.
        /// </summary>
        public int OverlayTextureSize
        {
            get { return Convert.ToInt32(PrefList[PrefTypes.OverlayTexturedSize].Value); }
        }

        /// <summary>
        /// Parses the chosen text, which is always written with a dot; for example, ".9" gives 0.9.
        /// </summary>
        public double SceneryDensity
        {
            get { return Convert.ToDouble(PrefList[PrefTypes.SceneryDensity].Value, System.Globalization.CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Delay between game steps, in milliseconds.
        /// </summary>
        public int GameDelayInMs
        {
            get
            {
                // The no-delay entry is matched by its text first and gives 0.
                if (PrefList[PrefTypes.GameDelay].Value == Resources.OptionManager_InitPrefs_No_Delay)
                {
                    return 0;
                }

                // Every other entry uses its Index: index 1 gives 1 * 500 + 500 = 1000 ms, and the
                // last entry, index 19, gives 10000 ms.
                try
                {
                    // compute delay in ms = 500ms * (n+1) where n = prefList index
                    var delay = (PrefList[PrefTypes.GameDelay].Index * 500) + 500;
                    return delay;
                }
                catch (Exception)
                {
                    // just assume it is zero
                    return 0;
                }
            }
        }

        /// <summary>
        /// True for the arrow-only and arrow-and-cursor settings.
        /// </summary>
        public bool ShowMoveArrows
        {
            get
            {
                return PrefList[PrefTypes.MoveAndPivotUi].Value == Resources.OptionManager_InitPrefs_Arrow ||
                       PrefList[PrefTypes.MoveAndPivotUi].Value == Resources.OptionManager_InitPrefs_Arrow_and_Cursor;
            }
        }

        /// <summary>
        /// True for the cursor-only and arrow-and-cursor settings, so the combined setting turns on
        /// both this and ShowMoveArrows.
        /// </summary>
        public bool ShowMoveAndPivotCursor
        {
            get
            {
                return PrefList[PrefTypes.MoveAndPivotUi].Value == Resources.OptionManager_InitPrefs_Cursor ||
                       PrefList[PrefTypes.MoveAndPivotUi].Value == Resources.OptionManager_InitPrefs_Arrow_and_Cursor;
            }
        }

        public bool ShowHexes()
        {
            return PrefList[PrefTypes.HexDisplay].Value == Resources.OptionManager_InitPrefs_Show_Hexes;
        }

        public bool ShowDots()
        {
            return PrefList[PrefTypes.HexDisplay].Value == Resources.OptionManager_InitPrefs_Show_Center_Dots;
        }

        /// <summary>
        /// Raw text of the hex display setting, for callers that compare it themselves.
        /// </summary>
        public string ShowHexValue
        {
            get { return PrefList[PrefTypes.HexDisplay].Value; }
        }

        public bool SimplerWater()
        {
            return PrefList[PrefTypes.SimplerWater].Value == Resources.OptionManager_InitPrefs_Yes;
        }

        public bool ShowVictoryMedals()
        {
            return PrefList[PrefTypes.ShowVictoryMedals].Value == Resources.OptionManager_InitPrefs_Yes;
        }

        public bool ShowAnimations()
        {
            return PrefList[PrefTypes.ShowAnimations].Value == Resources.OptionManager_InitPrefs_Yes;
        }

        public bool IsUsing2DCounters()
        {
            return PrefList[PrefTypes.Use2DCounters].Value == Resources.OptionManager_InitPrefs_Yes;
        }

        public static event Action UnitModelsChanging;

        /// <summary>
        /// Stores the choice, then raises UnitModelsChanging so subscribers can swap unit models;
        /// the event fires on every call, even when the value is unchanged.
        /// </summary>
        public void Use2DCounters(bool value)
        {
            PrefList[PrefTypes.Use2DCounters].Value = value ? Resources.OptionManager_InitPrefs_Yes : Resources.OptionManager_InitPrefs_No;
            if (UnitModelsChanging != null)
                UnitModelsChanging();
        }

        public bool CameraPanAtScreensEdge()
        {
            return PrefList[PrefTypes.CameraPanAtScreensEdge].Value == Resources.OptionManager_InitPrefs_Yes;
        }

        /// <summary>
        /// Index 0 gives 1.0 and each step takes away 0.1, so index 5 gives 0.5 and index 10 gives
        /// about 0; MusicVolume works the same way.
        /// </summary>
        public float SfxVolume()
        {
            return (1f - .1f * PrefList[PrefTypes.SfxVolume].Index);
        }

        public float MusicVolume()
        {
            return (1f - .1f * PrefList[PrefTypes.MusicVolume].Index);
        }

        public bool ShowDice()
        {
            return PrefList[PrefTypes.ShowDice].Value == Resources.OptionManager_InitOptions_Yes;
        }

        public bool PlayVoiceovers()
        {
            return PrefList[PrefTypes.PlayVoiceovers].Value == Resources.OptionManager_InitOptions_Yes;
        }

        public bool Autosave()
        {
            return PrefList[PrefTypes.Autosave].Value == Resources.OptionManager_InitOptions_Yes;
        }

        public bool Bloom()
        {
            return PrefList[PrefTypes.Bloom].Value == Resources.OptionManager_InitOptions_Yes;
        }

        public int MaxAnisotrophy()
        {
            return Convert.ToInt32(PrefList[PrefTypes.MaxAnisotropy].Value);
        }

        /// <summary>
        /// Sets both out flags from the three overlay texts: normal sets normally only, none sets
        /// neither, and saturated sets brightly only. Any other text also sets neither.
        /// </summary>
        public void ShowLOSOverlay(out bool normally, out bool brightly)
        {
            if (PrefList[PrefTypes.LosOverlay].Value == Resources.OptionManager_InitOptions_Normal)
            {
                normally = true;
                brightly = false;
                return;
            }
            if (PrefList[PrefTypes.LosOverlay].Value == Resources.OptionManager_InitPrefs_None)
            {
                normally = false;
                brightly = false;
                return;
            }
            if (PrefList[PrefTypes.LosOverlay].Value == Resources.OptionManager_InitPrefs_Saturated)
            {
                normally = false;
                brightly = true;
                return;
            }
            // shouldn't get here
            normally = false;
            brightly = false;
        }

        public int MultisamplingLevel()
        {
            return Convert.ToInt32(PrefList[PrefTypes.MultiSamplingLevel].Value);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a PrefTypes member with no entry in InitPrefs.
        /// </summary>
        public List<string> GetSettingsList(PrefTypes p)
        {
            return PrefList[p].SettingsList;
        }

        public string GetCurrentSetting(PrefTypes p)
        {
            return PrefList[p].Value;
        }

        /// <summary>
        /// Stores the given text as the current value; no event is raised here.
        /// </summary>
        public void Set(PrefTypes p, string value)
        {
            PrefList[p].Value = value;
        }

        public List<string> ResolutionList()
        {
            return PrefList[PrefTypes.Resolution].SettingsList;
        }

        public List<string> OverlayList()
        {
            return PrefList[PrefTypes.OverlayTexturedSize].SettingsList;
        }

        public List<string> SceneryDensityList()
        {
            return PrefList[PrefTypes.SceneryDensity].SettingsList;
        }

        public List<string> GameDelayList()
        {
            return PrefList[PrefTypes.GameDelay].SettingsList;
        }

        /// <summary>
        /// Format shared by the resolution list and its callers; for example, width 1280 and height
        /// 1024 give "1280 x 1024". The resolution list checks for duplicates against this exact
        /// text.
        /// </summary>
        public static string DisplayModeString(DisplayMode mode)
        {
            return string.Format("{0} x {1}", mode.Width, mode.Height);
        }

        /// <summary>
        /// Either the desktop-resolution entry or a "W x H" text from DisplayModeString.
        /// </summary>
        public string GetResolution()
        {
            return PrefList[PrefTypes.Resolution].Value;
        }

        public bool UseSimpleShader()
        {
            return PrefList[PrefTypes.SimplerShader].Value == Resources.OptionManager_InitPrefs_Simple;
        }

        /// <summary>
        /// Index 0 or 2 of the camera motion list.
        /// </summary>
        public bool AutoMoveCameraToStartingPiece()
        {
            return PrefList[PrefTypes.CameraAutoMotion].Index == 0 || PrefList[PrefTypes.CameraAutoMotion].Index == 2;
        }

        public bool AutoMoveCameraToTargetPiece()
        {
            return PrefList[PrefTypes.CameraAutoMotion].Index == 1 || PrefList[PrefTypes.CameraAutoMotion].Index == 2;
        }

        /// <summary>
        /// TryGetValue makes this query and the next few return false instead of throwing when the
        /// entry is missing.
        /// </summary>
        public bool DrawUnitsAboveTerrain()
        {
            Option option;
            return PrefList.TryGetValue(PrefTypes.DrawUnitsAboveTerrain, out option) && option.Index == 1;
        }

        public bool BrownHeightTextures()
        {
            Option option;
            return PrefList.TryGetValue(PrefTypes.BrownHeights, out option) && option.Index == 1;
        }

        /// <summary>
        /// True for index 1 or 2, so the giant setting also counts as boardgame style.
        /// </summary>
        public bool UseBoardgameStyleMaps()
        {
            Option option;
            return PrefList.TryGetValue(PrefTypes.BoardgameStyleMaps, out option) && (option.Index == 1 || option.Index == 2);
        }

        public bool UseSmallerUnitInfo()
        {
            Option option;
            return PrefList.TryGetValue(PrefTypes.SmallerUnitInfo, out option) && option.Index == 1;
        }

        public bool UseGiantBoardgameStyleMaps()
        {
            Option option;
            return PrefList.TryGetValue(PrefTypes.BoardgameStyleMaps, out option) && option.Index == 2;
        }

        /// <summary>
        /// Writes HomeOptionList, not the rules of the game in play; because both dictionaries can
        /// hold the same Option objects, values set through OptionList may be written as well.
        /// </summary>
        public void SaveOptions()
        {
            var opSerializer = new BinarySerializer<Dictionary<OptionTypes, Option>>();
            opSerializer.Write(Application.AppPath.OptionsFile, HomeOptionList);
        }

        /// <summary>
        /// Copies only each stored Value into the existing entries, so display names and settings
        /// lists come from InitOptions, and rules missing from the file keep their current values.
        /// A null result from Read leaves everything unchanged.
        /// </summary>
        public void OpenOptions()
        {
            var opSerializer = new BinarySerializer<Dictionary<OptionTypes, Option>>();
            Dictionary<OptionTypes, Option> storedOptions = opSerializer.Read(Application.AppPath.OptionsFile);
            if (storedOptions != null)
            {
                foreach (OptionTypes key in storedOptions.Keys)
                {
                    try
                    {
                        // A key in the file with no entry here throws KeyNotFoundException and is
                        // skipped; an ArgumentException is skipped as well, so one bad entry does
                        // not stop the rest.
                        HomeOptionList[key].Value = storedOptions[key].Value;
                    }
                    catch (ArgumentException)
                    {
                        // file is corrupt; ignore
                    }
                    catch (KeyNotFoundException)
                    {
                        // file is corrupt; ignore
                    }
                }
            }
        }

        /// <summary>
        /// Writes the whole PrefList, including the resolution list built from this machine's
        /// adapter.
        /// </summary>
        public void SavePreferences()
        {
            var opSerializer = new BinarySerializer<Dictionary<PrefTypes, Option>>();
            opSerializer.Write(Application.AppPath.PreferencesFile, PrefList);
        }

        /// <summary>
        /// As in OpenOptions, only values are copied back, so the resolution list is always the one
        /// built from the current adapter, not the saved one.
        /// </summary>
        public void OpenPreferences()
        {
            var opSerializer = new BinarySerializer<Dictionary<PrefTypes, Option>>();
            Dictionary<PrefTypes, Option> storedPrefs = opSerializer.Read(Application.AppPath.PreferencesFile);
            if (storedPrefs != null)
            {
                foreach (PrefTypes key in storedPrefs.Keys)
                {
                    try
                    {
                        PrefList[key].Value = storedPrefs[key].Value;
                    }
                    catch (ArgumentException)
                    {
                        // file is corrupt; ignore
                    }
                    catch (KeyNotFoundException)
                    {
                        // file is corrupt; ignore
                    }
                }
            }
        }

        /// <summary>
        /// Listeners hear of changes only through this call; Set, Modify and the other setters do
        /// not raise ChangingHandler.
        /// </summary>
        public void DoneChangingOptions()
        {
            if (ChangingHandler != null)
            {
                ChangingHandler();
            }
        }

        /// <summary>
        /// One inner list per saved rule: its display name first, then all of its settings in
        /// order, so Difficulty gives a name followed by four texts.
        /// </summary>
        public List<List<string>> GetListOfOptionLists()
        {
            var response = new List<List<string>>();
            foreach (KeyValuePair<OptionTypes, Option> pair in HomeOptionList)
            {
                var oneOption = new List<string>();
                oneOption.Add(pair.Value.Name);
                oneOption.AddRange(pair.Value.SettingsList);
                response.Add(oneOption);
            }

            return response;
        }

        /// <summary>
        /// Finds rules by display name and calls Next on every match; the options file is saved
        /// even when no name matches.
        /// </summary>
        public void Modify(string optionString)
        {
            foreach (KeyValuePair<OptionTypes, Option> pair in HomeOptionList)
            {
                if (pair.Value.Name == optionString)
                {
                    pair.Value.Next();
                }
            }

            SaveOptions();
        }

        /// <summary>
        /// Returns the current value of the first saved rule whose display name matches, or null
        /// when none does.
        /// </summary>
        public string GetOption(string optionString)
        {
            foreach (KeyValuePair<OptionTypes, Option> pair in HomeOptionList)
            {
                if (pair.Value.Name == optionString)
                {
                    return HomeOptionList[pair.Key].Value;
                }
            }
            return null;
        }

        #endregion
    }
}
