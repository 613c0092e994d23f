/*
 * Keeps the inherited firing behavior but sets the to-hit roll threshold to 9.
 */
namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class FireAtBestOddsNoMoreThan9_Script : FireAtBestOddsNoMoreThan10_Script
    {
        public FireAtBestOddsNoMoreThan9_Script()
        {
            ToHitRollThreshold = 9;
        }
    }
}
