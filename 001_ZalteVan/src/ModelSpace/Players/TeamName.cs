/*
 * Two teams, Axis (0) and Allies (1), with no member for no team.
 */
namespace ZalteVan.ModelSpace.Players
{
    public enum TeamName
    {
        Axis, Allies
    }
}
