/*
 * Reads and sets a piece's PieceExperience, either chosen or random, and randomizes quality during
 * game setup.
 */
using ZalteVan.ModelSpace.Conflict_of_Heroes;

namespace ZalteVan.ModelSpace.Pieces
{
    public interface IQualityManager
    {
        void SetRandomQuality(Piece piece);

        void SetQuality(Piece piece, PieceExperience quality);

        PieceExperience GetQuality(Piece piece);

        void GameSetupRandomizeQuality();
    }
}
