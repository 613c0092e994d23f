/*
 * Saves and restores a scenario's starting setup: the live and dead piece lists, taken as copies,
 * and the scenario object itself. Restore fills both piece managers and hands back the saved
 * scenario through the ref parameter. A null dead list is treated as empty.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Scenarios;

namespace ZalteVan.Application.SaveGame
{
	/// <summary>
	/// This class is intended to record the changes that
	/// were made to the scenario start parameters. Namely, everything
	/// except the map.
	/// </summary>
	[Serializable]
	public class SaveScenarioData
	{
		private readonly List<Piece> Pieces;
		/// <summary>
		/// Not readonly because Restore replaces a null list with an empty one.
		/// </summary>
		private List<Piece> DeadPieces;
		private readonly Scenario Scenario;

		private SaveScenarioData()
		{
		}

		public SaveScenarioData(PieceManager pieceManager, PieceManager deadPieceManager, Scenario scenario)
		{
			Pieces = pieceManager.GetPieceListCopy();
			DeadPieces = deadPieceManager.GetPieceListCopy();
			Scenario = scenario;
		}

		public void Restore(ref PieceManager pieceManager, ref PieceManager deadPieceManager, ref Scenario scenario)
		{
			// Artillery entries without a Region are removed from the saved scenario before it is
			// handed back to the caller.
			Scenario.ArtilleryList.RemoveAll(x => x.Region == null);
			pieceManager.RestoreFrom(Pieces);
			if (DeadPieces == null)
			{
				DeadPieces = new List<Piece>();
			}
			deadPieceManager.RestoreFrom(DeadPieces);
			scenario = Scenario;
		}
	}
}
