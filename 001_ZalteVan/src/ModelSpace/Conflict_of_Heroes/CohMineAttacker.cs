/*
 * Resolves mine attacks on pieces: AttackLocation hits every piece whose position equals the
 * target hex, and AttackPieceWithMine hits a single piece. Both go through the private AttackPiece
 * and call RemoveMarkedPieces only after attacking. AttackPiece takes attack and defence from
 * GetAttackStats, rolls two six-sided dice and reports the roll and a voice cue. It then damages,
 * destroys or misses the target. The mine's name, general strength and strength against armour are
 * fixed at construction.
 */
using System;
using Microsoft.Xna.Framework;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;
using ZalteVan.Controllers.Reports;
using ZalteVan.Controllers;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    [Serializable()]
    class CohMineAttacker : CohAttacker
    {
        private readonly string MyName;
        private readonly int AttackStrength;
        private readonly int AttackStrengthVsArmor;

        public CohMineAttacker(string myName, int attackStrength, int attackStrengthVsArmor) : base(null)
        {
            MyName = myName;
            AttackStrength = attackStrength;
            AttackStrengthVsArmor = attackStrengthVsArmor;
        }

        public override void AttackLocation(GameTime gameTime, Context context, int apCost, MapCoord targetCoord, Random rand)
        {
            foreach (Piece piece in context.PieceManager)
            {
                if (MapCoord.AreEqual(piece.MapPos, targetCoord))
                {
                    AttackPiece(gameTime, context, piece, rand);
                }
            }
            // Removal is done once, after every piece on the hex has been attacked.
            context.PieceManager.RemoveMarkedPieces();
        }

        public void AttackPieceWithMine(GameTime gameTime, Context context, Piece targetPiece, Random rand)
        {
            AttackPiece(gameTime, context, targetPiece, rand);
            context.PieceManager.RemoveMarkedPieces();
        }

        private void AttackPiece(GameTime gameTime, Context context, Piece targetPiece, Random rand)
        {
            var targetCohPiece = targetPiece as CohPiece;
            // Targets that are not CohPiece are ignored: nothing is rolled or reported.
            if (targetCohPiece == null)
            {
                return;
            }
            bool frontal;
            int att, def;
            GetAttackStats(context, targetPiece, 0, out frontal, out att, out def, false);
            // Each Next(6) gives 0..5, so the sum plus 2 gives 2..12.
            int roll = rand.Next(6) + rand.Next(6) + 2;

            int modifiedRoll = roll + att;
            CombatSubject.Report(String.Format(Resources.CohMineAttacker_AttackPiece_Mine_Attack_roll___0_, modifiedRoll));
            CombatSubject.Voice(context.PlayerManager[targetCohPiece.PlayerName],"EncounterMine");
            // Worked example: att 3, def 8 and roll 7 give 10, a hit; a roll of 9 or more makes 12
            // or more, reaching def + 4 and destroying the piece outright.
            if (modifiedRoll >= def)
            {
                bool rangedOut = (modifiedRoll >= (def + 4));

                CohDamage damage;
                // Destruction also follows when GiveDamage returns true, or when the piece's Hp
                // drops to 0 or below.
                rangedOut |= GiveDamage(targetCohPiece, out damage);

                EmitterLibrary.GenericAttackHit(gameTime, targetCohPiece.MapPos);

                if (rangedOut || targetCohPiece.Hp() <= 0)
                {
                    CombatSubject.Report(String.Format(Resources.CohMineAttacker_AttackPiece__0__destroys__1__, MyName, targetCohPiece.GetName()),ReportColors.HitColor);
                    PerformCombatKill(context, null, targetCohPiece);
                }
                else
                {
                    CombatSubject.Report(String.Format(Resources.CohMineAttacker_AttackPiece__0__damages__1__,MyName,targetCohPiece.GetName()), ReportColors.HitColor);
                    HeadlineSubject.Report(String.Format(Resources.CohMineAttacker_AttackPiece__0__damages__1__, MyName, targetCohPiece.GetName()), ReportColors.HitColor);
                }
            }
            else
            {
                EmitterLibrary.GenericAttackMiss(gameTime, targetCohPiece.MapPos);
                CombatSubject.Report(String.Format(Resources.CohAttacker_AttackPiece__0__misses, MyName));
                HeadlineSubject.Report(String.Format(Resources.CohAttacker_AttackPiece__0__misses, MyName));
            }
        }

        public override void GetAttackStats(Context context, Piece targetPiece, int apCost, out bool frontal, out int att, out int def, bool considerFowForAttacker)
        {
           
            var targetCohPiece = targetPiece as CohPiece;
            // Targets that are not CohPiece get every output zeroed.
            if (targetCohPiece == null)
            {
                frontal = false;
                att = def = 0;
                return;
            }

            // frontal is always false and def is always the flank defence; apCost and
            // considerFowForAttacker are not used.
            frontal = false;

            // easier to destroy target if top is open
            bool safe = (targetCohPiece.OpenTop <= 0);
            // Armoured-flank targets get AttackStrengthVsArmor when OpenTop is 0 or less and
            // AttackStrength otherwise; every other target gets AttackStrength.
            if(targetCohPiece.FlankDefenseIsArmored > 0)
            {
                att = (safe) ? AttackStrengthVsArmor : AttackStrength;
                def = targetCohPiece.FlankDefense;
                return;
            }

            // all other cases use the normal attack strength
            att = AttackStrength;
            def = targetCohPiece.FlankDefense;
        }
    }
}
