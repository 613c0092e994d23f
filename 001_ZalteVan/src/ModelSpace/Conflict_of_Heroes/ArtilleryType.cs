/*
 * Two artillery kinds, Attack and Smoke, with values 0 and 1.
 */
namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    public enum ArtilleryType
    {
        Attack,
        Smoke
    };
}
