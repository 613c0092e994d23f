/*
 * Manages a piece's flavor models. Callers read them through a read-only collection and add or
 * reset them through methods. The holder is also asked to set their parents and animators, place
 * them, follow turret moves and revive them.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using ZalteVan.ViewSpace.Models3d;

namespace ZalteVan.ModelSpace.Pieces
{
    public interface IFlavorHolder
    {
        [XmlIgnore]
        ReadOnlyCollection<FlavorModel> FlavorModelList { get; }
        void InitializeUnserializedFromPrototype(Piece proto);
        void ResetFlavorPieceList();

        void AddFlavorPiece(FlavorModel m);

        void SetFlavorParentsAndUniqueAnimators();

        void UpdateFlavorPiecesForTurretMove();
        void PlaceFlavorPieces();
        void RaiseAllFlavorPiecesFromDead();
        
    }
}
