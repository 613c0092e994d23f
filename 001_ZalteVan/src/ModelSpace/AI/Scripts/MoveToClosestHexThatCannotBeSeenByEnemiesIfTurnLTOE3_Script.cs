namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE3_Script : MoveToClosestHexThatCannotBeSeenByEnemies_Script
    {
        protected virtual int TurnCriteria()
        {
            return 3;
        }
    }
}
