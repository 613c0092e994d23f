/*
 * Germans is 0, Russians is 1, and NoPlayer is explicitly -1.
 */
namespace ZalteVan.ModelSpace.Players
{
    public enum PlayerName
    {
        Germans, Russians,NoPlayer = -1
    }
}
