/*
 * Categories that AI scripts report through GetCategory, from DontUse to Any.
 */
namespace ZalteVan.ModelSpace.AI.Scripts
{
    public enum ActionCategory
    {
        DontUse,
        Fire,
        Rally,
        Move,
        Victory,
        Any
    }
}
