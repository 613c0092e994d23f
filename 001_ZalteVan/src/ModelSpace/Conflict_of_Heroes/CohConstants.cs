/*
 * Fixed rule values, mostly action-point costs for rallying, hiding, entrenching and entering or
 * leaving defensive positions, plus a standard unit allowance of 7 points; the fields are static
 * but not readonly, so any code can change them at runtime.
 */
namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    static class CohConstants
    {
        public static int RallyCost = 5;
        public static int MortarSpotterRange = 2;
        public static int HideCost = 7;
        public static int HidingCostToMoveIntoOpen = 5;
        public static  int HidingCostToMoveIntoCover = 3;
        public static int InfiniteCost = 999;
        public static int InfiniteDist = 999;
        public static int HastyEntrenchCost = 7;
        public static int CostToEnterBunker = 1;
        public static int CostToEnterGunPit = 1;
        public static int CostToEnterTrench = 1;
        public static int CostToExitDefense = 1;
        public static int MaxRollBonusFromCaps = 2;

        public static int StandardAPsForUnit = 7;
    }
}
