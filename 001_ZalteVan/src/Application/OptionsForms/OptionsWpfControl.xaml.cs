/*
 * Builds an options panel that fills each ComboBox with the option manager's choices for one
 * preference type, selects the current setting, and writes the choices back when Close is clicked.
 * The constructor ties each preference type to its box in BoxDict, and every later step looks
 * boxes up through that map. On Close, the hex display and 2D counter choices are compared with
 * the stored values before anything is written, so the static events fire only when those two
 * changed. Cancel closes the window without writing anything.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
//  ReSharper disable PossibleNullReferenceException
namespace ZalteVan.Application.OptionsForms
{
	/// <summary>
	/// Interaction logic for OptionsWpfControl.xaml
	/// </summary>
	public partial class OptionsWpfControl : UserControl
	{
		public delegate void HexTextureChanging();
		/// <summary>
		/// Static events, so subscribers hear from every instance of this panel; they are raised
		/// only from the Close handler, after the preferences have been saved.
		/// </summary>
		public static event HexTextureChanging HexTextureChangingHandler;
		public static event Action UnitModelsChanging;

		/// <summary>
		/// Window that hosts this control; both buttons close it.
		/// </summary>
		private readonly Window Window;
		/// <summary>
		/// One combo box per preference type; Dictionary.Add throws on a repeated key, so each type
		/// must be added exactly once.
		/// </summary>
		private readonly Dictionary<ModelSpace.GameOptions.OptionManager.PrefTypes, ComboBox> BoxDict =
					new Dictionary<ModelSpace.GameOptions.OptionManager.PrefTypes, ComboBox>();

		public OptionsWpfControl(Window window)
		{
			Lib.LogFile.Instance.Log("Loading:  OptionsWpfControl.ctor");
			InitializeComponent();
			Lib.LogFile.Instance.Log("Loading:  OptionsWpfControl.ctor.InitializeComponent");
			Window = window;
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.GameDelay, GameDelayComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.OverlayTexturedSize, OverlayTextureComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.Resolution, ResolutionComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.SceneryDensity, SceneryDensityComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.MoveAndPivotUi, MoveAndPivotUIComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.HexDisplay, HexDisplayComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.SimplerShader, ShaderComplexityComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.SimplerWater, SimplerWaterComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.ShowVictoryMedals, ShowVictoryMedalsComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.ShowAnimations, ShowAnimationsComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.Use2DCounters, Use2DUnitsComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.CameraPanAtScreensEdge, CameraPanWhenMouseAtMarginsComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.CameraAutoMotion, AutoCameraMoveComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.SfxVolume, SfxVolumeComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.MusicVolume, MusicVolComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.ShowDice, ShowDiceComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.PlayVoiceovers, PlayVoiceoverComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.Autosave, AutosaveComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.Bloom, BloomComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.MaxAnisotropy, MaxAnisotropyComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.LosOverlay, LosOverlayComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.MultiSamplingLevel, MultiSamplingLevelComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.DrawUnitsAboveTerrain, DrawUnitsAboveTerrainComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.BrownHeights, BrownHeightShadingComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.BoardgameStyleMaps, BoardgameStyleMapComboBox);
			BoxDict.Add(ModelSpace.GameOptions.OptionManager.PrefTypes.SmallerUnitInfo, SmallerUnitInfoComboBox);
			Lib.LogFile.Instance.Log("Loading:  OptionsWpfControl.ctor.BoxDict");
			// All lists are filled before the second loop selects anything, because the selection
			// can only match an item already in the box.
			foreach (var type in BoxDict.Keys)
			{
				foreach (var item in ModelSpace.GameOptions.OptionManager.Instance.GetSettingsList(type))
				{
					BoxDict[type].Items.Add(item);
				}
			}
			foreach (var type in BoxDict.Keys)
			{
				BoxDict[type].SelectedItem = ModelSpace.GameOptions.OptionManager.Instance.GetCurrentSetting(type);
			}
			Lib.LogFile.Instance.Log("Loading:  OptionsWpfControl.ctor.Exit");
		}

		private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Window.Close();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{

			// Both flags must be taken before the Set loop below overwrites the stored values. A
			// non-string selection yields null here, which counts as a change unless the stored
			// value is also null.
			var bHexTextureChanging = BoxDict[ModelSpace.GameOptions.OptionManager.PrefTypes.HexDisplay].SelectedValue as string !=
				ModelSpace.GameOptions.OptionManager.Instance.ShowHexValue;
			var bUnitModelChanging = BoxDict[ModelSpace.GameOptions.OptionManager.PrefTypes.Use2DCounters].SelectedValue as string !=
				ModelSpace.GameOptions.OptionManager.Instance.GetCurrentSetting(ModelSpace.GameOptions.OptionManager.PrefTypes.Use2DCounters);

			// Walks every PrefTypes value, not BoxDict's keys, so each enum member needs a box in
			// BoxDict, or the indexer throws KeyNotFoundException.
			foreach (var type in Enum.GetValues(typeof(ModelSpace.GameOptions.OptionManager.PrefTypes)))
			{
				ModelSpace.GameOptions.OptionManager.Instance.Set((ModelSpace.GameOptions.OptionManager.PrefTypes)type,
																BoxDict[(ModelSpace.GameOptions.OptionManager.PrefTypes)type].SelectedValue as string);
			}
			// Saving and DoneChangingOptions run before the events, so handlers see the new
			// settings.
			ModelSpace.GameOptions.OptionManager.Instance.SavePreferences();
			ModelSpace.GameOptions.OptionManager.Instance.DoneChangingOptions();
			// Each event is raised only when it has subscribers and its flag shows the value
			// changed.
			if (HexTextureChangingHandler != null)
			{
				if (bHexTextureChanging) HexTextureChangingHandler();
			}
			if (UnitModelsChanging != null)
			{
				if (bUnitModelChanging) UnitModelsChanging();
			}
			// Closing comes last, after settings are stored and listeners are notified.
			Window.Close();
		}

		private void image1_ImageFailed(object sender, ExceptionRoutedEventArgs e)
		{

		}
	}
}
