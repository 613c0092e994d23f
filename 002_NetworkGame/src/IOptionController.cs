/*
 * Lets the lobby and client views list, read and change the options of the game being hosted.
 */
using System.Collections.Generic;

namespace NetworkGame
{
    public interface IOptionController
    {
        //
        // This is a way to get access to options for the game we are hosting from the lobby / client view.
        //
        List<List<string>> GetListOfOptionLists();
        void Modify(string optionString);
        string GetOption(string optionString);
    }
}
