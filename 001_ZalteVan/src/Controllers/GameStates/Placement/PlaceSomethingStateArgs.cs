/*
 * Bundles the inputs for a placement state: the map placer to use, the state number to go to
 * afterwards, the placing player, how many items to place and the allowed hex region. The
 * constructor fixes every value and callers can only read them.
 */
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.Controllers.GameStates.Placement
{
    public class PlaceSomethingStateArgs
    {
        public IMapPlacer MapPlacer { get; private set; }
        public int NextState { get; private set; }
        public PlayerName PlayerName { get; private set; }
        public int NumberToPlace { get; private set; }
        public HexRegionDescription Region { get; private set; }

        public PlaceSomethingStateArgs(IMapPlacer mapPlacer, int nextState, PlayerName playerName, int numberToPlace, HexRegionDescription region)
        {
            MapPlacer = mapPlacer;
            NextState = nextState;
            PlayerName = playerName;
            NumberToPlace = numberToPlace;
            Region = region;
        }
    }
}
