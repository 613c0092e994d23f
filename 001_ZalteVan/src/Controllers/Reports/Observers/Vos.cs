/*
 * Voice-over cue names held as public string constants. Const values are copied into calling code
 * at compile time, so other assemblies that use them pick up a changed value only when rebuilt.
 */
namespace ZalteVan.Controllers.Reports.Observers
{
    /// <summary>
    /// Voice-Over Strings.
    /// </summary>
    public static class Vos
    {
        /// <summary>
        /// Unlike every other constant here, Rally's value differs from its field name: the string
        /// is RallySucceed, not Rally.
        /// </summary>
        public const string Rally = "RallySucceed";
        public const string RallyFail = "RallyFail";
        public const string AttackAndHit = "AttackAndHit";
        public const string AttackAndMiss = "AttackAndMiss";
        public const string AttackedAndHit = "AttackedAndHit";
        public const string AttackedAndMiss = "AttackedAndMiss";
        public const string AttackAndDestroy = "AttackAndDestroy";
        public const string AttackedAndDestroy = "AttackedAndDestroy";
        public const string EncounterMine = "EncounterMine";
        public const string MoveAdjacentToEnemy = "MoveAdjacentToEnemy";
        public const string MoveCCWithEnemy = "MoveCCWithEnemy";
        public const string MoveCautiously = "MoveCautiously";
        public const string EnemyMoveAdjacent = "EnemyMoveAdjacent";
        public const string EnemyMoveCC = "EnemyMoveCC";
        public const string EnemyTanksMoveIntoCCWithInfantry = "EnemyTanksMoveIntoCCWithInfantry";
        /// <summary>
        /// From here the cues cover turn, selection, artillery, hiding, capture and vehicle events,
        /// and each value equals its field name.
        /// </summary>
        public const string NewTurn = "NewTurn";
        public const string UnitSelected = "UnitSelected";
        public const string FriendlyArtilleryStrike = "FriendlyArtilleryStrike";
        public const string EnemyArtilleryStrike = "EnemyArtilleryStrike";
        public const string Hide = "Hide";
        public const string Unhide = "Unhide";
        public const string CapToAp = "CapToAp";
        public const string CapToRollBonus = "CapToRollBonus";
        public const string FireSmoke = "FireSmoke";
        public const string EnterStructure = "EnterStructure";
        public const string HastyDefense = "HastyDefense";
        public const string LoadVehicle = "LoadVehicle";
        public const string CaptureVictoryHex = "CaptureVictoryHex";
        public const string EnemyCapturedVictoryHex = "EnemyCapturedVictoryHex";
        public const string VehicleImmobilized = "VehicleImmobilized";
        public const string EnemyUnitRevealed = "EnemyUnitRevealed";
        public const string UnloadVehicle = "UnloadVehicle";
        /// <summary>
        /// TankSelected is the last constant; a new cue can go anywhere, because the order of const
        /// fields has no effect on their values.
        /// </summary>
        public const string TankSelected = "TankSelected";
    }
}
