namespace ZalteVan.ModelSpace.Avatar
{
    public enum AchievementTypes
    {
        WonScenario,
        WonCampaign,
        DestroyedUnit,
        HeldAllVictoryHexes
    }
}
