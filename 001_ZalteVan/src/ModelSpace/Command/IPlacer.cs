using ZalteVan.Controllers;
using ZalteVan.ModelSpace.Map;
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.Command
{
    /// <summary>
    /// Controls moving of objects and figures on the map
    /// </summary>
    public interface IPlacer
    {
        void Place(Vector3 location);
        void Place(Vector3 location, MapViewAssociation assoc);
        void Lock();
        void Unlock();
        void Rebuild();
        void Rebuild(LineOfSight los);
    }
}
