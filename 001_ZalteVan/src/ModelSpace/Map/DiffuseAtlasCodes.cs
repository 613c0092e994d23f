namespace ZalteVan.ModelSpace.Map
{
    /// <summary>
    /// Named slots of the terrain's 4 x 4 diffuse detail atlas (see Terrain.CreateDetailMap);
    /// most tiles return their slot number directly.
    /// </summary>
    public enum DiffuseAtlasCodes
    {
        Trenches = 9,
        StoneRuins = 15,
        WoodRuins = 15,
    }
}
