/*
 * Reuses the LTOE1 script's behaviour, overriding only TurnCriteria to return 2.
 */
namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE2_Script : MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE1_Script
    {
        protected override int TurnCriteria()
        {
            return 2;
        }
    }
}
