/*
 * Reuses the inherited move-to-hidden-hex behavior, supplying 3 as its turn criterion.
 */
namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE3_Script : MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE1_Script
    {
        protected override int TurnCriteria()
        {
            return 3;
        }
    }
}
