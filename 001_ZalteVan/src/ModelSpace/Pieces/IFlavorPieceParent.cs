using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.Pieces
{
    public interface IFlavorPieceParent
    {
        Matrix ParentMatrix();

        void PlaceFlavorPieces();


        /// <summary>
        /// Some Flavor Pieces need to know when the turret moves if the parent
        /// is a vehicle with turret.
        /// </summary>
        void UpdateFlavorPiecesForTurretMove();
    }
}
