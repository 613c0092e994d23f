/*
 * Variant of the Need10 rally script with its rally threshold set to 8.
 */
namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class RallyIfNeed8_Script : RallyIfNeed10_Script
    {
        public RallyIfNeed8_Script()
        {
            RallyThreshold = 8;
        }
    }
}
