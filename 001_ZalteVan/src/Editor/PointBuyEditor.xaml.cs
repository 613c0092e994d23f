/*
 * Lets the user set each side's point budget and per-unit purchase limits for a point-buy
 * scenario. The constructor makes sure both players have data and a limit entry for every piece
 * they own, then puts those same PieceAndLimit objects into one collection shown through a view
 * sorted by description. Limit edits in the list therefore change the scenario's own entries
 * directly, and only the two point totals are copied back when the dialog closes.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Scenarios;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Graphics.Color;

namespace ZalteVan.Editor
{
	/// <summary>
	/// Interaction logic for PointBuyEditor.xaml
	/// </summary>
	public partial class PointBuyEditor
	{
		private readonly Window Window;
		private readonly ScenarioPointBuyData Scenario;

		/// <summary>
		/// Holds the scenario's own PieceAndLimit instances, not copies, so the bulk buttons and
		/// the list's text boxes write straight into the scenario.
		/// </summary>
		private readonly ObservableCollection<PieceAndLimit> BuyCollection;
		private readonly ICollectionView ItemsSource;

		public PointBuyEditor(Window window, ScenarioPointBuyData scenario)
		{
			Window= window;
			Scenario = scenario;

			InitializeComponent();

			// Both players must be present.
			Scenario.InitPlayerIfNecessary(PlayerName.Germans);
			Scenario.InitPlayerIfNecessary(PlayerName.Russians);

			// If no units yet then create them.
			StockUnitList(PlayerName.Germans);
			StockUnitList(PlayerName.Russians);

			GermanPointsTextBox.Text = Convert.ToString(Scenario.DataForPlayer(PlayerName.Germans).PointsToSpend);
			RussianPointsTextBox.Text = Convert.ToString(Scenario.DataForPlayer(PlayerName.Russians).PointsToSpend);

			BuyCollection = new ObservableCollection<PieceAndLimit>();
			foreach(PointBuyPlayerData play in Scenario.PlayerDataList)
			{
				foreach(PieceAndLimit limit in play.LimitList)
				{
					if(string.IsNullOrEmpty(limit.Description))
					{
						PiecePrototype.GetListOfMasterNames();
						Piece p = PiecePrototype.GetPieceWithoutModel(limit.MasterName);
						// Uses the same "player master" format as StockUnitList, e.g. a German
						// piece "Rifle" becomes "Germans Rifle".
						limit.Description = string.Format("{0} {1}", p.PlayerName, limit.MasterName);
					}
					BuyCollection.Add(limit);
				}
			}

			ItemsSource = CollectionViewSource.GetDefaultView(BuyCollection);
			// Every description starts with the player name, so sorting by it groups each side's
			// units together.
			ItemsSource.SortDescriptions.Add(new SortDescription("Description", ListSortDirection.Ascending));

			BuyList.ItemsSource = ItemsSource;
		}

		/// <summary>
		/// Adds a zero-limit entry for each master piece owned by this player that has no entry
		/// yet, matched by MasterName, so repeat calls add nothing; a player without data is
		/// skipped.
		/// </summary>
		private void StockUnitList(PlayerName player)
		{
			PointBuyPlayerData data = Scenario.DataForPlayer(player);
			if (data == null) return;
			List<string> masterList = PiecePrototype.GetListOfMasterNames();
			foreach (string p in masterList)
			{
				Piece piece = PiecePrototype.GetPieceWithoutModel(p);
				if (piece.PlayerName != player) continue;
				
				List<PieceAndLimit> data1 = data.LimitList;
				if (data1.Any(x => x.MasterName == p)) continue;

				data.LimitList.Add(new PieceAndLimit(p, 0, string.Format("{0} {1}", player, p)));
			}
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			// Both totals are parsed before either is written; empty or non-numeric text leaves
			// the dialog open with nothing changed.
			int germanPoints, russianPoints;
			if (!int.TryParse(GermanPointsTextBox.Text, out germanPoints) ||
				!int.TryParse(RussianPointsTextBox.Text, out russianPoints)) return;
			Scenario.DataForPlayer(PlayerName.Germans).PointsToSpend =
				germanPoints;
			Scenario.DataForPlayer(PlayerName.Russians).PointsToSpend =
				russianPoints;
			Window.Close();
		}

		private void CloseAndCancelButton_Click(object sender, RoutedEventArgs e)
		{
			Window.Close();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{

		}

		private void ZeroButton_Click(object sender, RoutedEventArgs e)
		{
			foreach (PieceAndLimit limit in BuyCollection)
			{
				limit.Limit = 0;
			}
			// Refresh rebuilds the view so the text boxes show the new Limit values.
			ItemsSource.Refresh();
		}

		private void FiveButton_Click(object sender, RoutedEventArgs e)
		{
			foreach (PieceAndLimit limit in BuyCollection)
			{
				limit.Limit = 5;
			}
			ItemsSource.Refresh();
		}
	}
}
