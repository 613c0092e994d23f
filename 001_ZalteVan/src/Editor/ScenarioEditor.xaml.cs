/*
 * Provides the editing view for one Scenario, which it binds as the data context, and fills the
 * preferred-player combo box with every PlayerName value. Map tags are copied into an observable
 * working collection that the list box shows through its default collection view. Add and delete
 * change only that collection. Confirm then rewrites the scenario's MapTagList from it and closes
 * the host window. The collection holds the same MapTag instances as the scenario list, so only
 * which tags belong to the list waits for confirm.
 */
namespace ZalteVan.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Controllers;
    using ModelSpace.Players;
    using ModelSpace.Scenarios;

    /// <summary>
    /// Interaction logic for ScenarioEditor.xaml
    /// </summary>
    public partial class ScenarioEditor : UserControl
    {
        private readonly Window Window;
        private readonly Scenario Scenario;
        private readonly ObservableCollection<MapTag> MapTagCollection;
        private readonly ICollectionView ItemsSource;


        public ScenarioEditor(Window window, Scenario scenario)
        {
            this.InitializeComponent();

            this.Window = window;
            this.Scenario = scenario;

            foreach (var dude in Enum.GetValues(typeof(PlayerName)))
                HumanPreferedPlayerComboBox.Items.Add(dude);
            
            DataContext = Scenario;

            this.MapTagCollection = new ObservableCollection<MapTag>();

            // A scenario with no tag list starts with an empty working collection rather than
            // failing.
            if (Scenario.MapTagList != null)
            {
                foreach (var mapTag in this.Scenario.MapTagList)
                    this.MapTagCollection.Add(mapTag);
            }
            this.ItemsSource = CollectionViewSource.GetDefaultView(this.MapTagCollection);

            MapTagListBox.ItemsSource = this.ItemsSource;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // A scenario that had no tag list gets one here, so confirming with an empty
            // collection still leaves a non-null, empty list.
            if (this.Scenario.MapTagList == null)
                this.Scenario.MapTagList = new List<MapTag>();
            // Clearing and refilling keeps the same List instance and takes its order from the
            // working collection, which holds the removals and additions.
            this.Scenario.MapTagList.Clear();
            foreach (var mapTag in MapTagCollection)
                this.Scenario.MapTagList.Add(mapTag);
            this.Window.Close();
        }

        private void image1_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }

        private void DeleteTagButton_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected.
            if (MapTagListBox.SelectedIndex > -1)
                this.MapTagCollection.Remove(MapTagListBox.SelectedValue as MapTag);
        }

        private void AddTagButton_Click(object sender, RoutedEventArgs e)
        {
            this.MapTagCollection.Add(new MapTag());
        }
    }
}
