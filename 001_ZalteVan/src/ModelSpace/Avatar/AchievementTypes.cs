/*
 * Declares the AchievementTypes enum; it defines no values.
 */
namespace ZalteVan.ModelSpace.Avatar
{
    public enum AchievementTypes
    {
    }
}
