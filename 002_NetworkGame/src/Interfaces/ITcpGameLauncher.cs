/*
 * Contract that launches a game from a file name and a saved game.
 */
namespace NetworkGame.Interfaces
{
    public interface ITcpGameLauncher
    {
        void Launch(string filename, string saveGame);
    }
}
