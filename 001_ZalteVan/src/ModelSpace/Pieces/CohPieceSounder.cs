/*
 * Declares CohPieceSounder with no members, so it has no state or behavior of its own.
 */
using Microsoft.Xna.Framework.Audio;
using ZalteVan.Application;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.Properties;
using ZalteVan.ModelSpace.Map.Coordinates;
namespace ZalteVan.ModelSpace.Pieces
{
    public class CohPieceSounder
    {
    }
}
