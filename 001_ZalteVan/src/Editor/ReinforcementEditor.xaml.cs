/*
 * Edits a scenario's reinforcement list in a WPF control without touching the scenario until
 * Confirm. The constructor copies Scenario.ReinforcementList into an observable collection and
 * shows it through a view sorted by turn and then by player. Picking an entry fills the input
 * boxes, and Add, Replace and Remove change only the copy, building new entries through
 * GetDataFromBoxes. Confirm writes the sorted copy back and makes unit names unique against the
 * pieces on the map. Cancel just closes the host window, so all edits are lost.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Scenarios;

namespace ZalteVan.Editor
{
    /// <summary>
    /// Interaction logic for ReinforcementEditor.xaml
    /// </summary>
    public partial class ReinforcementEditor : UserControl
    {
        readonly Scenario Scenario;
        readonly Window Window;
        readonly Controllers.GameScene.GameScene GameScene;
        readonly ObservableCollection<CohReinforcements> RnfCollection;
        readonly ICollectionView RnfSource;

        public ReinforcementEditor(Window window, Scenario scenario, Controllers.GameScene.GameScene gameScene)
        {
            InitializeComponent();

            Window = window;
            Scenario = scenario;
            GameScene = gameScene;

            RnfCollection = new ObservableCollection<CohReinforcements>(Scenario.ReinforcementList);
            RnfSource = CollectionViewSource.GetDefaultView(RnfCollection);
            // The view sorts by property name, so the list shows entries by ForTurn and then
            // PlayerName, whatever order they were added in; the collection itself keeps insertion
            // order.
            RnfSource.SortDescriptions.Add(new SortDescription("ForTurn", ListSortDirection.Ascending));
            RnfSource.SortDescriptions.Add(new SortDescription("PlayerName", ListSortDirection.Ascending));
            RnfListBox.ItemsSource = RnfSource;

            PlayerComboBox.Items.Add(PlayerName.Germans);
            PlayerComboBox.Items.Add(PlayerName.Russians);
            foreach (PieceExperience experience in Enum.GetValues(typeof(PieceExperience)))
                ExperienceComboBox.Items.Add(experience);
            foreach (var region in Scenario.RegionList)
                RegionComboBox.Items.Add(region.Name);
        }

        /// <summary>
        /// Lists the units of the chosen player.
        /// </summary>
        void StockMasterNames(PlayerName player)
        {
            MasterNameComboBox.Items.Clear();
            // Each prototype is built without its model only to read its player; the list is
            // rebuilt from scratch on every player change.
            foreach (string name in PiecePrototype.GetListOfMasterNames())
            {
                if (PiecePrototype.GetPieceWithoutModel(name).PlayerName == player)
                    MasterNameComboBox.Items.Add(name);
            }
        }

        private void PlayerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PlayerComboBox.SelectedItem != null)
                StockMasterNames((PlayerName)PlayerComboBox.SelectedItem);
        }

        private void RnfListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection also becomes null when the selected entry is removed, and the check
            // skips that case.
            var data = RnfListBox.SelectedItem as CohReinforcements;
            if (data == null)
                return;
            // Setting the player first fires its selection handler, which refills
            // MasterNameComboBox, so the master name can be found and selected on the next line.
            PlayerComboBox.SelectedItem = data.PlayerName;
            MasterNameComboBox.SelectedItem = data.MasterName;
            UnitNameTextBox.Text = data.UnitName;
            ForTurnTextBox.Text = data.ForTurn.ToString();
            RegionComboBox.SelectedItem = data.RegionName;
            ExperienceComboBox.SelectedItem = data.PieceExperience;
            AiScriptTextBox.Text = data.AiScriptListFilename;
            HiddenCheckBox.IsChecked = data.IsHidden;
        }

        CohReinforcements GetDataFromBoxes()
        {
            int forTurn;
            // A blank or non-numeric turn leaves forTurn at 0, because the TryParse result is
            // ignored.
            int.TryParse(ForTurnTextBox.Text, out forTurn);
            string masterName = (string)MasterNameComboBox.SelectedItem ?? "";
            // Blank boxes fall back to defaults: Germans, Regular, an empty region and master
            // name, and a null AI script. An empty unit name takes the master name, so master X
            // with no unit name gives unit name X.
            return new CohReinforcements(masterName, forTurn,
                PlayerComboBox.SelectedItem == null ? PlayerName.Germans : (PlayerName)PlayerComboBox.SelectedItem,
                string.IsNullOrEmpty(UnitNameTextBox.Text) ? masterName : UnitNameTextBox.Text)
                {
                    RegionName = (string)RegionComboBox.SelectedItem ?? "",
                    PieceExperience = ExperienceComboBox.SelectedItem == null ? PieceExperience.Regular : (PieceExperience)ExperienceComboBox.SelectedItem,
                    AiScriptListFilename = string.IsNullOrEmpty(AiScriptTextBox.Text) ? null : AiScriptTextBox.Text,
                    IsHidden = HiddenCheckBox.IsChecked == true
                };
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            RnfCollection.Add(GetDataFromBoxes());
        }

        private void ReplaceButton_Click(object sender, RoutedEventArgs e)
        {
            if (RnfListBox.SelectedIndex > -1)
            {
                // Replace is done by removing and adding rather than by editing in place, so the
                // sorted view places the new entry by its new turn and player.
                RnfCollection.Remove((CohReinforcements)RnfListBox.SelectedItem);
                RnfCollection.Add(GetDataFromBoxes());
                RnfListBox.SelectedIndex = -1;
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (RnfListBox.SelectedIndex > -1)
                RnfCollection.Remove((CohReinforcements)RnfListBox.SelectedItem);
        }

        /// <summary>
        /// Closes the window without saving the changes
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Window.Close();
        }

        /// <summary>
        /// Saves the list to the scenario, with unit names unique among the pieces on the map.
        /// </summary>
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // The collection holds entries in insertion order, so it is sorted again here. The
            // scenario receives a new list rather than having its old one changed.
            Scenario.ReinforcementList = RnfCollection.OrderBy(r => r.ForTurn).ThenBy(r => r.PlayerName).ToList();
            // Names are made unique only after the list is stored, so the renaming acts on the
            // objects the scenario now holds.
            GameScene.PieceManager.MakeUnitNamesUniqueWithPieceList(Scenario.ReinforcementList.Cast<INamed>().ToList());
            Window.Close();
        }
    }
}
