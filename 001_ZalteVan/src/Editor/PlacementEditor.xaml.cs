/*
 * Lets the user edit a scenario's list of placements, where each placement is a player, a tile
 * kind, a count and a region. The constructor fills the combo boxes and copies the scenario's
 * PlaceDataList into a separate observable collection, which is shown through a view that is
 * grouped and sorted. Add, Replace and Delete change only that local collection. Confirm writes it
 * back to the scenario as a new list, while Cancel only closes the window and leaves the
 * scenario's list unchanged. Selecting a row loads its values into the input boxes, and
 * GetDataFromBoxes builds a new PlaceData from those boxes.
 */
namespace ZalteVan.Editor
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    using ZalteVan.ModelSpace.Conflict_of_Heroes;
    using ZalteVan.ModelSpace.Players;
    using ZalteVan.ModelSpace.Scenarios;

    /// <summary>
    /// Interaction logic for PlacementEditor.xaml
    /// </summary>
    public partial class PlacementEditor : UserControl
    {
        /// <summary>
        /// Host window, which both Cancel and Confirm close.
        /// </summary>
        private readonly Window Window;

        private readonly Scenario Scenario;

        /// <summary>
        /// Working collection holding the same PlaceData objects as the scenario's list, but as a
        /// separate collection, so adding and removing here does not touch the scenario until
        /// Confirm.
        /// </summary>
        private readonly ObservableCollection<PlaceData> PlaceDataCollection;

        private readonly ICollectionView PlacementListSource;

        public PlacementEditor(Window window, Scenario scenario)
        {
            this.InitializeComponent();

            this.Window = window;
            this.Scenario = scenario;

            this.PlayerComboBox.Items.Add(PlayerName.Germans);
            this.PlayerComboBox.Items.Add(PlayerName.Russians);

            // These strings become the MapTileName of new entries. A row loaded later is matched
            // against them by value, so a stored name not in this list shows no tile selection.
            this.ThingComboBox.Items.Add("AnyMineTile");
            this.ThingComboBox.Items.Add("VehicleMineTile");
            this.ThingComboBox.Items.Add("FootMineTile");
            this.ThingComboBox.Items.Add("Smoke2Tile");
            this.ThingComboBox.Items.Add("Smoke1Tile");
            this.ThingComboBox.Items.Add("BarbedWireTile");
            this.ThingComboBox.Items.Add("BunkerTile");
            this.ThingComboBox.Items.Add("TrenchesTile");

            // Region choices are the scenario's region names, because a placement refers to its
            // region only by this name.
            this.RegionComboBox.Items.Clear();
            foreach (var item in scenario.RegionList)
            {
                this.RegionComboBox.Items.Add(item.Name);
            }

            this.PlaceDataCollection = new ObservableCollection<PlaceData>();
            foreach (var item in this.Scenario.PlaceDataList)
            {
                this.PlaceDataCollection.Add(item);
            }

            // The default view groups rows by player and sorts them by tile name within each
            // group.
            this.PlacementListSource = CollectionViewSource.GetDefaultView(this.PlaceDataCollection);
            this.PlacementListSource.GroupDescriptions.Add(new PropertyGroupDescription("PlayerName"));
            this.PlacementListSource.SortDescriptions.Add(new SortDescription("MapTileName", ListSortDirection.Ascending));
            this.PlacementListBox.ItemsSource = this.PlacementListSource;

        }

        /// <summary>
        /// Builds a new PlaceData from the input boxes and fills any gap with a default. No player
        /// chosen gives Germans, no tile chosen gives an empty tile name, and no region chosen
        /// gives a region description without a reference name.
        /// </summary>
        private PlaceData GetDataFromBoxes()
        {
            var data = new PlaceData
                           {
                               PlayerName = this.PlayerComboBox.SelectedValue != null
                                                ? (PlayerName)this.PlayerComboBox.SelectedValue
                                                : PlayerName.Germans,
                               MapTileName = this.ThingComboBox.SelectedValue != null
                                                 ? (string)this.ThingComboBox.SelectedValue
                                                 : string.Empty
                           };
            // Text that is not a whole number, such as "abc", or that is beyond Int32, such as
            // "99999999999", gives 0 instead of an exception.
            try
            {
                data.Number = System.Convert.ToInt32(this.NumberTextBox.Text);
            }
            catch (System.FormatException)
            {
                data.Number = 0;
            }
            catch (System.OverflowException)
            {
                data.Number = 0;
            }

            if (this.RegionComboBox.SelectedIndex > -1)
            {
                string s = (string)this.RegionComboBox.SelectedValue;
                data.Region = new HexRegionDescription
                                  {
                                      ReferenceName = s
                                  };
            }
            else
            {
                data.Region = new HexRegionDescription();
            }

            return data;
        }

        /// <summary>
        /// Copies the selected row into the input boxes so it can be edited and then applied with
        /// Replace.
        /// </summary>
        private void PlacementListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.PlacementListBox.SelectedIndex > -1)
            {
                var data = (PlaceData)this.PlacementListBox.SelectedItem;


                this.PlayerComboBox.SelectedItem = data.PlayerName; 
                this.ThingComboBox.SelectedItem = data.MapTileName;

                this.NumberTextBox.Text = System.Convert.ToString(data.Number);
                // Clearing the selection first means a row whose region name is not in the list
                // shows no region, instead of keeping the previous row's region.
                this.RegionComboBox.SelectedIndex = -1;
                foreach (var t in this.RegionComboBox.Items)
                {
                    var s = (string)t;
                    if (s == data.Region.ReferenceName)
                    {
                        this.RegionComboBox.SelectedItem = s;
                    }
                }
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            this.PlaceDataCollection.Add(this.GetDataFromBoxes());

            // Refresh rebuilds the view, so the new entry lands in its player group at its sorted
            // position.
            this.PlacementListSource.Refresh();
        }

        private void ReplaceButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.PlacementListBox.SelectedIndex > -1)
            {
                // Replace removes the selected entry and adds a newly built one. The edited entry
                // therefore takes the place given by the view's sort, not its old slot.
                this.PlaceDataCollection.Remove(this.PlacementListBox.SelectedValue as PlaceData);
                this.PlaceDataCollection.Add(this.GetDataFromBoxes());

                this.PlacementListSource.Refresh();
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.PlacementListBox.SelectedIndex > -1)
            {
                this.PlaceDataCollection.Remove(this.PlacementListBox.SelectedValue as PlaceData);

                this.PlacementListSource.Refresh();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Window.Close();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // The scenario gets a new list ordered by the player name and tile name joined as one
            // string. For example, "GermansBunkerTile" sorts before "RussiansAnyMineTile".
            this.Scenario.PlaceDataList = new System.Collections.Generic.List<PlaceData>();
            
            foreach (var placeData in this.PlaceDataCollection.OrderBy(r => r.PlayerName + r.MapTileName))
            {
                this.Scenario.PlaceDataList.Add(placeData);
            }

            this.Window.Close();
        }
    }
}
