using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE4_Script : MoveToClosestHexThatCannotBeSeenByEnemies_Script
    {
        protected virtual int TurnCriteria()
        {
            return 4;
        }
    }
}
