/*
 * Variant of the NoMoreThan10 fire script with its to-hit threshold set to 6.
 */
namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class FireAtBestOddsNoMoreThan6_Script : FireAtBestOddsNoMoreThan10_Script
    {
        public FireAtBestOddsNoMoreThan6_Script()
        {
            ToHitRollThreshold = 6;
        }
    }
}
