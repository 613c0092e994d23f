/*
 * Describes a sound source by a nullable 3D position and a sound-bank name.
 */
using Microsoft.Xna.Framework;

namespace ZalteVan.Controllers.Reports.Observers
{
    public interface ISpaceSounder
    {
        Vector3? GetPosition();
        string GetSoundBankName();
    }
}
