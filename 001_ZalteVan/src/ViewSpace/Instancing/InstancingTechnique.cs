/*
 * Four rendering choices, from hardware instancing to neither instancing nor state batching.
 */
namespace ZalteVan.ViewSpace.Instancing
{
    public enum InstancingTechnique
    {
        HardwareInstancing,
        ShaderInstancing,
        NoInstancing,
        NoInstancingOrStateBatching,
    }
}
