/*
 * Same rally behaviour as RallyIfNeed10_Script, but with RallyThreshold set to 6.
 */
namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class RallyIfNeed6_Script : RallyIfNeed10_Script
    {
        public RallyIfNeed6_Script()
        {
            RallyThreshold = 6;
        }
    }
}
