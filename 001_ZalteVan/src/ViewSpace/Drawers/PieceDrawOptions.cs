/*
 * Carries four readonly flags about a piece's move and selection state; the constructor sets each
 * one once, in argument order, and none changes afterwards.
 */
namespace ZalteVan.ViewSpace.Drawers {
    public class PieceDrawOptions {
        public readonly bool MovedWithGroupMove;
        public readonly bool SelectedForMoving;
        public readonly bool Selected;
        public readonly bool InvalidSelection;

        public PieceDrawOptions(bool movedWithGroupMove, bool selectedForMoving, bool selected, bool invalidSelection) {
            MovedWithGroupMove = movedWithGroupMove;
            SelectedForMoving = selectedForMoving;
            Selected = selected;
            InvalidSelection = invalidSelection;
        }
    }
}
