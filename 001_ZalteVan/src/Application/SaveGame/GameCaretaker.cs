namespace ZalteVan.Application.SaveGame
{
    /// <summary>
    /// Keeps the game state taken in memory until it is restored.
    /// </summary>
    public class GameCaretaker
    {
        public GameCaretaker(GameMemento memento)
        {
            Memento = memento;
        }

        public GameMemento Memento { get; private set; }
    }
}
