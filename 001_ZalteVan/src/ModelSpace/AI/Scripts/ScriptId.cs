/*
 * Identifiers for AI scripts, grouped by theme: cover, rally, fire, movement toward enemies or
 * victory hexes, support of moved units, hiding, smoke and loading. No explicit values are given,
 * so each member's number is its position counted from zero.
 */
namespace ZalteVan.ModelSpace.AI.Scripts
{
    public enum ScriptId
    {
        AggressiveCover,
        DefensiveCoverIfWounded,
        Rally,
        LowPriorityRally,

        /// <summary>
        /// The six fire members differ only in their numeric suffix, from 10 down to 5; the suffix
        /// is part of the name and is not a value the enum itself uses.
        /// </summary>
        FireAtBestOddsNoMoreThan10,
        FireAtBestOddsNoMoreThan9,
        FireAtBestOddsNoMoreThan8,
        FireAtBestOddsNoMoreThan7,
        FireAtBestOddsNoMoreThan6,
        FireAtBestOddsNoMoreThan5,

        MoveTowardNearestEnemy,
        MoveTowardNearestEnemyArmor,
        MoveTowardNearestEnemyGun,
        MoveTowardNearestEnemyInfantry,

        /// <summary>
        /// The RallyIfNeed members follow the fire group, so their numbers, and those of every
        /// later member, shift if a fire member is added or removed.
        /// </summary>
        RallyIfNeed10,
        RallyIfNeed9,
        RallyIfNeed8,
        RallyIfNeed7,
        RallyIfNeed6,

        MoveTowardUnoccupiedDefensiveStructure,

        EnterStructureHere,

        MoveTowardClosestUnclaimedOurVictoryHex,
        MoveTowardClosestUnclaimedOurVictoryHexIfSeeNoEnemies,
        MoveTowardClosestEnemyVictoryHex,
        MoveTowardClosestEnemyVictoryHexIfSeeNoEnemies,
        MoveTowardClosestContestedVictoryHex,
        MoveTowardFarthestUnclaimedOurVictoryHex,

        MoveToNearestUnoccHigherTerrain,
        MoveToUnoccHexWithGreatestSight,
        MoveToClosestHexWithin5ThatCanOnlyBeSeenByOneEnemy,
        SupportMovedUnit,
        SupportMovedUnitMovingToCoveredHex,
        SupportMovedUnitIfNotDamaged,
        SupportMovedInfantry,
        SupportMovedVehicle,
        SupportMovedGun,
        SupportMovedInfantryIfNotDamaged,
        SupportMovedVehicleIfNotDamaged,
        SupportMovedGunIfNotDamaged,

        MoveTowardGreatestConcentrationOfEnemies,
        MoveTowardGreatestConcentrationOfEnemiesIfHasLocalPower,
        GoToUnconcentratedEnemyWithin10,
        MoveTowardNearestEnemyIfSeeNoEnemies,
        MoveToClosestHexThatCannotBeSeenByEnemies,
        /// <summary>
        /// The LTOE members are distinct identifiers that differ only in their trailing digit.
        /// </summary>
        MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE1,
        MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE2,
        MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE3,
        MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE4,
        MoveToHexWithin10ThatCanSeeTheMostEnemies,
        MoveToNearestDefensiveHexThatCanSeeNearestVictoryHex,
        MoveToFlankNearestPiece,
        MoveTowardNearestEnemyIfHasLocalPower,

        FaceNearestSeenEnemy,
        MoveTowardNearestNonCarryingVehicleAndExitWhenEngaged,

        RushTowardNearestEnemy,
        RushTowardClosestEnemyVictoryHex,

        WaitToBeLoaded,

        SmokeFriendSeenByEnemies,

        UnhideHalfWayThroughScenario,

        MoveTowardNearestEnemyThroughFriendlies_Script,
        MoveToClosestHexThatCannotBeSeenByEnemiestThatCanSeeVicHex,

        HideIfPossible,

        GiveMeCapsToFire,

        MoveToClosestHexThatCannotBeSeenByEnemiestThatCanSeeVicHexWithCover,
        /// <summary>
        /// This is the last member; identifiers appended after it leave all earlier numbers
        /// unchanged, while inserting one elsewhere renumbers everything below it.
        /// </summary>
        FallBackToDefensiveTerrainIfCannotFire,
    };
}
