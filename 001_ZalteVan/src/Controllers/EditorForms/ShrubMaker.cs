using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ViewSpace.Billboards;

namespace ZalteVan.Controllers.EditorForms
{
    /// <summary>
    /// Scatters the shrub billboards over the hexes whose tiles take their shrub type, and clears them again.
    /// </summary>
    public static class ShrubMaker
    {
        private const float MaxDensity = 2f;
        private const float NoiseScale = 16f;
        private const float VarianceChance = 0.1f;

        public static void ClearAllShrubs(BillboardManagerManager bbmm)
        {
            bbmm.Clear((BillboardOptions options) => options.IsShrub);
        }

        /// <summary>
        /// Per shrub type, the common shrubs share out the noise, the first taking the densest patches;
        /// rare shrubs only turn up in place of a common one.
        /// </summary>
        public static void AddAllShrubs(GameScene.GameScene scene, BillboardManagerManager bbmm)
        {
            foreach (var shrubs in bbmm.List.Where(b => b.BillboardOptions.IsShrub).GroupBy(b => b.BillboardOptions.ShrubType))
            {
                var common = shrubs.Where(b => !b.BillboardOptions.RareShrub).ToList();
                var placers = common.Select((b, i) => new NoiseObjectList_Command.PlacerAndLevel(b, 1f - 2f * (i + 1) / (common.Count + 1), 0, false) { VarianceChance = VarianceChance }).ToList();
                placers.AddRange(shrubs.Where(b => b.BillboardOptions.RareShrub).Select(b => new NoiseObjectList_Command.PlacerAndLevel(b, 1f, 0, true)));
                new NoiseObjectList_Command(scene, placers, shrubs.Key, MaxDensity, NoiseScale).Execute();
            }
        }

        /// <summary>
        /// Places shrubs with a chosen placer list (the Shrub Creator's), per shrub type as AddAllShrubs does.
        /// </summary>
        public static void AddShrubs(GameScene.GameScene scene, IEnumerable<NoiseObjectList_Command.PlacerAndLevel> placers)
        {
            foreach (var shrubs in placers.GroupBy(p => ((BillboardManager)p.Placer).BillboardOptions.ShrubType))
                new NoiseObjectList_Command(scene, shrubs, shrubs.Key, MaxDensity, NoiseScale).Execute();
        }
    }
}
