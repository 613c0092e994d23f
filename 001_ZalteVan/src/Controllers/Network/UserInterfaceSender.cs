/*
 * Declares an empty subclass that adds nothing to UserInterface.
 */
using ZalteVan.Controllers.GameStates;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.Controllers.Network
{
    public class UserInterfaceSender : UserInterface
    {
    }
}
