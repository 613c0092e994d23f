/*
 * Internal concrete subclass of CohScenarioVictoryData that adds no members.
 */
namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    internal class CohScenarioVictoryDataImpl : CohScenarioVictoryData
    {
        public CohScenarioVictoryDataImpl()
        {
        }
    }
}
