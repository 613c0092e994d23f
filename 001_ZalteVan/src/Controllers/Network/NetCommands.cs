/*
 * Two string constants, each holding its own name as its value.
 */
namespace ZalteVan.Controllers.Network {
    public class NetCommands {
        public const string OpenScenario = "OpenScenario";
        public const string StartNetworkGame = "StartNetworkGame";
    }
}
