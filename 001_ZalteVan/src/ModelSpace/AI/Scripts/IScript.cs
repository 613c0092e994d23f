/*
 * AI script contract: Execute reports through the ref flags isDone and happyHere, and each script
 * also exposes its priority, category and whether it moves.
 */
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Menus;
namespace ZalteVan.ModelSpace.AI.Scripts
{
    public interface IScript
    {
        void Execute(Piece piece, ref bool isDone, ref bool happyHere);
        bool IsMove();
        double GetPriority();
        ActionCategory GetCategory();
    }
}
