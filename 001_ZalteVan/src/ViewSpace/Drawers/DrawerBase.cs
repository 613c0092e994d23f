/*
 * Base class for drawers, which gives subclasses a Context that starts out null.
 */
using ZalteVan.ModelSpace.ContextSpace;
namespace ZalteVan.ViewSpace.Drawers
{
    public class DrawerBase
    {
        protected Context Context= null;
    }
}
