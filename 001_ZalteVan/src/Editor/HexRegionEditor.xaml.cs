/*
 * Dialog logic for editing a scenario's hex regions on a working copy. The constructor copies the
 * scenario's region list into an observable collection, which is shown sorted by name. It also
 * sets up two coordinate lists for the region being edited. Picking a region loads its fields into
 * the form, and the add/replace button rebuilds a region from the form, swapping out any region of
 * the same name. Nothing reaches the scenario until Confirm writes the collection back; Cancel
 * just closes the window, dropping all edits.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Scenarios;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace ZalteVan.Editor
{
    public partial class HexRegionEditor : UserControl
    {
        /// <summary>
        /// Host window, closed by both Confirm and Cancel.
        /// </summary>
        readonly Window Window;
        readonly Scenario Scenario;
        /// <summary>
        /// Working copy of the scenario's regions; all edits happen here until Confirm.
        /// </summary>
        readonly ObservableCollection<HexRegionDescription> RegionCollection;
        /// <summary>
        /// Coordinates for the region being edited, loaded when a region is selected and copied
        /// into a new region on add/replace.
        /// </summary>
        readonly ObservableCollection<MapCoord> OnlyAtCollection;
        readonly ObservableCollection<MapCoord> AlsoAtCollection; 

        public HexRegionEditor(Window window, Scenario scenario)
        {
            Window = window;
            Scenario = scenario;

            // InitializeComponent must run before the named controls are used below.
            InitializeComponent();

            RegionCollection = new ObservableCollection<HexRegionDescription>();
            // Copying rather than binding the scenario list directly is what lets Cancel discard
            // changes.
            foreach (HexRegionDescription region in Scenario.RegionList)
            {
                RegionCollection.Add(region);
            }
            {
                ICollectionView view = CollectionViewSource.GetDefaultView(RegionCollection);
                // The sort lives on the view, not the collection, so the list box shows names in
                // order while RegionCollection keeps insertion order.
                view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                RegionListBox.ItemsSource = view;

                OnlyAtCollection = new ObservableCollection<MapCoord>();
                AlsoAtCollection = new ObservableCollection<MapCoord>();
                {
                    ICollectionView onlyAtView = CollectionViewSource.GetDefaultView(OnlyAtCollection);
                    OnlyAtComboBox.ItemsSource = onlyAtView;
                    {
                        ICollectionView alsoAtView = CollectionViewSource.GetDefaultView(AlsoAtCollection);
                        AlsoAtComboBox.ItemsSource = alsoAtView;
                    }
                }
            }
        }

        private void AddToOnlyListButton_Click(object sender, RoutedEventArgs e)
        {
            // Builds the coordinate from the two text boxes. Removing it first means re-adding a
            // coordinate equal by MapCoord's equality leaves a single entry, moved to the end,
            // rather than a duplicate.
            MapCoord coord = new MapCoord(AddOnlyAtX.Text, AddOnlyAtY.Text);
            OnlyAtCollection.Remove(coord);
            OnlyAtCollection.Add(coord);
        }

        private void AddToAlsoListButton_Click(object sender, RoutedEventArgs e)
        {
            MapCoord coord = new MapCoord(AddAlsoAtX.Text, AddAlsoAtY.Text);
            AlsoAtCollection.Remove(coord);
            AlsoAtCollection.Add(coord);
        }

        private void RemoveFromOnlyListButton_Click(object sender, RoutedEventArgs e)
        {
            // Reads the same boxes the add button uses, which selecting an entry in the combo box
            // fills, so select-then-remove deletes that entry.
            MapCoord coord = new MapCoord(AddOnlyAtX.Text, AddOnlyAtY.Text);
            OnlyAtCollection.Remove(coord);
        }

        private void RemoveFromAlsoListButton_Click(object sender, RoutedEventArgs e)
        {
            MapCoord coord = new MapCoord(AddAlsoAtX.Text, AddAlsoAtY.Text);
            AlsoAtCollection.Remove(coord);
        }

        private void OnlyAtComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is null when the selection is cleared, for example after the selected
            // coordinate is removed or the list is cleared.
            if (OnlyAtComboBox.SelectedValue != null)
            {
                MapCoord coord = (MapCoord) OnlyAtComboBox.SelectedValue;
                AddOnlyAtX.Text = Convert.ToString(coord.U);
                AddOnlyAtY.Text = Convert.ToString(coord.V);
            }
        }

        private void AlsoAtComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AlsoAtComboBox.SelectedValue != null)
            {
                MapCoord coord = (MapCoord) AlsoAtComboBox.SelectedValue;
                AddAlsoAtX.Text = Convert.ToString(coord.U);
                AddAlsoAtY.Text = Convert.ToString(coord.V);
            }
        }

        private void AddOrReplaceRegionButton_Click(object sender, RoutedEventArgs e)
        {
            // Every field is read fresh from the form, so a region is replaced whole; nothing from
            // the previously stored region is merged in.
            HexRegionDescription newRegion = new HexRegionDescription
                                                 {
                                                     Name = NameBox.Text,
                                                     EnterNorthOf = new MapCoord(NorthOfX.Text, NorthOfY.Text),
                                                     EnterEastOf = new MapCoord(EastOfX.Text, EastOfY.Text),
                                                     EnterSouthOf = new MapCoord(SouthOfX.Text, SouthOfY.Text),
                                                     EnterWestOf = new MapCoord(WestOfX.Text, WestOfY.Text),
                                                     EnterOnlyAtList = new List<MapCoord>(),
                                                     EnterAlsoAtList = new List<MapCoord>(),
                                                     ScriptFilename = ScriptFilenameBox.Text,
                                                 };
            // An indeterminate check box (null) counts as not inverted.
            newRegion.InvertRegion = InvertRegionCheckBox.IsChecked ?? false;

            foreach (MapCoord coord in OnlyAtCollection)
            {
                newRegion.EnterOnlyAtList.Add(coord);
            }

            foreach (MapCoord coord in AlsoAtCollection)
            {
                newRegion.EnterAlsoAtList.Add(coord);
            }

            // Deleting by name first makes this a replace: every region whose name equals
            // NameBox.Text is removed, then the new one is added, so after this call exactly one
            // region carries that name.
            DeleteRegionButton_Click(sender, e);
            RegionCollection.Add(newRegion);
        }

        private void DeleteRegionButton_Click(object sender, RoutedEventArgs e)
        {
            // Matches are gathered first because removing from RegionCollection inside its own
            // foreach would throw InvalidOperationException; every match is removed, not just the
            // first.
            List<HexRegionDescription> remove = new List<HexRegionDescription>();
            foreach (HexRegionDescription region in RegionCollection)
            {
                // String equality here is ordinal and case-sensitive, so "Hill" and "hill" are
                // separate regions.
                if (region.Name == NameBox.Text)
                {
                    remove.Add(region);
                }
            }
            foreach (HexRegionDescription region in remove)
            {
                RegionCollection.Remove(region);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Window.Close();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // A new list replaces the old one, filled in RegionCollection's own order, which is
            // insertion order rather than the name order shown on screen.
            Scenario.RegionList = new List<HexRegionDescription>();
            foreach (HexRegionDescription region in RegionCollection)
            {
                Scenario.RegionList.Add(region);
            }

            Window.Close();
        }

        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when nothing is selected, for example after the selected region
            // is deleted; the form then keeps its current contents.
            HexRegionDescription region = RegionListBox.SelectedItem as HexRegionDescription;
            if (region != null)
            {
                NameBox.Text = region.Name;
                // The add/remove coordinate boxes are cleared so they hold nothing from the
                // previous region.
                AddOnlyAtX.Text = "";
                AddOnlyAtY.Text = "";
                AddAlsoAtX.Text = "";
                AddAlsoAtY.Text = "";
                NorthOfX.Text = Convert.ToString(region.EnterNorthOf.U);
                NorthOfY.Text = Convert.ToString(region.EnterNorthOf.V);
                EastOfX.Text = Convert.ToString(region.EnterEastOf.U);
                EastOfY.Text = Convert.ToString(region.EnterEastOf.V);
                SouthOfX.Text = Convert.ToString(region.EnterSouthOf.U);
                SouthOfY.Text = Convert.ToString(region.EnterSouthOf.V);
                WestOfX.Text = Convert.ToString(region.EnterWestOf.U);
                WestOfY.Text = Convert.ToString(region.EnterWestOf.V);
                // Coordinates are copied into the editing collections, so list edits only reach a
                // region through add/replace.
                OnlyAtCollection.Clear();
                foreach (MapCoord coord in region.EnterOnlyAtList)
                {
                    OnlyAtCollection.Add(coord);
                }
                AlsoAtCollection.Clear();
                foreach (MapCoord coord in region.EnterAlsoAtList)
                {
                    AlsoAtCollection.Add(coord);
                }
                ScriptFilenameBox.Text = region.ScriptFilename;
                InvertRegionCheckBox.IsChecked = region.InvertRegion;
            }            
        }
    }
}
