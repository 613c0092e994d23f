/*
 * Three movement classes, infantry, wheel and tank terrain, with values 0 to 2.
 */
namespace ZalteVan.ModelSpace.Pieces
{
    public enum TerrainMoveType
    {
        InfantryTerrain, WheelTerrain, TankTerrain
    };
}
