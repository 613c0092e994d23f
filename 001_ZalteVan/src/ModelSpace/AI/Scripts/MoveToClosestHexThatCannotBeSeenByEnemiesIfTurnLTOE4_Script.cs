/*
 * Behaves like the turn-1 hex-hiding script, but returns 4 from TurnCriteria instead of the base
 * value.
 */
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE4_Script : MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE1_Script
    {
        protected override int TurnCriteria()
        {
            return 4;
        }
    }
}
