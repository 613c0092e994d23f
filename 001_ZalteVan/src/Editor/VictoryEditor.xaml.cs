/*
 * Edits a scenario's victory data in a WPF control hosted by a given window. The constructor
 * copies the hex, kill-value and piece-value lists into observable collections and binds each list
 * box to its default collection view. Adding and deleting rows changes only these collections, and
 * ConfirmButton_Click writes them back into the data before closing the window. The per-hex
 * handlers instead change the lists inside the selected VictoryHex and then refresh the hex view
 * so the list box shows the change.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.Editor
{
    public partial class VictoryEditor : UserControl
    {
        private readonly Window Window;
        private readonly CohScenarioVictoryData Victory;
        private readonly ObservableCollection<VictoryHex> VictoryHexCollection;
        private readonly ICollectionView VictoryHexSource;
        private readonly ObservableCollection<TeamAndValue> TeamAndValueCollection;
        private readonly ICollectionView TeamAndValueSource;
        private readonly ObservableCollection<PieceAndValue> PieceAndValueCollection;
        private readonly ICollectionView PieceAndValueSource;

        public VictoryEditor(Window window, CohScenarioVictoryData victory)
        {
            InitializeComponent();

            Window = window;
            Victory = victory;

            // Only references are copied, so rows added or deleted here reach Victory only through
            // Confirm. The VictoryHex objects themselves are shared with Victory's list, though,
            // and the per-hex edits below change them at once, even when the window is later
            // closed through Cancel.
            VictoryHexCollection = new ObservableCollection<VictoryHex>();
            foreach (var victoryHex in Victory.HexList)
            {
                VictoryHexCollection.Add(victoryHex);
            }
            VictoryHexSource = CollectionViewSource.GetDefaultView(VictoryHexCollection);

            TeamAndValueCollection = new ObservableCollection<TeamAndValue>();
            foreach (var killsValue in Victory.KillsValueList)
            {
                TeamAndValueCollection.Add(killsValue);
            }
            TeamAndValueSource = CollectionViewSource.GetDefaultView(TeamAndValueCollection);

            PieceAndValueCollection = new ObservableCollection<PieceAndValue>();
            foreach (var pieceAndValue in Victory.PieceAndValueList)
            {
                PieceAndValueCollection.Add(pieceAndValue);
            }
            PieceAndValueSource = CollectionViewSource.GetDefaultView(PieceAndValueCollection);

            VictoryHexListBox.ItemsSource = VictoryHexSource;
            TeamAndValueListBox.ItemsSource = TeamAndValueSource;
            PieceAndValueListBox.ItemsSource = PieceAndValueSource;

            // Bindings in the control that are not set through ItemsSource resolve against the
            // victory data itself.
            DataContext = Victory;
        }

        private void image1_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {

        }

        /// <summary>
        /// Adds Allies with value 1 when the selected hex has no Allies entry, and otherwise adds
        /// Axis with value 1. For example, an empty list gets Allies, [Allies] gets Axis, and
        /// [Allies, Axis] gets a second Axis, since only Allies is checked.
        /// </summary>
        private void VictoryHexList_TeamValuesList_Plus_Click(object sender, RoutedEventArgs e)
        {
            if (VictoryHexListBox.SelectedValue != null)
            {
                var victoryHex = VictoryHexListBox.SelectedValue as VictoryHex;
                if (victoryHex != null)
                {
                    // add a team to the team values list
                    var newTeam = new TeamAndValue
                    {
                        TeamName = victoryHex.TeamValuesList.Any(x => x.TeamName == TeamName.Allies)
                            ? TeamName.Axis
                            : TeamName.Allies,
                        Value = 1
                    };
                    victoryHex.TeamValuesList.Add(newTeam);
                    // Refresh rebuilds the hex view so the item templates bound to the changed
                    // inner list are drawn again.
                    VictoryHexSource.Refresh();
                }
            }
        }

        private void VictoryHexList_TeamValuesList_Minus_Click(object sender, RoutedEventArgs e)
        {
            if (VictoryHexListBox.SelectedValue != null)
            {
                var victoryHex = VictoryHexListBox.SelectedValue as VictoryHex;
                if (victoryHex != null && victoryHex.TeamValuesList.Count > 0)
                {
                    // Removes the first entry rather than a selected one; the count check keeps
                    // RemoveAt from throwing on an empty list.
                    victoryHex.TeamValuesList.RemoveAt(0);
                    VictoryHexSource.Refresh();
                }
            }
        }

        private void VictoryHexList_TurnList_Plus_Click(object sender, RoutedEventArgs e)
        {
            if (VictoryHexListBox.SelectedValue != null)
            {
                var victoryHex = VictoryHexListBox.SelectedValue as VictoryHex;
                if (victoryHex != null)
                {
                    // Each new turn is one past the highest so far, starting at 1 on an empty
                    // list, so [2, 5] becomes [2, 5, 6]. Sort keeps the list ascending even if it
                    // was stored out of order.
                    var max = victoryHex.TurnsScored.Any() ? victoryHex.TurnsScored.Max() : 0;
                    victoryHex.TurnsScored.Add(max + 1);
                    victoryHex.TurnsScored.Sort();

                    VictoryHexSource.Refresh();
                }
            }
        }

        private void VictoryHexList_TurnList_Minus_Click(object sender, RoutedEventArgs e)
        {
            if (VictoryHexListBox.SelectedValue != null)
            {
                var victoryHex = VictoryHexListBox.SelectedValue as VictoryHex;
                if (victoryHex != null && victoryHex.TurnsScored.Count > 0)
                {
                    // In a list kept sorted by the plus handler, index 0 holds the lowest turn, so
                    // that is the one removed.
                    victoryHex.TurnsScored.RemoveAt(0);
                    VictoryHexSource.Refresh();
                }
            }
        }

        private void VictoryHexList_UnitMasterNames_Plus_Click(object sender, RoutedEventArgs e)
        {
            if (VictoryHexListBox.SelectedValue != null)
            {
                var victoryHex = VictoryHexListBox.SelectedValue as VictoryHex;
                if (victoryHex != null)
                {
                    victoryHex.UnitMasterNamesThatCanScoreList.Add("");
                    VictoryHexSource.Refresh();
                }
            }
        }

        private void VictoryHexList_UnitMasterNames_Minus_Click(object sender, RoutedEventArgs e)
        {
            if (VictoryHexListBox.SelectedValue != null)
            {
                var victoryHex = VictoryHexListBox.SelectedValue as VictoryHex;
                if (victoryHex != null && victoryHex.UnitMasterNamesThatCanScoreList.Count > 0)
                {
                    victoryHex.UnitMasterNamesThatCanScoreList.RemoveAt(0);
                    VictoryHexSource.Refresh();
                }
            }
        }

        private void VictoryHexList_UnitMasterNames_SelectionChanged(object sender,
            SelectionChangedEventArgs selectionChangedEventArgs)
        {
            if (VictoryHexListBox.SelectedValue != null)
            {
                var victoryHex = VictoryHexListBox.SelectedValue as VictoryHex;
                if (victoryHex != null)
                {
                    // Each newly selected string is appended. Deselecting removes nothing, and
                    // selecting a name again adds it a second time. The foreach casts every added
                    // item to string, so a non-string item throws InvalidCastException.
                    foreach (string item in selectionChangedEventArgs.AddedItems)
                    {
                        victoryHex.UnitMasterNamesThatCanScoreList.Add(item);
                    }
                    VictoryHexSource.Refresh();
                }
            }
        }

        protected void SelectCurrentItem(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The direct cast throws if the sender is not a ListBoxItem. Selecting the focused
            // item makes it the SelectedValue that the handlers above read.
            var item = (ListBoxItem)sender;
            item.IsSelected = true;
        }

        private void DeleteVictoryHexButton_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and Remove simply returns false if the
            // value is not in the collection.
            if (VictoryHexListBox.SelectedIndex > -1)
            {
                VictoryHexCollection.Remove(VictoryHexListBox.SelectedValue as VictoryHex);
            }
        }

        private void AddVictoryHexButton_Click(object sender, RoutedEventArgs e)
        {
            // New rows use default-constructed values and reach the data only on Confirm.
            VictoryHexCollection.Add(new VictoryHex());
        }

        private void DeleteDestroyedUnitsButton_Click(object sender, RoutedEventArgs e)
        {
            if (TeamAndValueListBox.SelectedIndex > -1)
            {
                TeamAndValueCollection.Remove(TeamAndValueListBox.SelectedValue as TeamAndValue);
            }
        }

        private void AddDestroyedUnitsButton_Click(object sender, RoutedEventArgs e)
        {
            TeamAndValueCollection.Add(new TeamAndValue());
        }

        private void DeleteSpecificPieceButton_Click(object sender, RoutedEventArgs e)
        {
            if (PieceAndValueListBox.SelectedIndex > -1)
            {
                PieceAndValueCollection.Remove(PieceAndValueListBox.SelectedValue as PieceAndValue);
            }
        }

        private void AddSpecificPieceButton_Click(object sender, RoutedEventArgs e)
        {
            PieceAndValueCollection.Add(new PieceAndValue());
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // The data lists are cleared and refilled rather than replaced, so Victory keeps the
            // same list objects, which end up in the order shown in the editor.
            Victory.HexList.Clear();
            Victory.KillsValueList.Clear();
            Victory.PieceAndValueList.Clear();
            Victory.HexList.AddRange(VictoryHexCollection);
            Victory.KillsValueList.AddRange(TeamAndValueCollection);
            Victory.PieceAndValueList.AddRange(PieceAndValueCollection);
            Window.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing without copying leaves the three data lists as they were, apart from the
            // per-hex edits made above.
            Window.Close();
        }
    }
}
