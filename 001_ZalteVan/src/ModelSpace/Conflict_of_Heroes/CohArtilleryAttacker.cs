/*
 * Resolves an off-board artillery strike on one hex. Each piece standing there is attacked in turn
 * with its own two-dice roll against its flank defense plus terrain modifiers. A hit applies
 * damage and may kill the piece. Every outcome is reported to the combat log with the result and
 * defense, and also shown as floating text. Killed pieces are removed only after every piece in
 * the hex has been attacked.
 */
using System;
using ZalteVan.Controllers;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ViewSpace.GUI;
using ZalteVan.Controllers.Reports;
namespace ZalteVan.ModelSpace.Conflict_of_Heroes {
	[Serializable]
	class CohArtilleryAttacker :  CohAttacker {
		private string MyName;
		private PlayerName MyPlayerName;
		private int AttackStrength;
		private int AttackStrengthVsArmor;
		/// <summary>
		/// Passes a null piece to the base; the stored name and player are used instead for kill
		/// credit and reports.
		/// </summary>
		public CohArtilleryAttacker( string myName, int attackStrength, int attackStrengthVsArmor, PlayerName myPlayerName ) :
		  base( (CohPiece)null ) {
			MyName = myName;
			MyPlayerName = myPlayerName;
			AttackStrength = attackStrength;
			AttackStrengthVsArmor = attackStrengthVsArmor;
		}

		public override void AttackLocation( GameTime gameTime, Context context, int apCost, MapCoord targetCoord, Random rand ) {
			int attackNo = 0;
			foreach( Piece p in context.PieceManager ) {
				if( MapCoord.AreEqual( p.MapPos, targetCoord )) {
					AttackPiece( gameTime, context, p, rand, attackNo );
					// attackNo raises each later piece's floating text by 30 more pixels, so
					// labels for stacked pieces do not overlap.
					attackNo++;
				}
			}
			context.PieceManager.RemoveMarkedPieces();
		}
		private void AttackPiece( GameTime gameTime, Context context, Piece targetPiece, Random rand, int attackNo ) {
			CohPiece cohPiece = targetPiece as CohPiece;
			if( cohPiece == null ) {
				return;
			}
			bool frontal;
			int att, def;
			GetAttackStats( context, targetPiece, 0, out frontal, out att, out def, false );
			int die1 = rand.Next( 6 );
			int die2 = rand.Next( 6 );
			// Each Next(6) gives 0..5, so adding 2 makes a 2..12 total. Example: rolls 2 and 3
			// give 7, and with att 5 the result is 12. That hits def 10, and it destroys outright
			// only at def 8 or less, since that needs result ≥ def + 4.
			int die = die1 + die2 + 2;
			int finalResult = die + att;
			string odds = string.Format( "({0} / {1})", finalResult, def );

			if( context.PlayerManager[cohPiece.PlayerName].IsHumanAndLocal ) {
				CombatSubject.Voice( cohPiece.PlayerName, "EnemyArtilleryStrike" );
			}

			if( finalResult >= def ) {
				bool unitIsActuallyDestroyed = finalResult >= def + 4;
				CohDamage finalDamage;
				bool destroyed = GiveDamage(cohPiece, out finalDamage);
				if( destroyed ) {
					unitIsActuallyDestroyed = true;
					CombatSubject.Report( string.Format( Properties.Resources.CohAttacker_AttackPiece__0__is_destroyed____Vehicle_or_Foot_Destroyed__damage_, cohPiece.GetName() ) );
				}
				EmitterLibrary.GenericAttackHit( gameTime, cohPiece.MapPos );
				cohPiece.Hider.Unhide();
				// The piece dies if the result beat defense by 4 or more, if GiveDamage reported
				// destruction, or if its hit points are zero or less.
				if( unitIsActuallyDestroyed || cohPiece.Hp() <= 0 ) {
					CohAttacker.PerformCombatKill( context, null, MyName, MyPlayerName, cohPiece );
					CombatSubject.Report( string.Format( Properties.Resources.CohArtilleryAttacker_AttackPiece__0__is_destroyed_by__1___, cohPiece.GetName(), MyName )+odds, ReportColors.HitColor );
					FlyingTextManager.AddFloatFade( gameTime, string.Format( Properties.Resources.CohArtilleryAttacker_AttackPiece__0__Destroyed_, cohPiece.GetName() ), Color.Red, cohPiece, new Vector2( 0, -30 * attackNo ), die1, die2 );
				}
				else {
					CombatSubject.Report( string.Format( Properties.Resources.CohArtilleryAttacker_AttackPiece__0__is_damaged_by__1__, cohPiece.GetName(), MyName )+odds, ReportColors.HitColor );
					FlyingTextManager.AddFloatFade( gameTime, string.Format( Properties.Resources.CohArtilleryAttacker_AttackPiece__0__Damaged_, cohPiece.GetName() ), Color.Red, cohPiece, new Vector2( 0, -30 * attackNo ), die1, die2 );
				}
			}
			else {
				EmitterLibrary.GenericAttackMiss( gameTime, cohPiece.MapPos );
				CombatSubject.Report( string.Format( Properties.Resources.CohArtilleryAttacker_AttackPiece__0__is_unaffected_by__1__, cohPiece.GetName(), MyName )+odds );
				FlyingTextManager.AddFloatFade( gameTime, string.Format( Properties.Resources.CohArtilleryAttacker_AttackPiece__0__Unharmed, cohPiece.GetName() ), Color.White, cohPiece, new Vector2( 0, -30 * attackNo ), die1, die2 );
			}
		}
		public override void GetAttackStats( Context context, Piece targetPiece, int apCost, 
													out bool frontal, out int att, out int def, bool considerFowForAttacker ) {
			CohPiece cohPiece = targetPiece as CohPiece;
			if( cohPiece == null ) {
				frontal = false;
				att = def = 0;
				return;
			}
			// Artillery always uses flank defense and never counts as frontal. Against an armored
			// flank it uses the vs-armor strength unless the piece is open-topped.
			frontal = false;
			bool openTop = cohPiece.OpenTop > 0;
			if( cohPiece.FlankDefenseIsArmored > 0 ) {
				att = openTop ? AttackStrength :AttackStrengthVsArmor;
				def = cohPiece.FlankDefense;
			}
			else {
				att = AttackStrength;
				def = cohPiece.FlankDefense;
			}

			// Modifiers from every tile at the target hex are summed into the defense.
			foreach( IMapTile tile in context.HexMap.GetIMapTiles(cohPiece.MapPos )) {
				int defenseModf = tile.DefenseModfVsArtillery( context.HexMap, targetPiece );
				def += defenseModf;
			}

		}
	}
}
