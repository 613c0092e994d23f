/*
 * Assigns experience levels to pieces. GameSetupRandomizeQuality walks every piece in PieceManager
 * and rerolls those currently at Regular. SetRandomQuality rolls 0–99, adds the difficulty bonus
 * for computer-owned pieces, maps the total to a level, and stores it through SetQuality. Only
 * CohPiece instances hold a level; SetQuality ignores other pieces and GetQuality reports them as
 * Regular.
 */
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Players;
using ZalteVan.DORVADEX.RandomNumbers;

namespace ZalteVan.ModelSpace.Pieces {
    class QualityManager : IQualityManager {

        readonly PieceManager PieceManager;
        readonly PlayerManager PlayerManager;
        internal QualityManager(PieceManager pieceManager, PlayerManager playerManager) {
            PieceManager = pieceManager;
            PlayerManager = playerManager;
        }

        #region IQualityManager Members

        public void GameSetupRandomizeQuality() {
            
            foreach (Piece piece in PieceManager) {
                // Pieces already set to another level keep it.
                if (GetQuality(piece) == PieceExperience.Regular)
                    SetRandomQuality(piece);
            }
        }

        public void SetRandomQuality(Piece piece) {
            int qualityNumber = RandGen.Next(100);
            Player player = PlayerManager[piece.PlayerName];
            if(player.IsComputer)
                qualityNumber += ModelSpace.GameOptions.OptionManager.Instance.DifficultyQualityRollBonus();

            PieceExperience quality = PieceExperience.Regular;

            // The bands are 0–8 Green, 9–24 Trained, 25–74 Regular, 75–90 Experienced, 91–96
            // Veteran, and anything above 96 Elite. For example, a roll of 70 plus a bonus of 10
            // gives 80, which is Experienced.
            if (qualityNumber < 9)
                quality = PieceExperience.Green;
            else if (qualityNumber < 25)
                quality = PieceExperience.Trained;
            else if (qualityNumber < 75)
                quality = PieceExperience.Regular;
            else if (qualityNumber < 91)
                quality = PieceExperience.Experienced;
            else if (qualityNumber < 97)
                quality = PieceExperience.Veteran;
            else
                quality = PieceExperience.Elite;

            SetQuality(piece, quality);
        }

        public void SetQuality(Piece piece, PieceExperience quality){
            CohPiece p = piece as CohPiece;
            if (p != null) {
                p.Experience = quality;
                Lib.LogFile.Network.Log("SetQuality: " + piece.UnitName + " to " + p.ExperienceString);
            }
        }

        public PieceExperience GetQuality(Piece piece) {
            CohPiece p = piece as CohPiece;
            if (p != null)
                return p.Experience;

            return PieceExperience.Regular;
        }

        #endregion        
    }
}
