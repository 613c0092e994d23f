/*
 * Unit kinds used to classify AI scripts: Squad, Vehicle, Gun, Mortar.
 */
namespace ZalteVan.ModelSpace.AI.Scripts
{
    public enum ScriptTypes
    {
        Squad, Vehicle,
        Gun, Mortar,
    }
}
