using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.AI.Scripts;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.ViewSpace.Decals;
using Microsoft.Xna.Framework;
using ZalteVan.ModelSpace.Map.TerrainStuff;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
	[Serializable]
	class CohMover : IPieceMover
	{
		protected readonly Piece ThisPiece;
		protected int BonusMovesLeft;
		protected bool AlwaysMovedAlongRoadThisAction;
		protected bool MakingBonusMove;
		protected readonly Dictionary<MapCoord, int> CostList = new Dictionary<MapCoord, int>();
		protected HexDir ShortTermProhibitedMotion;
		private CohPiece m_CohPiece;
		protected CohPiece CohPiece { get { return m_CohPiece ?? (m_CohPiece = ThisPiece as CohPiece); } }
		public static readonly Subject MoveSubject = new Subject();

		public CohMover()
		{
			CostList = new Dictionary<MapCoord, int>();
		}

		public CohMover(CohPiece thisPiece) : this()
		{
			ThisPiece = thisPiece;
			m_CohPiece = thisPiece;
		}

		public override bool IsMakingBonusMove()
		{
			return MakingBonusMove;
		}

		public override void InitMovesForTurn(Context context)
		{
			if (ThisPiece.ImmobilizedTurns > 0)
			{
				ThisPiece.ImmobilizedTurns = Math.Max(0, ThisPiece.ImmobilizedTurns - 1);
			}
			else
			{
				ThisPiece.MovedWithGroupMoveThisActivation = false;
			}

			CohPiece.CapBump = 0;
			if (OptionManager.Instance.RandomActionPoints)
			{
				CohPiece.APs = RandGen.Next(6) + RandGen.Next(6) + 2;
			}
			else if (OptionManager.Instance.RandomActionPointsWeighted)
			{
				var rolls = new List<int> { RandGen.Next(6) + 1, RandGen.Next(6) + 1, RandGen.Next(6) + 1 };
				rolls.Sort();
				rolls.RemoveAt(1);	
				CohPiece.APs = rolls.Sum();
			}
			else
			{
				CohPiece.APs = 7;
			}
			Player owner = context.GameScene.PlayerManager[ThisPiece.PlayerName];
			if (owner.IsComputer)
			{
				CohPiece.APs += OptionManager.Instance.DifficultyComputerExtraAPs;
			}
			BonusMovesLeft = CohPiece.Wheels;
			AlwaysMovedAlongRoadThisAction = true;
			MakingBonusMove = false;
			OnEndOfTurn();
		}

		/// <summary>
		/// Useful when starting from a different position in your move.
		/// </summary>
		public override void ResetBonusMoves()
		{
			BonusMovesLeft = CohPiece.Wheels;
			AlwaysMovedAlongRoadThisAction = true;
			MakingBonusMove = false;
		}

		public override bool BonusMovesPossibleAfterThisMove()
		{
			return (BonusMovesLeft > 1 || !MakingBonusMove && BonusMovesLeft == 1);
		}

		public override int BonusMovesRemaining()
		{
			return BonusMovesLeft;
		}

		public override void ProhibitShortTermMotion(Directions dir)
		{
			ShortTermProhibitedMotion.SetDir(dir);
		}

		public override void OnStartOfTurn()
		{
			ThisPiece.MovedUncautiously = false;
		}

		public override void OnEndOfTurn()
		{
			ShortTermProhibitedMotion.ClearAll();
		}

		public override void FinishBonusMoves()
		{
			BonusMovesLeft = 0;
			MakingBonusMove = false;
		}

		public override int GetAPs()
		{
			return CohPiece.APs;
		}

		public override bool IsDoneMoving()
		{
			return CohPiece.APs == 0;
		}

		public override bool IsStillMoving()
		{
			return CohPiece.APs > 0;
		}

		public override void EndMove()
		{
			CohPiece.APs = 0;
		}

		public override int GetStartingAPs()
		{
			return CohPiece.StartingAPs;
		}

		public override void SetAPs(int newAps)
		{
			if (newAps < 0) newAps = 0;
			CohPiece.APs = newAps;
		}

		/// <summary>
		/// Both changes the piece's APs and how much its CaP (APs cap) is bumped by.
		/// This is for when some in-game thing affects AP usage, but the player doesn't have any control over it.
		/// For instance lost Wheels.
		/// </summary>
		/// <param name="modf">Can be either positive or negative.</param>
		public override void ModfAPsAsExpense(int modf)
		{
			CohPiece.APs += modf;
			CohPiece.CapBump = (int)MathHelper.Max(0, CohPiece.CapBump + modf);
		}

		/// <summary>
		/// The normal kind of cap bump bonus from in-game actions that the player has control over.
		/// This just increases AP.
		/// </summary>
		/// <param name="bump"></param>
		public override void CapBumpToAps(int bump)
		{
			CohPiece.APs += bump;
			CohPiece.CapBump += bump;
		}

		/// <summary>
		/// This goes back and reduces AP by the total amount of CapBumps.
		/// Used when retreating, 'cause it doesn't seem right to get bumps from that.
		/// </summary>
		public override void LoseCapBump()
		{
			CohPiece.APs -= CohPiece.CapBump;
			CohPiece.CapBump = 0;
		}

		public override int GetAPCostToCrossAWall()
		{
			return 1;
		}

		protected bool DirectionProhibitionViolated(MapCoord from, MapCoord to)
		{
			Directions dirTo = HexDir.CalcDir(from, to);
			return ShortTermProhibitedMotion.HasDir(dirTo);
		}

		public override int GetBaseMoveCost()
		{
			return CohPiece != null ? CohPiece.MoveCost : 0;
		}

		public override int GetBaseMoveCostNotInfinite()
		{
			return CohPiece != null ? CohPiece.MoveCostNoInfinite : 0;
		}

		protected static bool IsAlongARoad(IHexMap map, MapCoord fromHex, MapCoord toHex)
		{
			// I could make these different for roads and paved roads.
			var dirTo = HexDir.CalcDir(fromHex, toHex);
			var road = map.GetRoad(fromHex);
			var pavedRoad = map.GetPavedRoad(fromHex);
			return road.HasDir(dirTo) || pavedRoad.HasDir(dirTo);
		}

		public override void MovePiece(IHexMap map, MapCoord fromHex, MapCoord toHex, Directions? toDir, Context context, Random rand, bool cautiously)
		{
			ThisPiece.SlideMe(map, context.GameScene.Terrain, context.GameScene.GameWorld.DecalManager, toHex, (int?)toDir);

			MoveSubject.Report(ThisPiece, "Move");
			var dirMoved = HexDir.CalcDir(fromHex, toHex);
			if (!IsAlongARoad(map, fromHex, toHex)) AlwaysMovedAlongRoadThisAction = false;

			// Prohibit them from moving back in the direction they came from, meaning that if an enemy is next to a piece but is
			// moving away, the enemy will get one free hex of movement and not trigger a reaction move.
			foreach (var x in context.PieceManager.GetEnemyPieces(ThisPiece.TeamName).Where(x => x.MapPos == toHex))
			{
				var enemyToMoverDir = HexDir.GetReverse(dirMoved);
				var clockwise = HexDir.Clockwise(enemyToMoverDir);
				var counterClockwise = HexDir.CounterClockwise(enemyToMoverDir);
				x.Mover.ProhibitShortTermMotion(enemyToMoverDir);
				x.Mover.ProhibitShortTermMotion(clockwise);
				x.Mover.ProhibitShortTermMotion(counterClockwise);
			}

			ThisPiece.MovedWithGroupMoveThisActivation = true;
			if (ThisPiece.HastyDefense) ThisPiece.HastyDefense = false;
			// Pop out of structures and stuff like that.
			ThisPiece.ExitEverything();
			
			// Get pieces that are being carried, and move them along.
			var carriedPieceList = ThisPiece.Carrier.GetCarryList();
			foreach (var piece in carriedPieceList)
			{
				MoveCarriedPiece(piece, map, fromHex, toHex, toDir, context, rand, cautiously);
			}

			// If the piece reveals enemies, do it here.
			ThisPiece.Hider.RevealEnemiesForThisPiece(context);

			// Now do any changes to the piece's state from the property.
			var prop = map.GetProp(toHex);
			if (prop != null)
			{
				foreach (var p in prop.ToIMapTilesAndOneProperty())
				{
					p.MapTile.WhenPieceEntersThis(ThisPiece, map, toHex, fromHex, context.GameTime, context, rand, p.OneProperty);
				}
			}

			// And do any state changing from the tile that this hex is made out of.
			var tile = map.GetTile(toHex);
			tile.WhenPieceEntersThis(ThisPiece, map, toHex, fromHex, context.GameTime, context, rand, null);

			if (CohPiece.GetDamage() != null && CohPiece.HiddenDamage)
			{
				if (CohPiece.GetDamage().MoveCost != 0 || CohPiece.GetDamage().Wheels != 0)
				{
					CohPiece.HiddenDamage = false;
					MoveSubject.Report(
						String.Format(Resources.CohMover_MovePiece__0__damage_is_revealed___1_, CohPiece.GetName(), CohPiece.GetDamage().Name));
				}
			}

			if (MakingBonusMove)
			{
				--BonusMovesLeft;
				if (BonusMovesLeft <= 0)
				{
					MakingBonusMove = false;
				}

				context.OrderMode.FinishBonusMove(context);
			}
			else
			{
				int pay;
				if (!GetMoveList().TryGetValue(toHex, out pay))
				{
					pay = CohConstants.InfiniteCost;
				}

				// There could be a situation where they are rally waiting (Costing 2 as a move onto clear) to move.
				if (pay == 1 && BonusMovesLeft > 0 && !MakingBonusMove)
				{
					MakingBonusMove = true;
				}

				context.OrderMode.PayCost(context, pay);
			}
			
			CalcMove(map, 1, cautiously);
			
			// Don't let them move back and forth forever.
			if (CostList.Keys.Count == 0)
			{
				BonusMovesLeft = 0;
				MakingBonusMove = false;
			}

			var nonHiddenDist = (int)ScriptBase.GetPieceDistToNonHiddenEnemy(ThisPiece, context.PieceManager);

			VoiceOnMove(context, cautiously, nonHiddenDist);

			InvokePieceMovedEvent(ThisPiece, fromHex);
		}

		private void VoiceOnMove(Context context, bool cautiously, int dist)
		{
			if (context.PlayerManager[ThisPiece.PlayerName].IsHumanAndLocal)
			{
				if (dist == 0)
				{
					MoveSubject.Voice(ThisPiece.PlayerName, "MoveCCWithEnemy");
				}
				else if (dist == 1)
				{
					MoveSubject.Voice(ThisPiece.PlayerName, "MoveAdjacentToEnemy");
				}
				else if (cautiously)
				{
					MoveSubject.Voice(ThisPiece.PlayerName, "MoveCautiously");
				}
			}
			else
			{
				var closestEnemy = ScriptBase.GetClosestEnemy(ThisPiece);

				if (closestEnemy != null)
				{
					if (dist == 0)
					{
						if (ThisPiece.Mover.GetTerrainMoveType() == TerrainMoveType.TankTerrain && closestEnemy.IsSquad)
						{
							MoveSubject.Voice(ThisPiece.PlayerName, "EnemyTanksMoveIntoCCWithInfantry");
						}
						else
						{
							MoveSubject.Voice(ThisPiece.PlayerName, "EnemyMoveCC");
						}
					}
					else if (dist == 1)
					{
						MoveSubject.Voice(ThisPiece.PlayerName, "EnemyMoveAdjacent");
					}
				}
			}
		}
		private void MoveCarriedPiece(Piece piece, IHexMap map, MapCoord fromHex, MapCoord toHex, Directions? toDir, Context context, Random rand, bool cautiously)
		{
			piece.SlideMe(map, context.GameScene.Terrain, context.GameScene.GameWorld.DecalManager, toHex, (int?)toDir);

			// There's no need to do hidden revealation checks here 'cause hidden pieces can't be carried by turreted ones.
			
			piece.MovedWithGroupMoveThisActivation = true;
			if (piece.HastyDefense) piece.HastyDefense = false;
			piece.ExitEverything();

			// Go down the chain of carried pieces, so that things don't get screwy for big ones with many layers.
			var carriedPieceList = piece.Carrier.GetCarryList();
			foreach (var pce in carriedPieceList)
			{
				MoveCarriedPiece(pce, map, fromHex, toHex, toDir, context, rand, cautiously);
			}

			// Now do any changes to the piece's state from the property.
			var prop = map.GetProp(toHex);
			if (prop != null)
			{
				foreach (var p in prop.ToIMapTilesAndOneProperty())
				{
					p.MapTile.WhenPieceEntersThis(piece, map, toHex, fromHex, context.GameTime, context, rand, p.OneProperty);
				}
			}

			// And do any state changing from the tile that this hex is made out of.
			var tile = map.GetTile(toHex);
			tile.WhenPieceEntersThis(piece, map, toHex, fromHex, context.GameTime, context, rand, null);

			var pieceT = piece as CohPiece;
			if (pieceT != null && pieceT.GetDamage() != null && pieceT.HiddenDamage)
			{
				if (pieceT.GetDamage().MoveCost != 0 || pieceT.GetDamage().Wheels != 0)
				{
					pieceT.HiddenDamage = false;
					MoveSubject.Report(String.Format(Resources.CohMover_MoveCarriedPiece__0__damage_is_revealed___1_, pieceT.GetName(), pieceT.GetDamage().Name));
				}
			}

			InvokePieceMovedEvent(piece, fromHex);
		}

		public override void Clear()
		{
			CostList.Clear();
		}

		public override void CalcMove(IHexMap map, int aPs, bool cautiously)
		{
			CalcMove(map, aPs, ThisPiece.MapPos, ThisPiece.Face, cautiously);
		}

		public override void CalcMove(IHexMap map, int aPs, MapCoord from, int facing, bool cautiously)
		{
			CostList.Clear();

			if (ThisPiece.Carrier.IsCarried()) return;  // They can't move themselves!

			var hex = from;
			for (var dir = Directions.n; (int)dir < 6; ++dir)
			{
				// This checks the next hex in all directions to see if they are clear or not.
				var hex2 = hex + HexDir.GetMapCoordForDir(dir);

				int cost = CalcMoveCost(map, hex, hex2, cautiously, false);

				// APs cost more to move backward
				int dirDiff = (facing - ((int) dir) + 6)%6;
				if (dirDiff < 5 && dirDiff > 1) ++cost;
				
				if (cost <= aPs)
				{
					CostList[hex2] = cost;
				}
			}
		}

		public override void CalcMoveForAStar(IHexMap map, int aPs, MapCoord from, int facing, bool cautiously)
		{
			CalcMove(map, aPs, from, facing, cautiously);
		}

		public override void CalcRxnMove(IHexMap map)
		{
			// This is a little wasteful from an efficiency standpoint.
			CostList.Clear();
			CalcMove(map, 12, false);
			foreach (var coord in CostList.Keys)
			{
				if (coord.Dist(ThisPiece.MapPos) > 1) CostList.Remove(coord);
			}
		}

		public override IDictionary<MapCoord, int> GetMoveList()
		{
			return CostList;
		}

		public override void HighlightMovementHexes(IHexMap map)
		{
			map.MoveSelection.Clear();
			foreach (var mc in CostList.Keys)
			{
				map.MoveSelection.Select(mc);
			}
		}

		public override int CalcMoveCost(IHexMap map, MapCoord fromHex, MapCoord toHex, bool cautiously, bool ignoreElevationChangeCostOfOne)
		{
			if (CohPiece == null) return 0;

			// Base cost
			int cost = CohPiece.MoveCost;

			// Cost to move INTO that terrain
			cost += map.GetTile(toHex).GetMoveCost(CohPiece);

			// Cost to cross walls
			var wall = map.GetWall(fromHex);
			var dirTo = HexDir.CalcDir(fromHex, toHex);
			if (wall.HasDir(dirTo)) cost += GetAPCostToCrossAWall();

			// If it's a road, this overrides all the movement costs above.
			var road = map.GetRoad(fromHex);
			var pavedRoad = map.GetPavedRoad(fromHex);
			bool overwriteCosts = road.HasDir(dirTo) || pavedRoad.HasDir(dirTo);
			if (overwriteCosts)
			{
				cost = 1;
			}

			if (CohPiece.Hider.Hidden)
			{
				if (map.GetTile(toHex).DoesProvideCoverForHiding()) cost += CohConstants.HidingCostToMoveIntoCover;
				else cost += CohConstants.HidingCostToMoveIntoOpen;
			}

			if (CohPiece.ImmobilizedTurns > 0 || map.GetIndexForCoord(toHex) == -1) return CohConstants.InfiniteCost;

			// Don't pay up hill if you're moving along a road.
			if (!overwriteCosts)
			{
				int diffOfElevation = AddMoveCostUphills(map, fromHex, toHex);
				if (ignoreElevationChangeCostOfOne || diffOfElevation != 1)
				{
					cost += diffOfElevation;
				}
			}

			return cost;
		}

		protected virtual int AddMoveCostUphills(IHexMap map, MapCoord fromHex, MapCoord toHex)
		{
			var upDiff = map.HeightStepDifference(toHex, fromHex);
			return upDiff > 0 ? upDiff : 0;
		}

		// Pivot, no check
		public override void PivotPiece(IHexMap map, Directions newFace)
		{
			ThisPiece.Face = (int)newFace;
			ThisPiece.MovedWithGroupMoveThisActivation = true;
			if (ThisPiece.HastyDefense) ThisPiece.HastyDefense = false;
			var carriedPieceList = ThisPiece.Carrier.GetCarryList();
			foreach (var piece in carriedPieceList)
			{
				piece.Mover.PivotPiece(map, newFace);
			}
		}

		public override TerrainMoveType GetTerrainMoveType()
		{
			return TerrainMoveType.InfantryTerrain;
		}

		public override Route GetSelectedRoute(MapCoord dest)
		{
			return null;
		}

		public override int GetNumberOfRoutesToDestination(MapCoord moveTo)
		{
			return 0;
		}

		public override void SelectNextRoute(MapCoord dest)
		{
		}

		// This method tries to put a unit into a bunker, gun pit or trench.
		public static bool TryToEnterStructures(Piece piece)
		{
			var itemsToTryToEnterStructure = new List<ICommand>
			{
				new EnterBunker_Command(piece, true, true), 
				new EnterGunPit_Command(piece, true, true), 
				new EnterTrench_Command(piece, true, true)
			};

			foreach (var x in itemsToTryToEnterStructure.Where(x => x.CanDo.Invoke()))
			{
				x.Execute();
				return true;
			}
			return false;
		}
	}
}
