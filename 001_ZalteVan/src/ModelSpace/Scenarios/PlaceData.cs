/*
 * Describes one placement entry in a scenario: player, map tile name, number and region.
 * Description builds a one-line summary. Validate shows a message box for each required field that
 * is missing.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;
using ZalteVan.DORVADEX.Validation;

namespace ZalteVan.ModelSpace.Scenarios
{
    [Serializable]
    public class PlaceData : IValidate
    {
        public PlayerName PlayerName;
        public String MapTileName = null;
        public int Number = 0;
        public HexRegionDescription Region = null;

        public String Description
        {
          get
          {
            // Fields appear in the order player, number, tile, and the region's ReferenceName in
            // parentheses. For example, Number 3 with no region ends in "3 <tile> (NULL)".
            return String.Format("{0} {1} {2} ({3})", this.PlayerName, this.Number, this.MapTileName, this.Region == null ? "NULL" : this.Region.ReferenceName);
          }
        }

        /// <summary>
        /// Does not throw or return a result, so loading goes on after the messages. Both checks
        /// run, so up to two boxes appear, and Number is not checked.
        /// </summary>
        public void Validate()
        {
          if (String.IsNullOrEmpty(MapTileName))
            MessageBox.Show(Resources.PlaceData_Validate_Scenario_xml_file_error___MapTileName__is_not_initialized_);

          if (Region == null)
            MessageBox.Show(Resources.PlaceData_Validate_Scenario_xml_file_error___Region__is_not_initialized_);
        }
    };
}
