using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using Xunit;

namespace ZalteVan.Tests
{
	public class DataTests
	{
		private const BindingFlags Statics = BindingFlags.NonPublic | BindingFlags.Static;

		public DataTests()
		{
			// the game reads Data\... relative to the working directory, i.e. next to the game
			Environment.CurrentDirectory = Path.GetDirectoryName(typeof(PiecePrototype).Assembly.Location);
		}

		[Fact]
		public void ShippedUnitsPassTheUnitCheckAndReadIntoAGermanAndARussianSquad()
		{
			// PiecePrototype.LoadContent lists piece types with GetTypes, which fails on the game's WPF types under Mono,
			// so the test does its two steps: the hash check, then Piece.ReadXml for each unit folder.
			Assert.True((bool)typeof(PiecePrototype).GetMethod("VerifyUnitHashes", Statics).Invoke(null, null));
			var types = (List<Type>)typeof(PiecePrototype).GetField("_TypesOfPieces", Statics).GetValue(null);
			if (types.Count == 0)
				types.Add(typeof(CohSquad));

			var pieces = new DirectoryInfo(@"Data\Units\").GetDirectories().Select(dir =>
			{
				Piece p = Piece.NewPieceForPrototype(dir.Name);
				Piece.ReadXml(ref p, @"Data\Units\" + dir.Name);
				return (CohSquad)p;
			}).ToList();

			CohSquad german = Assert.Single(pieces, p => p.PlayerName == PlayerName.Germans);
			CohSquad russian = Assert.Single(pieces, p => p.PlayerName == PlayerName.Russians);
			Assert.Equal(TeamName.Allies, russian.TeamName);
			Assert.Equal("German Rifle Squad", german.UnitName);
			Assert.Equal(new[] { 7, 1, 2, 5, 5, 4, 3 }, new[] { german.StartingAPs, german.MoveCost, german.FireCost, german.Attack, german.Range, german.FrontDefense, german.FlankDefense });
			Assert.Equal(new[] { 4, 3 }, new[] { russian.Range, russian.FrontDefense });
		}
	}
}
