/*
 * Builds a fixed lookup from each ScriptId to one preconfigured AI script object, and hands that
 * same object back to any caller that asks for the id. A static constructor fills the dictionary
 * once, before GetScript is first used. Each entry sets the script's Priority and Category as it
 * is created, so how a behaviour is ranked and grouped is decided here rather than inside the
 * script classes. Since there is one instance per id, every piece that runs a given id shares that
 * object.
 */
using System.Collections.Generic;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public static class ScriptTable
    {
        /// <summary>
        /// Holds one IScript per registered id. It is filled only by the static constructor and is
        /// read-only after that, since no other code in the class writes to it.
        /// </summary>
        private static readonly Dictionary<ScriptId, IScript> ScriptDict;

        /// <summary>
        /// Runs once, before the first use of GetScript. Entries are stored through the indexer
        /// rather than Add, so assigning an id a second time replaces the earlier script instead of
        /// throwing. If any script constructor throws, the class fails to initialise and every
        /// later GetScript call fails too.
        /// </summary>
        static ScriptTable()
        {
            ScriptDict = new Dictionary<ScriptId, IScript>();

            // Cover scripts are Move actions. The wounded-defensive variant is ranked higher, at
            // 60 against 50.
            ScriptDict[ScriptId.AggressiveCover] = new AggressiveCover_Script { Priority = 50, Category = ActionCategory.Move };
            ScriptDict[ScriptId.DefensiveCoverIfWounded] = new DefensiveCoverIfWounded_Script { Priority = 60, Category = ActionCategory.Move };

            // The same Rally_Script class is registered under two ids. They are separate instances
            // whose only difference is Priority, 100 here and 30 for LowPriorityRally.
            ScriptDict[ScriptId.Rally] = new Rally_Script { Priority = 100, Category = ActionCategory.Rally };
            ScriptDict[ScriptId.LowPriorityRally] = new Rally_Script { Priority = 30, Category = ActionCategory.Rally };

            // The odds-capped fire variants, from 10 down to 5, all share priority 100 and the
            // Fire category. They are told apart only by their class.
            ScriptDict[ScriptId.FireAtBestOddsNoMoreThan10] = new FireAtBestOddsNoMoreThan10_Script { Priority = 100, Category = ActionCategory.Fire };
            ScriptDict[ScriptId.FireAtBestOddsNoMoreThan9] = new FireAtBestOddsNoMoreThan9_Script { Priority = 100, Category = ActionCategory.Fire };
            ScriptDict[ScriptId.FireAtBestOddsNoMoreThan8] = new FireAtBestOddsNoMoreThan8_Script { Priority = 100, Category = ActionCategory.Fire };
            ScriptDict[ScriptId.FireAtBestOddsNoMoreThan7] = new FireAtBestOddsNoMoreThan7_Script { Priority = 100, Category = ActionCategory.Fire };
            ScriptDict[ScriptId.FireAtBestOddsNoMoreThan6] = new FireAtBestOddsNoMoreThan6_Script { Priority = 100, Category = ActionCategory.Fire };
            ScriptDict[ScriptId.FireAtBestOddsNoMoreThan5] = new FireAtBestOddsNoMoreThan5_Script { Priority = 100, Category = ActionCategory.Fire };

            // The basic approach scripts all sit at priority 40 in the Move category.
            ScriptDict[ScriptId.MoveTowardNearestEnemy] = new MoveTowardNearestEnemy_Script { Priority = 40, Category = ActionCategory.Move };
            ScriptDict[ScriptId.MoveTowardNearestEnemyThroughFriendlies_Script] = new MoveTowardNearestEnemyThroughFriendlies_Script { Priority = 40, Category = ActionCategory.Move };
            ScriptDict[ScriptId.MoveTowardNearestEnemyArmor] = new MoveTowardNearestEnemyArmor_Script { Priority = 40, Category = ActionCategory.Move };
            ScriptDict[ScriptId.MoveTowardNearestEnemyGun] = new MoveTowardNearestEnemyGun_Script { Priority = 40, Category = ActionCategory.Move };
            ScriptDict[ScriptId.MoveTowardNearestEnemyInfantry] = new MoveTowardNearestEnemyInfantry_Script { Priority = 40, Category = ActionCategory.Move };
            ScriptDict[ScriptId.RushTowardNearestEnemy] = new RushTowardNearestEnemy_Script { Priority = 40, Category = ActionCategory.Move };

            // The RallyIfNeed variants, from 10 down to 6, match the plain Rally entry at priority
            // 100.
            ScriptDict[ScriptId.RallyIfNeed10] = new RallyIfNeed10_Script { Priority = 100, Category = ActionCategory.Rally };
            ScriptDict[ScriptId.RallyIfNeed9] = new RallyIfNeed9_Script { Priority = 100, Category = ActionCategory.Rally };
            ScriptDict[ScriptId.RallyIfNeed8] = new RallyIfNeed8_Script { Priority = 100, Category = ActionCategory.Rally };
            ScriptDict[ScriptId.RallyIfNeed7] = new RallyIfNeed7_Script { Priority = 100, Category = ActionCategory.Rally };
            ScriptDict[ScriptId.RallyIfNeed6] = new RallyIfNeed6_Script { Priority = 100, Category = ActionCategory.Rally };

            ScriptDict[ScriptId.MoveTowardUnoccupiedDefensiveStructure] = new MoveTowardUnoccupiedDefensiveStructure_Script { Priority = 40, Category = ActionCategory.Move };
            ScriptDict[ScriptId.EnterStructureHere] = new EnterStructureHere_Script { Priority = 40, Category = ActionCategory.Move };

            // The victory-hex scripts use the Victory category. Claiming our own unclaimed hexes
            // is ranked 80, above the enemy, contested and farthest-hex variants at 40 or 30.
            ScriptDict[ScriptId.MoveTowardClosestUnclaimedOurVictoryHex] = new MoveTowardClosestUnclaimedOurVictoryHex_Script { Priority = 80, Category = ActionCategory.Victory };
            ScriptDict[ScriptId.MoveTowardClosestUnclaimedOurVictoryHexIfSeeNoEnemies] = new MoveTowardClosestUnclaimedOurVictoryHexIfSeeNoEnemies_Script { Priority = 80, Category = ActionCategory.Victory };
            ScriptDict[ScriptId.MoveTowardClosestEnemyVictoryHex] = new MoveTowardClosestEnemyVictoryHex_Script { Priority = 40, Category = ActionCategory.Victory };
            ScriptDict[ScriptId.RushTowardClosestEnemyVictoryHex] = new RushTowardClosestEnemyVictoryHex_Script { Priority = 40, Category = ActionCategory.Victory };
            ScriptDict[ScriptId.MoveTowardClosestEnemyVictoryHexIfSeeNoEnemies] = new MoveTowardClosestEnemyVictoryHexIfSeeNoEnemies_Script { Priority = 40, Category = ActionCategory.Victory };
            ScriptDict[ScriptId.MoveTowardClosestContestedVictoryHex] = new MoveTowardClosestContestedVictoryHex_Script { Priority = 40, Category = ActionCategory.Victory };
            ScriptDict[ScriptId.MoveTowardFarthestUnclaimedOurVictoryHex] = new MoveTowardFarthestUnclaimedOurVictoryHex_Script { Priority = 30, Category = ActionCategory.Victory };

            ScriptDict[ScriptId.MoveToNearestUnoccHigherTerrain] = new MoveToNearestUnoccHigherTerrain_Script { Priority = 40, Category = ActionCategory.Move };
            ScriptDict[ScriptId.MoveToUnoccHexWithGreatestSight] = new MoveToUnoccHexWithGreatestSight_Script { Priority = 40, Category = ActionCategory.Move };
            ScriptDict[ScriptId.MoveToClosestHexWithin5ThatCanOnlyBeSeenByOneEnemy] = new MoveToClosestHexWithin5ThatCanOnlyBeSeenByOneEnemy_Script { Priority = 40, Category = ActionCategory.Move };

            ScriptDict[ScriptId.SupportMovedUnit] = new SupportMovedUnit_Script { Priority = 40, Category = ActionCategory.Move };
            ScriptDict[ScriptId.SupportMovedUnitMovingToCoveredHex] = new SupportMovedUnitMovingToCoveredHex_Script { Priority = 40, Category = ActionCategory.Move };
            ScriptDict[ScriptId.SupportMovedUnitIfNotDamaged] = new SupportMovedUnitIfNotDamaged_Script { Priority = 40, Category = ActionCategory.Move };
            ScriptDict[ScriptId.SupportMovedInfantry] = new SupportMovedInfantry_Script { Priority = 40, Category = ActionCategory.Move };
            ScriptDict[ScriptId.SupportMovedVehicle] = new SupportMovedVehicle_Script { Priority = 40, Category = ActionCategory.Move };
            ScriptDict[ScriptId.SupportMovedGun] = new SupportMovedGun_Script { Priority = 40, Category = ActionCategory.Move };
            // Unlike the other support scripts at 40, the IfNotDamaged variants for infantry,
            // vehicles and guns are ranked 50.
            ScriptDict[ScriptId.SupportMovedInfantryIfNotDamaged] = new SupportMovedInfantryIfNotDamaged_Script { Priority = 50, Category = ActionCategory.Move };
            ScriptDict[ScriptId.SupportMovedVehicleIfNotDamaged] = new SupportMovedVehicleIfNotDamaged_Script { Priority = 50, Category = ActionCategory.Move };
            ScriptDict[ScriptId.SupportMovedGunIfNotDamaged] = new SupportMovedGunIfNotDamaged_Script { Priority = 50, Category = ActionCategory.Move };

            ScriptDict[ScriptId.MoveTowardGreatestConcentrationOfEnemies] = new MoveTowardGreatestConcentrationOfEnemies_Script { Priority = 40, Category = ActionCategory.Move };
            ScriptDict[ScriptId.MoveTowardGreatestConcentrationOfEnemiesIfHasLocalPower] = new MoveTowardGreatestConcentrationOfEnemiesIfHasLocalPower_Script { Priority = 50, Category = ActionCategory.Move };
            ScriptDict[ScriptId.GoToUnconcentratedEnemyWithin10] = new GoToUnconcentratedEnemyWithin10_Script { Priority = 50, Category = ActionCategory.Move };

            // This is a separate instance from the MoveTowardNearestEnemy entry at 40, and it is
            // ranked higher at 50. Its Execute returns before moving whenever the piece can see
            // enemies, and otherwise defers to the base behaviour.
            ScriptDict[ScriptId.MoveTowardNearestEnemyIfSeeNoEnemies] = new MoveTowardNearestEnemyIfSeeNoEnemies_Script { Priority = 50, Category = ActionCategory.Move };

            ScriptDict[ScriptId.MoveToClosestHexThatCannotBeSeenByEnemies] = new MoveToClosestHexThatCannotBeSeenByEnemies_Script { Priority = 50, Category = ActionCategory.Move };
            ScriptDict[ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiestThatCanSeeVicHex] = new MoveToClosestHexThatCannotBeSeenByEnemiestThatCanSeeVicHex_Script { Priority = 50, Category = ActionCategory.Move };
            ScriptDict[ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiestThatCanSeeVicHexWithCover] = new MoveToClosestHexThatCannotBeSeenByEnemiestThatCanSeeVicHexWithCover_Script { Priority = 50, Category = ActionCategory.Move };
            // The turn-limited hiding variants, 1 to 4, are ranked 60, above the unconditional
            // hiding scripts at 50.
            ScriptDict[ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE1] = new MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE1_Script { Priority = 60, Category = ActionCategory.Move };
            ScriptDict[ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE2] = new MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE2_Script { Priority = 60, Category = ActionCategory.Move };
            ScriptDict[ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE3] = new MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE3_Script { Priority = 60, Category = ActionCategory.Move };
            ScriptDict[ScriptId.MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE4] = new MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE4_Script { Priority = 60, Category = ActionCategory.Move };
            ScriptDict[ScriptId.MoveToHexWithin10ThatCanSeeTheMostEnemies] = new MoveToHexWithin10ThatCanSeeTheMostEnemies_Script { Priority = 50, Category = ActionCategory.Move };

            // This script moves a piece, but it is filed under Victory rather than Move.
            ScriptDict[ScriptId.MoveToNearestDefensiveHexThatCanSeeNearestVictoryHex] = new MoveToNearestDefensiveHexThatCanSeeNearestVictoryHex_Script { Priority = 50, Category = ActionCategory.Victory };

            ScriptDict[ScriptId.MoveToFlankNearestPiece] = new MoveToFlankNearestPiece_Script { Priority = 60, Category = ActionCategory.Move };
            ScriptDict[ScriptId.MoveTowardNearestEnemyIfHasLocalPower] = new MoveTowardNearestEnemyIfHasLocalPower_Script { Priority = 60, Category = ActionCategory.Move };

            // At 20, this is the lowest priority in the table.
            ScriptDict[ScriptId.FaceNearestSeenEnemy] = new FaceNearestSeenEnemy_Script { Priority = 20, Category = ActionCategory.Move };

            ScriptDict[ScriptId.MoveTowardNearestNonCarryingVehicleAndExitWhenEngaged] = new MoveTowardNearestNonCarryingVehicleAndExitWhenEngaged_Script { Priority = 60, Category = ActionCategory.Move };

            // No Priority or Category is set here, so this script keeps whatever defaults its own
            // class gives those members.
            ScriptDict[ScriptId.WaitToBeLoaded] = new WaitToBeLoaded_Script();
            // Smoking a friendly piece is classed as a Fire action at priority 100.
            ScriptDict[ScriptId.SmokeFriendSeenByEnemies] = new SmokeFriendSeenByEnemies_Script { Priority = 100, Category = ActionCategory.Fire };

            ScriptDict[ScriptId.UnhideHalfWayThroughScenario] = new UnhideHalfWayThroughScenario_Script { Priority = 100, Category = ActionCategory.Move };
            ScriptDict[ScriptId.HideIfPossible] = new HideIfPossible_Script { Priority = 100, Category = ActionCategory.Move };
            ScriptDict[ScriptId.GiveMeCapsToFire] = new GiveMeCapsToFire_Script { Priority = 100, Category = ActionCategory.Move };
            ScriptDict[ScriptId.FallBackToDefensiveTerrainIfCannotFire] = new FallBackToDefensiveTerrainIfCannotFire_Script { Priority = 100, Category = ActionCategory.Move };
        }

        /// <summary>
        /// Returns the shared instance registered for scriptId, not a fresh copy.
        /// </summary>
        public static IScript GetScript(ScriptId scriptId)
        {
            // The Dictionary indexer throws KeyNotFoundException when scriptId has no entry in the
            // table.
            return ScriptDict[scriptId];
        }
    }
}
