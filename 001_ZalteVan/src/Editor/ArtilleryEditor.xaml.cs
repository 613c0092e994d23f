/*
 * Edits a scenario's artillery strikes on a working copy and writes them back only on confirm. The
 * constructor copies the scenario's artillery entries into an observable collection and shows them
 * through a view sorted by PlanOnTurn, then PlayerName. Selecting an entry fills the input boxes.
 * Add and Replace build a new entry from the boxes, and Remove deletes the selected entry. Confirm
 * replaces the scenario's list with the collection in the same order, while Cancel closes the
 * window and leaves the scenario untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Scenarios;
using ZalteVan.ModelSpace.Players;
using System.ComponentModel;

namespace ZalteVan.Editor
{
    /// <summary>
    /// Interaction logic for ArtilleryEditor.xaml
    /// </summary>
    public partial class ArtilleryEditor : UserControl
    {
        Scenario Scenario;
        Window Window;
        /// <summary>
        /// Working copy that the buttons change; the scenario's own list is replaced only in
        /// Confirm_Click, so the two stay apart until then.
        /// </summary>
        readonly ObservableCollection<ArtilleryScenarioData> ArtDataCollection;
        ICollectionView ArtDataSource;

        public ArtilleryEditor(Window window,Scenario scenario)
        {
            InitializeComponent();

            Window = window;
            Scenario = scenario;
            //Observable collection for binding
         
            ArtDataCollection = new ObservableCollection<ArtilleryScenarioData>();
            //Pull data from the scenario
            foreach (var a in Scenario.ArtilleryList)
            {
                ArtDataCollection.Add(a);
            }
            //Sort
            ArtDataSource = CollectionViewSource.GetDefaultView(ArtDataCollection);
            // The sort property names are plain strings, so they must match
            // ArtilleryScenarioData's property names. PlayerName only orders entries that share
            // the same PlanOnTurn.
            ArtDataSource.SortDescriptions.Add(new SortDescription("PlanOnTurn", ListSortDirection.Ascending));
            ArtDataSource.SortDescriptions.Add(new SortDescription("PlayerName", ListSortDirection.Ascending));

            //Set as items source
            this.ArtDataListBox.ItemsSource = ArtDataSource;

            //Add German and Russian to Player combo box
            this.PlayerComboBox.Items.Add(PlayerName.Germans);
            this.PlayerComboBox.Items.Add(PlayerName.Russians);

            // The region combo must be filled before a selection happens, because the selection
            // handler can only select region names that are already listed here.
            StockRegionNames();
        }



        //Stocks the region names
        void StockRegionNames()
        {
            // Clearing first means calling this again does not list every region twice.
            this.RegionComboBox.Items.Clear();
            foreach (var region in this.Scenario.RegionList)
            {
                this.RegionComboBox.Items.Add(region.Name);
            }
        }


        /// <summary>
        /// Set display from the list box 
        /// </summary>

        private void ArtDataListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The index is -1 when nothing is selected, and also right after Replace clears the
            // selection, so the boxes are left as they are.
            if (this.ArtDataListBox.SelectedIndex > -1)
            {
                var data = (ArtilleryScenarioData)this.ArtDataListBox.SelectedItem;
                this.ChanceOfDelayTextBox.Text = data.ChanceOfDelay.ToString();
                this.NumberOfStrikesTextBox.Text = data.NumberOfStrikes.ToString();
                this.PlanForTurnTextBox.Text = data.PlanForTurn.ToString();
                this.PlanOnTurnTextBox.Text = data.PlanOnTurn.ToString();
                this.StrikeStrengthTextBox.Text = data.StrikeStrength.ToString();
                this.PlayerComboBox.SelectedItem = data.PlayerName;
                this.CanAttackCheckBox.IsChecked = data.CanAttack;
                this.CanSmokeCheckBox.IsChecked = data.CanSmoke;

                // Resetting first means an entry whose region is null or unlisted shows no region,
                // not the previous entry's region.
                this.RegionComboBox.SelectedIndex = -1;
                foreach (var a in this.RegionComboBox.Items)
                {
                    // The combo lists each region's Name but is compared with the entry's
                    // ReferenceName; if several items match, the last one stays selected.
                    if (data.Region != null && (string)a == data.Region.ReferenceName)
                    {
                        this.RegionComboBox.SelectedItem = a;
                    }
                }
            }
           
        }


        /// <summary>
        /// Parses an integer, returning zero for empty or invalid text
        /// </summary>
        static int ToInt(string s){
            try
            {
                // Empty or null text becomes "0". For example, "abc" throws FormatException and
                // "99999999999" throws OverflowException, and both return 0, so bad input quietly
                // saves as zero.
                return Convert.ToInt32(String.IsNullOrEmpty(s) ? "0" : s);
            }
            catch (System.FormatException)
            {
                return 0;
            }
            catch (System.OverflowException)
            {
                return 0;
            }
            
        }

        ArtilleryScenarioData GetDataFromBoxes()
        {
            // Builds a fresh object and never edits the selected entry. With no player chosen, the
            // player falls back to Germans, and unticked or indeterminate check boxes count as
            // false.
            var data = new ArtilleryScenarioData
            {
                ChanceOfDelay = ToInt(this.ChanceOfDelayTextBox.Text),
                NumberOfStrikes = ToInt(this.NumberOfStrikesTextBox.Text),
                PlanForTurn = ToInt(this.PlanForTurnTextBox.Text),
                PlanOnTurn = ToInt(this.PlanOnTurnTextBox.Text),
                PlayerName = (PlayerComboBox.SelectedValue == null) ? PlayerName.Germans : (PlayerName)PlayerComboBox.SelectedValue,
                StrikeStrength = ToInt(this.StrikeStrengthTextBox.Text),
                CanAttack= CanAttackCheckBox.IsChecked == true,
                CanSmoke = CanSmokeCheckBox.IsChecked == true
            };



            // The region is a new description that carries only the chosen name as ReferenceName.
            // With no selection it is a blank description, so Region is never null here.
            if (this.RegionComboBox.SelectedIndex > -1)
            {
                string s = (String)this.RegionComboBox.SelectedValue;
                data.Region = new HexRegionDescription { ReferenceName = s };
            }
            else
            {
                data.Region = new HexRegionDescription();   
            }
            return data;
        }

        ///Determines the operation exectued by the AddStrikeButton
        private void AddStrikeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ArtDataCollection.Add(GetDataFromBoxes());
            // Refresh re-sorts the view so the new entry appears in PlanOnTurn order, not at the
            // end of the list.
            ArtDataSource.Refresh();
          
        }


        /// <summary>
        ///  Determines the operation exectued by the ReplaceStrikeButton
        /// </summary>
        private void ReplaceStrikeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.ArtDataListBox.SelectedIndex > -1)
            {
                // Replace removes the old entry and appends a new one, so the list keeps one entry
                // per strike. Clearing the selection afterwards stops the boxes from being
                // refilled by a stale item.
                this.ArtDataCollection.Remove((ArtilleryScenarioData)this.ArtDataListBox.SelectedValue);
                this.ArtDataCollection.Add(GetDataFromBoxes());
                this.ArtDataListBox.SelectedIndex = -1;
                ArtDataSource.Refresh();
            }
        }

        /// <summary>
        /// Determines the operation exectued by the RemoveStrikeButton
        /// </summary>
        private void RemoveStrikeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.ArtDataListBox.SelectedIndex > -1)
            {
                this.ArtDataCollection.Remove((ArtilleryScenarioData)this.ArtDataListBox.SelectedValue);
               
            }
        }

        /// <summary>
        /// Closes the window without saving the changes
        /// </summary>
        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The scenario is untouched here, so any adds, replaces and removes are dropped.
            Window.Close();
        }

        /// <summary>
        /// The confirm button saves the data in the artillery data collection to the scenario proper
        /// </summary>
       
        private void Confirm_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A new list is assigned rather than the old one being cleared, and it is filled in
            // the same order as the view's sort.
            this.Scenario.ArtilleryList = new List<ArtilleryScenarioData>();
            foreach (var a in ArtDataCollection.OrderBy(r => r.PlanOnTurn).ThenBy(r => r.PlayerName))
            {
                this.Scenario.ArtilleryList.Add(a);
            }
            Window.Close();

        }

        private void PlayerComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }
  
    }
}
