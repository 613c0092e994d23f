/*
 * Flips one player between computer and human control, and a player who becomes human gets the
 * "UnitSelected" voice cue. Outside editor mode, when GetOnlyHumanPlayer returns null after the
 * flip, the next player is switched to human.
 */
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.Command
{
    public class TogglePlayerHuman_Command : ICommand
    {
        #region Construction/Destruction/Initialization
        public TogglePlayerHuman_Command(PlayerName playerName, PlayerManager manager)
        {
            Executor = delegate
            {
                manager[playerName].IsComputer = !manager[playerName].IsComputer;
                if (manager[playerName].IsHuman)
                    CommandSubject.Voice(playerName, "UnitSelected");
                if (!ZalteVan.Application.GodMode.Editor)
                {

                    if (manager.GetOnlyHumanPlayer() == null)
                    {
                        Player nextPlayer = manager.GetNextPlayer(playerName);
                        if (nextPlayer != null)
                            manager[(PlayerName)nextPlayer].IsComputer = false;
                    }
                }
            };
        } 
        #endregion
    }
}
