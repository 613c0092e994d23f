/*
 * Resolves ranged and close combat for one game piece: finding legal target hexes, computing
 * attack and defense values with every modifier, rolling 2d6, applying damage and kills, and
 * reporting results. FindTargets fills a direct and an indirect target set from the shared
 * line-of-sight builder, and IsTarget, IsIndirectTargetOnly and MarkTargetsOnMap read those sets,
 * so it must run first. AttackLocation attacks each eligible piece in a hex through AttackPiece,
 * which takes its numbers from GetAttackStats and its dice from MakeAttackRoll, and applies
 * results through GiveDamage and PerformCombatKill. Outcomes leave through two static report
 * subjects, the PieceAttackingHandler event, controller attack sequences and floating text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using ZalteVan.Application;

using ZalteVan.ModelSpace.AI;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.GamePreferences;
using ZalteVan.ModelSpace.History;
using ZalteVan.ModelSpace.Info;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Replay;
using ZalteVan.ViewSpace.GUI;

using ZalteVan.Controllers;
using ZalteVan.Controllers.Reports;
using ZalteVan.DORVADEX.StringStuff;
using Microsoft.Xna.Framework.Graphics;
using NetworkGame;
using ZalteVan.DORVADEX.RandomNumbers;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes {
	[Serializable]
	class CohAttacker : IPieceAttacker {
		#region DieCameraFormStuff
		/// <summary>
		/// Holds the most recent dice-camera dialog; MakeAttackRoll replaces it on each camera roll
		/// and reads RollResult from it after the dialog closes.
		/// </summary>
		private static DiceForm _DiceForm;
		#endregion
		/// <summary>
		/// Receives the detailed combat log lines (rolls, modifiers, destroyed tiles, revealed
		/// damage), while HeadlineSubject below gets only short hit, miss, damaged and destroyed
		/// messages.
		/// </summary>
		[NonSerialized]
		public static Subject CombatSubject = new Subject();
		[NonSerialized]
		public static Subject HeadlineSubject = new Subject();

		/// <summary>
		/// Raised once per attacked piece, and once with a null target when an attacked hex yields
		/// no piece.
		/// </summary>
		public delegate void PieceAttacking(GameTime gameTime, Piece attacker, Piece target, MapCoord targetCoord);
		public static event PieceAttacking PieceAttackingHandler;

		/// <summary>
		/// Custom numeric format with positive;negative;zero sections: 3 prints "+3", -2 prints
		/// "-2" and 0 prints "+0".
		/// </summary>
		private const string SignFormat = "+#;-#;+0";
		/// <summary>
		/// Direct-fire target hexes from the last FindTargets; only the keys matter, and every
		/// stored value is 1.
		/// </summary>
		private readonly Dictionary<MapCoord, int> TargetList;
		/// <summary>
		/// Hexes reachable only by indirect fire through spotters; a hex may also be present in
		/// TargetList.
		/// </summary>
		private readonly Dictionary<MapCoord, int> IndirectTargetList;
		/// <summary>
		/// Scratch set of hexes the piece itself can see, used to choose spotter hexes during
		/// indirect-fire target search.
		/// </summary>
		private Dictionary<MapCoord, bool> IndirectVisibleDict;
		private readonly CohPiece ThisPiece;

		/// <summary>
		/// Deserialization does not run the constructor, so this gives IndirectVisibleDict an empty
		/// instance before the stored fields are filled in.
		/// </summary>
		[System.Runtime.Serialization.OnDeserializing]
		private void SetSerializedDefaults(System.Runtime.Serialization.StreamingContext sc) {
			IndirectVisibleDict = new Dictionary<MapCoord, bool>();
		}


		/// <summary>
		/// The parameterless constructor only creates the three collections; ThisPiece stays null,
		/// and the attack methods assume it has been set through the other constructor.
		/// </summary>
		public CohAttacker() {
			TargetList = new Dictionary<MapCoord, int>();
			IndirectTargetList = new Dictionary<MapCoord, int>();
			IndirectVisibleDict = new Dictionary<MapCoord, bool>();
		}
		
		public CohAttacker(CohPiece thisPiece)
			: this() {
			ThisPiece = thisPiece;
		}
		
		#region IPieceAttacker
		
		/// <summary>
		/// Rating for comparing pieces: averaged attack, times 3, times the number of fire actions
		/// that fit in 12 points, plus averaged defense with armor bonuses. Example: Attack 6 and
		/// AttackVsArmor 4 give 5; armored front 5 (+3) and armored flank 2 (+2) give (8+4)/2 = 6;
		/// FireCost 3 gives 4 shots; result 5*3*4+6 = 66.
		/// </summary>
		public override double CalcPower() {
			double Att = (ThisPiece.Attack + ThisPiece.AttackVsArmor) / 2;
			double Def = (ThisPiece.FrontDefense + (ThisPiece.FrontDefenseIsArmored != 0 ? 3 : 0) + 
                    ThisPiece.FlankDefense + (ThisPiece.FlankDefenseIsArmored != 0 ? 2 : 0)) / 2;
			double FireQty = 12.0 / ThisPiece.FireCost;
			double val = Att * 3 * FireQty + Def;
			return val;
		}

		/// <summary>
		/// Same terms as CalcPower but offense divided by defense; with the example numbers above,
		/// 5*4/6 is about 3.33.
		/// </summary>
		public override double CalcPowerToDefenseRatio() {
			double Att = (ThisPiece.Attack + ThisPiece.AttackVsArmor) / 2;
			double Def = (ThisPiece.FrontDefense + (ThisPiece.FrontDefenseIsArmored != 0 ? 3 : 0) +
							ThisPiece.FlankDefense + (ThisPiece.FlankDefenseIsArmored != 0 ? 2 : 0)) / 2;
			double FireQty = 12.0 / ThisPiece.FireCost;
			double val = Att * FireQty / Def;
			return val;
		}

		/// <summary>
		/// Rebuilds both target sets from scratch. Maximum range is twice Range (Range 4 reaches 8
		/// hexes); in close combat both limits drop to 0 so only the piece's own hex can qualify.
		/// The shared LineOfSight holds the visibility results this method reads back.
		/// </summary>
		public override void FindTargets(Context context) {
			int maxRange = ThisPiece.Range * 2;
			int minRange = ThisPiece.MinRange;
			if(IsInCloseCombat(ThisPiece, context)) {
				maxRange = 0;
				minRange = 0;
			}
			TargetList.Clear();
			IndirectTargetList.Clear();
			// Clears fire hexes left in the shared line-of-sight object by any earlier search, so
			// stale hexes are not read as targets below.
			context.GameScene.LineOfSight.ClearFire();
			if(IsInCloseCombat(ThisPiece, context)) {
				// In close combat only the piece's own hex is made visible, so the loop at the end
				// can add nothing but that hex.
				context.GameScene.LineOfSight.SeeOnly(ThisPiece.MapPos, false, true, false);
			} else if(ThisPiece.IndirectFireCost > 0 && ThisPiece.IndirectFireCost<CohConstants.InfiniteCost) {
				context.GameScene.LineOfSight.Build(context, ThisPiece.MapPos, ThisPiece.Attacker);
				// IndirectVisibleDict is refilled here with the hexes the firing piece sees, which
				// limits spotter hexes to those in its own sight.
				IndirectVisibleDict.Clear();
				context.GameScene.LineOfSight.BuildList(IndirectVisibleDict, context, ThisPiece.MapPos, null);
				#region see from spotter along line of sight
				// Scans the bounding square of the spotter range, keeping only hexes within that
				// true hex distance that the piece sees and that hold no enemy piece, and builds
				// line of sight from each kept hex; IndirectFireHexes, read after this loop, is
				// where that sight shows up as fire hexes.
				for(int spotX = (int) ThisPiece.MapPos.U - CohConstants.MortarSpotterRange; spotX <= ThisPiece.MapPos.U + CohConstants.MortarSpotterRange; spotX++) {
					for(int spotY = (int)ThisPiece.MapPos.V - CohConstants.MortarSpotterRange; spotY <= ThisPiece.MapPos.V + CohConstants.MortarSpotterRange; spotY++) {
						MapCoord spotter = new MapCoord(spotX, spotY);
						if(MapCoord.Dist(spotter, ThisPiece.MapPos) <= CohConstants.MortarSpotterRange && IndirectVisibleDict.ContainsKey(spotter)) {
							if(!context.PieceManager.GetEnemyPieces(ThisPiece.TeamName).Any(x => x.MapPos == spotter)) {
								context.GameScene.LineOfSight.Build(context, spotter, ThisPiece.Attacker, false, true);
							}
						}
					}
				}
				#endregion
				// Indirect candidates still pass the arc and range checks, so a spotted hex beyond
				// twice Range is not added.
				foreach(MapCoord g in context.GameScene.LineOfSight.IndirectFireHexes.Keys) {
					float dist = MapCoord.Dist(ThisPiece.MapPos, g);
					if(CanTargetIgnoringLOS(g) && IsValidDistance(minRange, (int) dist, maxRange)) {
						IndirectTargetList[g] = 1;
					}
				}
			} else {
				context.GameScene.LineOfSight.Build(context, ThisPiece.MapPos, ThisPiece.Attacker);
			}

			// Runs in every branch, so pieces with indirect fire also gain direct targets from
			// their own line of sight.
			foreach(MapCoord g in context.GameScene.LineOfSight.FireHexes.Keys) {
				float dist = MapCoord.Dist(ThisPiece.MapPos, g);
				if(CanTargetIgnoringLOS(g) && IsValidDistance(minRange, (int) dist, maxRange)) {
					TargetList[g] = 1;
				}
			}
		}

		/// <summary>
		/// Distance 0 always passes, so a piece may fire into its own hex regardless of MinRange.
		/// Example with min 2 and max 8: dist 0 true, dist 1 false, dist 5 true, dist 9 false.
		/// </summary>
		private bool IsValidDistance(int minRange, int dist, int maxRange) {
			return (dist == 0 ||
					 (dist >= minRange &&
                     dist <= maxRange));
		}

		/// <summary>
		/// A piece counts as in close combat whenever any enemy piece shares its hex.
		/// </summary>
		public static bool IsInCloseCombat(Piece piece, Context context) {
			return(context.PieceManager.GetEnemyPieces(piece.TeamName).Any(x => x.MapPos == piece.MapPos));
		}

		/// <summary>
		/// Counts enemy pieces that would be hit on a roll of toHitRollThreshold or less needed,
		/// with the attack currently affordable. def - att is the 2d6 roll needed to hit; with
		/// threshold 7, a target with def 12 and att 5 (needs 7) is counted if
		/// AttackLocation_Command.CanDo allows it. apCost 0 and no description are passed to
		/// GetAttackStats.
		/// </summary>
		public override int CountTargets(Context context, int toHitRollThreshold) {
			IEnumerable<Piece> l = context.PieceManager.GetEnemyPieces(ThisPiece.TeamName);
			int count = 0;
			foreach (Piece piece in l) {
				bool front;
				int att;
				int def;
				GetAttackStats(context, piece, 0, out front, out att, out def, false);
				if (def - att <= toHitRollThreshold) {
					ICommand c = new AttackLocation_Command(ThisPiece, piece.MapPos);
					if (c.CanDo()) {
						count++;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Same count as CountTargets, but legality is checked through the command variant that
		/// ignores action point cost.
		/// </summary>
		public override int CountTargetsIgnoreCost(Context context, int toHitRollThreshold) {
			IEnumerable<Piece> l = context.PieceManager.GetEnemyPieces(ThisPiece.TeamName);
			int count = 0;
			foreach(Piece piece in l) {
				bool front;
				int att;
				int def;
				GetAttackStats(context, piece, 0, out front, out att, out def, false);
				if(def - att <= toHitRollThreshold) {
					ICommand c = new AttackLocationIgnoreCost_Command(ThisPiece, piece.MapPos);
					if(c.CanDo()) {
						count++;
					}
				}
			}
			return count;
		}

		public override int ShortRange() {
			return ThisPiece.Range;
		}

		/// <summary>
		/// Uses the same long-range limit as FindTargets, twice Range; IsInShortRange below uses
		/// Range itself, the distance beyond which GetAttackStats adds the long-range defense
		/// penalty.
		/// </summary>
		public override bool IsInRange(MapCoord target) {
			float dist = MapCoord.Dist(target, ThisPiece.MapPos);
			return dist <= ThisPiece.Range * 2;
		}

		public override bool IsInShortRange(MapCoord target) {
			float dist = MapCoord.Dist(target, ThisPiece.MapPos);
			return dist <= ThisPiece.Range;
		}

		/// <summary>
		/// The piece's own hex is always allowed; otherwise a piece with a turret may fire in any
		/// direction and one without needs the hex in its forward arc. Line of sight and distance
		/// are checked elsewhere.
		/// </summary>
		public override bool CanTargetIgnoringLOS(MapCoord c) {
			return (c == ThisPiece.MapPos ||
				(CanFireOutsideOfForwardArc() ||
				 IsInForwardArc(c)));
		}

		public override bool CanFireOutsideOfForwardArc() {
			return(ThisPiece.Turret > 0);
		}

		public override bool IsInForwardArc(MapCoord c) {
			return ThisPiece.InForwardArc(c);
		}

		public override bool IsTarget(MapCoord c) {
			int dummy;
			return TargetList.TryGetValue(c, out dummy) || IndirectTargetList.TryGetValue (c, out dummy);
		}

		/// <summary>
		/// True for a hex reachable only through indirect fire, that is present in the indirect set
		/// but not in the direct set.
		/// </summary>
		public override bool IsIndirectTargetOnly(MapCoord c) {
			int dummy;
			return (!TargetList.TryGetValue(c, out dummy) && IndirectTargetList.TryGetValue(c, out dummy));
		}

		/// <summary>
		/// A hex present in both sets is selected in both map selections.
		/// </summary>
		public override void MarkTargetsOnMap(IHexMap map) {
			foreach(MapCoord c in TargetList.Keys) {
				map.TargetSelection.Select(c);
			}
			foreach(MapCoord c in IndirectTargetList.Keys) {
				map.IndirectFireSelection.Select(c);
			}
		}

		/// <summary>
		/// Empties the stored target sets only; the map highlights are cleared separately by
		/// ClearTargetsOnMap.
		/// </summary>
		public override void ClearTargets() {
			TargetList.Clear();
			IndirectTargetList.Clear();
		}

		public override void ClearTargetsOnMap(IHexMap map) {
			map.TargetSelection.Clear();
			map.IndirectFireSelection.Clear();
		}

        /// <summary>
        /// Attacks a hex. There might not be a piece there if the attacker sucked,
        /// or an enemy might have moved into a different hex since you decided to fire.
        /// Also, there might be small arms fire against a good tile.
        /// Also, there might be multiple units at that location.
        /// </summary>
        public override void AttackLocation(GameTime gameTime, Context context, int apCost, MapCoord targetCoord, Random rand) {
			// When firing into its own hex the piece must not hit itself or friends, so only
			// enemies there are attacked; otherwise every piece in the target hex is attacked,
			// friend or foe.
			bool firingOnOurself = ThisPiece.MapPos == targetCoord;
			// Counts pieces attacked; each count is passed as attackNo to stack floating roll
			// texts 30 pixels apart, and 0 afterwards means the hex yielded no piece.
			int tiebreaker = 0;

			foreach(Piece targetPiece in context.PieceManager)
			{
				if(MapCoord.AreEqual(targetPiece.MapPos, targetCoord) &&
				   (!firingOnOurself || Info.Info.AreEnemies(context, ThisPiece, targetPiece))) {
						AttackPiece (gameTime,
						             context,
						             apCost,
						             targetPiece,
						             rand,
						             tiebreaker);
					tiebreaker++;
				}
			}
			// Kills during the loop only mark pieces, and removal happens here after enumerating
			// PieceManager has finished.
			context.PieceManager.RemoveMarkedPieces();

			// With no piece found a roll is still made and reported, so an empty hex reads like an
			// attack that revealed nothing.
			if(tiebreaker == 0) {
				int roll;
                int roll1;
                int roll2;
                roll = MakeAttackRoll(context.GameScene.ZalteVan, rand, context.PlayerManager[ThisPiece.PlayerName], out roll1, out roll2);

				string report = string.Format(Properties.Resources.CohAttacker_AttackLocation__0__does_not_reveal_any_units___1__
				                              , ThisPiece.GetName()
				                              , roll);
				CombatSubject.Report(report);
				context.GameScene.Controller.AddAttackSequence(ThisPiece, null, targetCoord, CohController.HitResult.Miss, new Vector2(0f, 0f), null);
				if(PieceAttackingHandler != null) {
					PieceAttackingHandler(gameTime, ThisPiece, null, targetCoord);
				}
			}

			// Map properties in the hex are attacked after any pieces, whether or not a piece was
			// present.
			AttackProperties(targetCoord, context, rand);
		}

		/// <summary>
		/// Each tile of the hex's property gets its own 2d6 roll added to both the armored and
		/// unarmored attack values; a tile is destroyed if either sum beats the matching defense. A
		/// defense of -1 means that attack type cannot destroy the tile. Example: Attack 4 plus
		/// roll 8 is 12, beating an unarmored defense of 11.
		/// </summary>
		private void AttackProperties(MapCoord targetCoord, Context context, Random rand)
        {
			var p = context.HexMap.GetProp(targetCoord);
			if(p == null) {
				return;
			}

			foreach(var tile in p.ToIMapTiles()) {
				int attackVsUnarmored;
				int attackVsArmored;
				int defenseVsUnarmored;
				int defenseVsArmored;

				tile.GetTileDefenseValues(out defenseVsUnarmored, out defenseVsArmored);
				GetAttackStatsVsStructure(out attackVsUnarmored, out attackVsArmored);
				int roll;
				int roll1; int roll2;

				roll = Random2D6(rand, out roll1, out roll2);
				attackVsUnarmored += roll;
				attackVsArmored += roll;

				if((defenseVsUnarmored > -1 && attackVsUnarmored > defenseVsUnarmored) 
					|| (defenseVsArmored > -1 && attackVsArmored > defenseVsArmored)) {
					tile.ClearProperty(context.HexMap, targetCoord);

					CombatSubject.Report(string.Format(Properties.Resources.CohAttacker_AttackProperties_Attack_by__0__destroys__1__
						, ThisPiece.GetName(), tile.GetName()), ReportColors.HitColor);
				}
			}
		}
		
		/// <summary>
		///  Makes a 2d6 roll, using the Dice Camera when it is enabled for a human player.
		/// </summary>
		private static int MakeAttackRoll(global::ZalteVan.Application.ZalteVan game, Random rand, Player player, out int roll1, out int roll2) {
			// The dice camera is used only when the preference is on, the rolling player is human
			// and no network game is active; every other case uses the random generator.
			if (PreferenceManager.Instance.AreUsingDiceCamera && player.IsHuman && !NetworkFacade.Game.IsActiveGame) {
				try {
					// Game updates stay suspended while the modal dialog is open and are resumed
					// on both the success and failure paths.
					game.SuspendUpdate = true;
					_DiceForm = new DiceForm{TopMost=true};
				    _DiceForm.ShowDialog();
					// Camera rolls give no individual die values, so the floating roll text
					// receives 0 for both dice.
					roll1 = 0;
					roll2 = 0;
					game.SuspendUpdate = false;
					return _DiceForm.RollResult;
				}
				catch(Exception) {
					CombatSubject.Report(Properties.Resources.CohAttacker_MakeAttackRoll_Dice_Camera_failed_to_initialize_);
					game.SuspendUpdate = false;
					// Any exception from showing the dialog falls back to a random roll, after
					// reporting that the camera failed.
					return Random2D6(rand, out roll1, out roll2);
				}
			} else {
				return Random2D6(rand, out roll1, out roll2);
			}
		}

		/// <summary>
		///  Return a Random result from Roll2D6 like a pair of dice
		/// </summary>
		private static int Random2D6(Random rand, out int roll1, out int roll2) {
			// Next(6) yields 0 to 5, so each die is 1 to 6 and the sum ranges from 2 to 12.
			roll1 = rand.Next(6) + 1;
			roll2 = rand.Next(6) + 1;
			return roll1 + roll2;
		}

		private void AttackPiece(GameTime gameTime,
								 Context context,
                                 int apCost,
                                 Piece targetPiece,
                                 Random rand,
                                 int attackNo
                                )
		{
			CohPiece attacker = ThisPiece;
			CohPiece defender = targetPiece as CohPiece;
			// Non-CohPiece targets are skipped silently, with no report, event or attack sequence.
			if(attacker == null || defender == null) {
				return;
			}

			bool front;
			int att;
			int def;
            string modfDescription = "";

			GetAttackStats(context, targetPiece, apCost, out front, out att, out def, ref modfDescription, false);

			// Firing always reveals the attacker, whatever the outcome.
			attacker.Hider.Unhide();

			// Computer players may spend command points as extra attack when the roll needed (def
			// - att) is 6 to 9. Two independent passes each may add 1, so diff 7 gives 0, 1 or 2
			// bonus at 25%, 50% and 25%. The bonus is spent only if Caps covers all of it.
			if(context.GameScene.PlayerManager[ThisPiece.PlayerName].IsComputer) {
				int diff = def - att;
				int bonus = 0;
				if(diff == 6 && RandGen.Next(100) < 25) bonus++;
				if(diff == 7 && RandGen.Next(100) < 50) bonus++;
				if(diff == 8 && RandGen.Next(100) < 25) bonus++;
				if(diff == 9 && RandGen.Next(100) < 25) bonus++;
                //Second pass makes the computer more likely to use CAPs
                if (diff == 6 && RandGen.Next(100) < 25) bonus++;
                if (diff == 7 && RandGen.Next(100) < 50) bonus++;
                if (diff == 8 && RandGen.Next(100) < 25) bonus++;
                if (diff == 9 && RandGen.Next(100) < 25) bonus++;

				if(context.Caps >= bonus && bonus > 0) {
					att += bonus;
					context.Caps -= bonus;
					modfDescription += string.Format(Properties.Resources.CohAttacker_AttackPiece___0__CAP_Bonus__, bonus);
				}
			}
			int roll; int roll1; int roll2;
			roll = MakeAttackRoll(context.GameScene.ZalteVan, rand, context.PlayerManager[attacker.PlayerName], out roll1, out roll2);
			int adjustedRoll = roll + att;
			// GetAttackStats already added NextRollBonus to att above, so it is reset here so it
			// applies to one roll only.
			context.NextRollBonus = 0;

			string report = "";
            // Hit when roll plus attack reaches defense: roll 7 with att 5 gives 12, which hits
            // def 12 and misses def 13.
            if (adjustedRoll >= def)
            {
                defender.Hider.Unhide();
                report = string.Format(adjustedRoll != roll ? Properties.Resources.CohAttacker_AttackPiece__0__rolls__4__modified_by__2__and_hits__1__whose_defense_is__3__ : Properties.Resources.CohAttacker_AttackPiece__0__rolls__4__and_hits__1__whose_defense_is__3__
                                            , attacker.GetName(), defender.GetName(), adjustedRoll - roll, def, roll);
            }
			else if(defender.Hider.Hidden) {
				if(attackNo == 0) {
					report = string.Format(Properties.Resources.CohAttacker_AttackLocation__0__does_not_reveal_any_units___1__
					                       , attacker.GetName()
					                       , roll);
				}
			} else {
				report = string.Format(adjustedRoll != roll ? Properties.Resources.CohAttacker_AttackPiece__0__rolls__4__modified_by__2__and_misses__1__whose_defense_is__3__ : Properties.Resources.CohAttacker_AttackPiece__0__rolls__4__and_misses__1__whose_defense_is__3__
				                       , attacker.GetName(), defender.GetName(), adjustedRoll - roll, def, roll);
			}
			// The modifier list is shown only for a visible defender, since terms like terrain or
			// carrier defense would disclose it.
			if(!defender.Hider.Hidden) { //keep hidden property hidden!
				report += "   (";
				report += modfDescription;
				report += ")";
			}
			CombatSubject.Report(report, adjustedRoll >= def ? ReportColors.HitColor : ReportColors.Standard);

			// Damage cards stay hidden until they matter in this exchange: the defender's is
			// revealed only if it changes a defense value, the attacker's only if it changes
			// attack or range.
			if(!defender.Hider.Hidden) {
				if(defender.GetDamage() != null) { //Report hidden property
					if(defender.HiddenDamage) {
						if(defender.GetDamage().FlankDefense != 0 ||
							defender.GetDamage().FlankDefenseIsArmored != 0 ||
							defender.GetDamage().FrontDefense != 0 ||
							defender.GetDamage().FrontDefenseIsArmored != 0) {

						 	defender.HiddenDamage = false;
						 	CombatSubject.Report(string.Format(Properties.Resources.CohAttacker_AttackPiece__0__damage_is_revealed___1_
						 	                                   , defender.GetName(), defender.GetDamage().Name));
						}
					}
				}

				if(attacker.GetDamage() != null) { //Report attacker hidden property
					if(attacker.HiddenDamage) {
						if(attacker.GetDamage().Attack != 0 ||
							attacker.GetDamage().AttackVsArmor != 0 ||
						   attacker.GetDamage().Range != 0 ||
						   attacker.GetDamage().MinRange != 0) {

						 	attacker.HiddenDamage = false;
							CombatSubject.Report(string.Format(Properties.Resources.CohAttacker_AttackPiece__0__damage_is_revealed___1_
						 	                                   , attacker.GetName(), attacker.GetDamage().Name));
						}
					}
				}
			}

            FlyingTextManager.AddFloatFade(gameTime, string.Format(Properties.Resources.CohAttacker_AttackPiece_Roll___0_, roll),
                                                        Color.White, attacker, 
                                                        new Vector2(0f, -30f * attackNo),
                                                        roll1, roll2);

            // A hit draws a damage card, which can destroy on its own; a hit beating defense by 4
            // or more also destroys, so def 10 needs an adjusted 14.
            if (adjustedRoll >= def)
            {
                bool instaKill = adjustedRoll >= def + 4;
                CohDamage d;

                if (GiveDamage(defender, out d)) {
                    instaKill = true;
                    CombatSubject.Report(string.Format(Properties.Resources.CohAttacker_AttackPiece__0__is_destroyed____Vehicle_or_Foot_Destroyed__damage_, defender.GetName()));
                }

                // Damage that leaves the defender with no hit points also counts as destroyed.
                bool killed = instaKill || defender.Hp() <= 0;

                context.GameScene.Controller.AddAttackSequence(attacker, defender, defender.MapPos,
                                                               killed ? CohController.HitResult.Destroy : CohController.HitResult.Hit,
                                                               new Vector2(0f, -30f * attackNo), d.Name);
                defender.Hider.Unhide();
                if (killed) {
                    PerformCombatKill(context, attacker, defender);
                } else {
                    HeadlineSubject.Report(string.Format(Properties.Resources.CohAttacker_AttackPiece__0__is_damaged, defender.GetName()));
                }
			} else if(!defender.Hider.Hidden) {
				context.GameScene.Controller.AddAttackSequence(attacker, defender, defender.MapPos, CohController.HitResult.Miss,
				                                               new Vector2(0f, -30f * attackNo), null);
				HeadlineSubject.Report(string.Format(Properties.Resources.CohAttacker_AttackPiece__0__misses, attacker.GetName()));
			}

			// Raised after every attacked piece, hit or miss, hidden or not.
			if(PieceAttackingHandler != null) {
				PieceAttackingHandler(gameTime, attacker, defender, defender.MapPos);
			}
		}

        protected void PerformCombatKill(Context context, CohPiece attacker, CohPiece defender)
        {
            PerformCombatKill(context, attacker, null, null, defender);
        }

        /// <summary>
        /// Records a kill and takes the piece off the board. attackerName and attackingPlayer are
        /// used only when attacker is null, for kill statistics after the attacker has left play;
        /// if both attacker and attackingPlayer are null no statistic is added.
        /// </summary>
        protected static void PerformCombatKill(Context context, CohPiece attacker, string attackerName, PlayerName? attackingPlayer
                                                               , CohPiece defender)
        {
            // Marks the defender's script entry as killed and stores the current turn number as
            // its lifetime.
            ScriptListForPiece scriptPiece = context.GameScene.PieceScriptManager[defender.UnitName];
			if (scriptPiece != null)
			{
				scriptPiece.WasKilled = true;
				scriptPiece.TurnsLived = context.TurnNumber;
			}
			// The kill is credited to the command-point manager of the player who lost the piece,
			// and the score to that player's enemy team.
			context.GetPlayerContext(defender.PlayerName).CohCapsManager.AddKill();
			context.GameScene.Scenario.CohPlayerScores.ScoreKill(context.GameScene.Scenario.VictoryData
				, context.GameScene.PlayerManager[defender.PlayerName].EnemyTeamName, defender.GetName());
			if (attacker == null) {//The attacker has already been removed
                if (attackingPlayer != null)
                {
                    CombatStats.Instance.AddKill((PlayerName)attackingPlayer, attackerName
                        , defender.PlayerName, defender.GetName(), null);
                }
            } else {
                CombatStats.Instance.AddKill(attacker.PlayerName, attacker.UnitName
                    , defender.PlayerName, defender.GetName(), attacker.MasterName);
			}
			// The piece is only marked here; the caller removes marked pieces, as AttackLocation
			// does after its loop.
			context.PieceManager.MarkForRemoval(defender);

			// Destroyed vehicles leave a dead piece on the map unless 2D counters are in use.
			if (defender.IsVehicle && !OptionManager.Instance.IsUsing2DCounters()) {
				context.GameScene.DeadPieceManager.AddPiece(defender, defender.MapPos);
			}
            new CreateDeathScorch_Command(context.GameScene.GameWorld.PersistentDecals,
			                                      context.GameScene.GameWorld.BillboardManagerManager, defender,
			                                      context.GameScene, defender.MapPos).Execute();
			HeadlineSubject.Report(string.Format(Properties.Resources.CohAttacker_PerformCombatKill__0__is_destroyed_
                                           , defender.GetName()));
            ReplayManager.Instance.AddState(context.PieceManager
							                        , string.Format(Properties.Resources.CohAttacker_PerformCombatKill__0__is_destroyed_, StringExtenders.StripUnderscores(defender.UnitName))
													, new List<MapCoord>(){ defender.MapPos });
		}

		/// <summary>
		/// Draws one random damage card from the vehicle or foot list matching the defender, adds
		/// it to the defender and returns whether that card destroys instantly. A null defender
		/// gets no card and returns false with a null card.
		/// </summary>
		public static bool GiveDamage(CohPiece defender, out CohDamage cohDamage)
		{
			if(defender == null) {
				cohDamage = null;
				return false;
			}

			Random r = RandGen.GetRandom();
			CohDamageLibrary cohDamageLibrary = CohDamageLibrary.UniqueInstance;

			CohDamage d;
			if(defender.IsVehicle) {
				d = cohDamageLibrary.VehicleList[r.Next(cohDamageLibrary.VehicleList.Count)];
			} else {
				d = cohDamageLibrary.FootList[r.Next(cohDamageLibrary.FootList.Count)];
			}

			defender.AddDamage(d);
			cohDamage = d;

			return d.InstantKill;
		}

		/// <summary>
		/// Convenience overload with no modifier text: a null description makes every description
		/// append below skip. Its last argument is passed through as the hidden-damage flag.
		/// </summary>
		public override void GetAttackStats(Context context, Piece targetPiece, int apCost, out bool frontal, out int att, out int def, bool considerFowForAttacker) {
			string modfDescription = null;
			GetAttackStats(context, targetPiece, apCost, out frontal, out att, out def, ref modfDescription, considerFowForAttacker);
		}

		/// <summary>
		/// Builds att and def in a fixed order: facing and armor choice, group attack,
		/// command-point bonus, carrier, distance, terrain, hasty defense, vehicle cover, reckless
		/// movement, height, smoke. The caller's roll plus att must reach def to hit.
		/// </summary>
		public override void GetAttackStats(Context context, Piece targetPiece, int apCost, out bool frontal, out int att, out int def, ref string modfDescription, bool useDefenderHiddenDamage) {
			CohPiece attacker = ThisPiece;
			CohPiece defender = targetPiece as CohPiece;
			if(attacker == null || defender == null) {
				frontal = false;
				att = def = 0;
				return;
			}
			// Ignoring damage is allowed only while the defender's damage is still hidden;
			// otherwise actual defense values are used.
			if(!defender.HiddenDamage) {
				useDefenderHiddenDamage = false;
			}
			int dist = (int) MapCoord.Dist(attacker.MapPos, defender.MapPos);

			// Frontal means the attacker is in the defender's forward arc; same-hex attacks and
			// mortar fire always count as flank attacks.
			frontal = defender.InForwardArc(attacker.MapPos);
			if(dist == 0) frontal = false;

			if(attacker.IsMortar) frontal = false;

			// Indirect fire, or a non-vehicle attacking in the same hex, against an open-top
			// defender uses the plain Attack value even when the defender's facing is armored.
			bool mortar = ((attacker.IndirectFireCost > 0 || !attacker.IsVehicle && dist == 0) && defender.OpenTop > 0);
			bool actuallyArmored = false;
			if(frontal) {
				if(defender.FrontDefenseIsArmored > 0) {
					att = mortar ? attacker.Attack : attacker.AttackVsArmor;
					def = useDefenderHiddenDamage ? defender.FrontDefenseIgnoringDamage : defender.FrontDefense;
					if(modfDescription != null)
						modfDescription += Properties.Resources.CohAttacker_GetAttackStats_Front_attack_vs_armor__;
					actuallyArmored = true;
				} else {
					att = attacker.Attack;
					def = useDefenderHiddenDamage ? defender.FrontDefenseIgnoringDamage : defender.FrontDefense;
					if(modfDescription != null)
						modfDescription += Properties.Resources.CohAttacker_GetAttackStats_Front_attack_vs_non_armored__;
				}
			} else {
				if(defender.FlankDefenseIsArmored > 0) {
					att = mortar ? attacker.Attack : attacker.AttackVsArmor;
					def = useDefenderHiddenDamage ? defender.FlankDefenseIgnoringDamage : defender.FlankDefense;
					if(modfDescription != null)
						modfDescription += Properties.Resources.CohAttacker_GetAttackStats_Flank_attack_vs_armored__;
					actuallyArmored = true;
				} else {
					att = attacker.Attack;
					def = useDefenderHiddenDamage ? defender.FlankDefenseIgnoringDamage : defender.FlankDefense;
					if(modfDescription != null)
						modfDescription += Properties.Resources.CohAttacker_GetAttackStats_Flank_attack_vs_non_armored__;
				}
			}
			// Each other active piece adds +1 if it has no attack-reducing damage, did not
			// group-move this activation, sees the defender, has it in short range and is within 1
			// hex of this attacker; the cost check uses this attacker's apCost. Two such pieces
			// give +2.
			int grpAttCount = 0;
            foreach (CohPiece p in context.ActivePieces)
            {
                if(p != this.ThisPiece)
                {
                    if (p.SumDamage(x => x.Attack) == 0)
                    {
                        if (p.SumDamage(x => x.AttackVsArmor) == 0)
                        {
                            if(!p.MovedWithGroupMoveThisActivation) 
                            { 
                                if(context.OrderMode.CanPayCost(ThisPiece, context, apCost) &&
								   context.GameScene.LineOfSight.CanSee(context, p.MapPos, defender.MapPos) &&
								   p.Attacker.IsInShortRange(defender.MapPos) &&
								   MapCoord.Dist(p.MapPos, ThisPiece.MapPos) <= 1) {
									grpAttCount++;
								}
                            }
                        }
                    }
                }
            }
            if (grpAttCount > 0) 
            {
                att = att + grpAttCount;
                if (modfDescription != null)
                    modfDescription += string.Format(Properties.Resources.CohAttacker_GetAttackStats__0__Group_Attack__, grpAttCount.ToString(SignFormat));
            }

            if (context.NextRollBonus > 0)
            {
                att = att + context.NextRollBonus;
                if (modfDescription != null)
					modfDescription += string.Format(Properties.Resources.CohAttacker_GetAttackStats__0__CAP_Bonus__, context.NextRollBonus.ToString(SignFormat));
            }
            
            // Defense changes by the carrier's modifier only when the container is itself a piece;
            // the description shows it negated, as a change to the attacker's odds.
            Piece c = defender.Carrier.GetContainer();
			if(c != null) {
				if(c is CohPiece) { //otherwise it's just a trestle or unloaded rowboat.
					CohPiece d = (CohPiece) c;
					int CarryBonus = d.CarriedFootDefenseModifier;
					def += CarryBonus;
					if(modfDescription != null) {
						modfDescription += string.Format(Properties.Resources.CohAttacker_GetAttackStats__0__Loaded_Defense__, -CarryBonus);
					}
				}
			}

			// Adjacent targets give +3 attack; same-hex targets use the close-combat modifier
			// matching whether armored defense was chosen above.
			if(dist == 1) {
				att += 3;
				if(modfDescription != null)
					modfDescription += Properties.Resources.CohAttacker_GetAttackStats__3_Close_Range__;
			} else if(dist == 0) {
				int modfCC=0;
					modfCC = actuallyArmored ? attacker.CCModfVsArmor : attacker.CCModf;
				att += modfCC;
				if(modfDescription != null)
					modfDescription += string.Format(Properties.Resources.CohAttacker_GetAttackStats__0__Close_Combat__,
                                                     modfCC.ToString(SignFormat));
			}


			// Penalties stack with Range 4: dist 5 to 8 adds 2 to defense, dist 9 or more adds 2 +
			// 24 = 26, which makes a hit practically impossible.
			if(dist > attacker.Range) {
				def += 2;
				if(modfDescription != null)
					modfDescription += string.Format(Properties.Resources.CohAttacker_GetAttackStats__0__Long_Range__, -2);
			}
			if(dist > attacker.Range * 2) {
				def += 24;
				if(modfDescription != null)
					modfDescription += string.Format(Properties.Resources.CohAttacker_GetAttackStats__0__Out_of_Range__, -24);
			}

			// Terrain is summed over every tile in the defender's hex; only a positive total is
			// described.
			int terrainModf = GetTotalDefenseModf(context.HexMap,targetPiece, attacker, defender);
			def += terrainModf;
			if(terrainModf > 0 && modfDescription != null) {
				modfDescription += string.Format(Properties.Resources.CohAttacker_GetAttackStats__0__Terrain_Modifier__, (-terrainModf).ToString(SignFormat));
			}

			if(defender.HastyDefense) {
				def++;
				if(modfDescription != null)
					modfDescription += string.Format(Properties.Resources.CohAttacker_GetAttackStats__0__Hasty_Defense__, -1);
			}

			int vehicleBonus = 0;

			if(defender.IsSquad && !defender.Carrier.IsCarried())
			{
				foreach(Piece p in context.PieceManager.GetPiecesOnTeam(defender.TeamName))
				{
					if(p.IsVehicle && (p.MapPos == defender.MapPos))
					{
						// A squad not being carried that shares its hex with a friendly vehicle
						// gets +1 defense: vehicleBonus is -1 and subtracting it adds 1.
						vehicleBonus = - 1;
						def -= vehicleBonus;
						
						if(modfDescription != null) modfDescription += string.Format(Properties.Resources.CohAttacker_GetAttackStats__0__Vehicle_Cover__, vehicleBonus.ToString(SignFormat));
						
						break;
					}
				}
			}

			// The +1 for moving uncautiously requires the rule option, no positive terrain
			// modifier, no carrier and no vehicle cover.
			if(targetPiece.MovedUncautiously && context.GameScene.OptionManager.CautiousMovementRule && terrainModf <= 0 && !targetPiece.Carrier.IsCarried() && vehicleBonus == 0) {
				att++;
				if(modfDescription != null)
					modfDescription += Properties.Resources.CohAttacker_GetAttackStats__1_Moved_Recklessly__;
			}

			int heightDifference = 0;
			{
				// Any height step difference counts as one: higher ground (positive) gives +1
				// attack, lower ground gives +1 defense, whatever the size of the step.
				int height = context.HexMap.HeightStepDifference(ThisPiece.MapPos, targetPiece.MapPos);
				if (height > 0) heightDifference = 1;
				if (height < 0) heightDifference = -1;
				if(heightDifference < 0)
					def += -heightDifference;
				else
					att += heightDifference;
				if(heightDifference != 0 && modfDescription != null)
						modfDescription += string.Format(Properties.Resources.CohAttacker_GetAttackStats__0__Height__, heightDifference.ToString(SignFormat));
			}

			{
				// Smoke in hexes strictly between the two pieces counts 1 per Smoke1 and 2 per
				// Smoke2; a total of 2 or more blocks the shot with -99 attack. Otherwise the
				// defense rises by all endpoint smoke (weighted the same way) plus intervening
				// Smoke1: one Smoke1 between and one Smoke2 on the defender hex give def +3.
				List<MapCoord> hexList =  context.GameScene.LineOfSight.GetCombatAlongModifiersBetweenCoordinates(context, attacker.MapPos, defender.MapPos);
				int smoke1total = 0;
				int smoke1total2 = 0;
				int smoke2total = 0;
				int smoke2total2 = 0;

				foreach(MapCoord hex in hexList) {
					if(hex == defender.MapPos || hex == attacker.MapPos) {
						smoke1total2 += context.HexMap.GetPropNumber(hex,HexProperty.Types.Smoke1);
						smoke2total2 += context.HexMap.GetPropNumber(hex,HexProperty.Types.Smoke2);
					} else {
						smoke1total += context.HexMap.GetPropNumber(hex,HexProperty.Types.Smoke1);
						smoke2total += context.HexMap.GetPropNumber(hex,HexProperty.Types.Smoke2);
					}
				}
				if(smoke1total + 2*smoke2total >= 2) {
					att += -99;
					if(modfDescription != null) {
						modfDescription += Properties.Resources.CohAttacker_GetAttackStats_SMOKE_CAUSES_ATTACK_TO_FAIL__;
						return;
					}
				} else {
					int smokeModf = -(smoke1total2 + 2*smoke2total2 + smoke1total);
					if(smokeModf != 0) {
						def -= smokeModf;
						if(modfDescription != null)
							modfDescription += string.Format(Properties.Resources.CohAttacker_GetAttackStats__0__Smoke_Along_Path__, smokeModf.ToString(SignFormat));
					}
				}
			}
		}

		/// <summary>
		/// Structures are attacked with the raw attack values only, without any of the
		/// piece-versus-piece modifiers.
		/// </summary>
		private void GetAttackStatsVsStructure(out int attackVsUnarmored, out int attackVsArmored) {
			CohPiece attacker = ThisPiece;
			attackVsArmored = attacker.AttackVsArmor ;
			attackVsUnarmored = attacker.Attack;
		}

		public static int GetTotalDefenseModf(IHexMap map, MapCoord here) {
			return map.GetIMapTiles(here).Sum(t => t.DefenseModf(map));
		}

		/// <summary>
		/// Sums each tile's modifier in the defender's hex, letting tiles account for who attacks
		/// and who is attacked; the overload above sums without that information.
		/// </summary>
		public static int GetTotalDefenseModf(IHexMap map, Piece targetPiece, Piece attacker, Piece defender) {
			return map.GetIMapTiles(defender.MapPos).Sum(t => t.DefenseModf(map, attacker, targetPiece));
		}

		public override int GetAttackCost() {
			return ThisPiece.FireCost;
		}

		/// <summary>
		/// The hex ends with Smoke2 and no Smoke1.
		/// </summary>
		public override void SmokeLocation(GameTime gameTime, Context context, MapCoord coord, Random rand) {
			context.HexMap.SetProp(coord, HexProperty.Types.Smoke2);
			context.HexMap.ClearProp(coord, HexProperty.Types.Smoke1);
		}

		/// <summary>
		/// Only pieces whose flank defense is unarmored are vulnerable to artillery.
		/// </summary>
		public override bool IsVulnerableToArtillery() {
			return ThisPiece.FlankDefenseIsArmored == 0;
		}
		#endregion
	}
}
