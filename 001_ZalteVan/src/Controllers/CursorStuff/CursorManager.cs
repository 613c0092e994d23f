/*
 * Holds one shared set of boolean cursor flags plus an optional move direction, which game code
 * sets and clears. Once SetWindow has given the game window, Update picks one Windows Forms cursor
 * from them by a fixed priority and assigns it only when it changes. ClearAll resets by reflection
 * every property marked CursorProperty, so a new flag needs that attribute to be cleared with the
 * rest.
 */
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.Controllers.CursorStuff
{
    /// <summary>
    /// The cursor states the game sets; Update shows the most pressing one on the game window.
    /// </summary>
    public class CursorManager
    {
        public static readonly CursorManager Instance = new CursorManager();

        [CursorProperty] public bool Wait { get; set; }
        [CursorProperty] public bool Select { get; set; }
        [CursorProperty] public bool Invalid { get; set; }
        [CursorProperty] public bool UnitSelect { get; set; }
        [CursorProperty] public bool GroupSelect { get; set; }
        [CursorProperty] public bool Button { get; set; }
        [CursorProperty] public bool Attack { get; set; }
        [CursorProperty] public bool AttackTeam1 { get; set; }
        [CursorProperty] public bool AttackTeam2 { get; set; }
        [CursorProperty] public bool AttackTeam1And2 { get; set; }
        [CursorProperty] public bool Load { get; set; }
        [CursorProperty] public bool Cautious { get; set; }
        [CursorProperty] public bool DraggingMap { get; set; }
        [CursorProperty] public bool Camera { get; set; }
        [CursorProperty] public bool North { get; set; }
        [CursorProperty] public bool South { get; set; }
        [CursorProperty] public bool East { get; set; }
        [CursorProperty] public bool West { get; set; }

        /// <summary>
        /// Null when no move cursor applies; when set, its integer value indexes DirectionCursors,
        /// so the order of the CursorDirections values must match that array's order.
        /// </summary>
        private CursorDirections? MoveDirection;
        private Control Window;

        /// <summary>
        /// Eight pan cursors running clockwise from north, looked up in CurrentCursor by the
        /// CursorDirections value.
        /// </summary>
        private static readonly Cursor[] DirectionCursors =
            {
                Cursors.PanNorth, Cursors.PanNE, Cursors.PanEast, Cursors.PanSE,
                Cursors.PanSouth, Cursors.PanSW, Cursors.PanWest, Cursors.PanNW
            };

        public void SetWindow(GameWindow window)
        {
            // Control.FromHandle gives the Forms control behind the XNA window's handle, whose
            // Cursor Update sets; if no control is found it yields null and Update then does
            // nothing.
            Window = Control.FromHandle(window.Handle);
        }

        public void ClearAll()
        {
            // Only public properties that declare the attribute themselves (inherit is false) are
            // reset, and each is set to false.
            foreach (var property in GetType().GetProperties().Where(p => p.IsDefined(typeof(CursorProperty), false)))
                property.SetValue(this, false, null);
            MoveDirection = null;
        }

        public void ClearNSEW()
        {
            North = South = East = West = false;
        }

        public void ClearRegularMoves()
        {
            MoveDirection = null;
        }

        /// <summary>
        /// Directions.n and any value not listed fall to the default, CursorDirections.n.
        /// </summary>
        public static CursorDirections DirectionsToCursorDirections(Directions direction)
        {
            switch (direction)
            {
                case Directions.ne: return CursorDirections.ne;
                case Directions.se: return CursorDirections.se;
                case Directions.s: return CursorDirections.s;
                case Directions.sw: return CursorDirections.sw;
                case Directions.nw: return CursorDirections.nw;
                default: return CursorDirections.n;
            }
        }

        /// <summary>
        /// Shows the move cursor pointing the way a piece would face, seen from the camera.
        /// </summary>
        public static void SetCursorFromDirection(CursorDirections direction)
        {
            // Writes the shared Instance, so it affects whatever window SetWindow gave that
            // instance.
            Instance.MoveDirection = direction;
        }

        public void Update()
        {
            if (Window == null)
                return;
            Cursor cursor = CurrentCursor();
            // Assigning only on change avoids resetting the window's cursor on every frame.
            if (Window.Cursor != cursor)
                Window.Cursor = cursor;
        }

        private Cursor CurrentCursor()
        {
            if (Wait) return Cursors.WaitCursor;
            // Priority follows the order of these tests: Wait wins over everything, then map
            // panning. North and East together give PanNE, East alone gives PanEast, and East with
            // West but without North or South gives PanEast.
            if (North || South || East || West)
            {
                if (North) return East ? Cursors.PanNE : West ? Cursors.PanNW : Cursors.PanNorth;
                if (South) return East ? Cursors.PanSE : West ? Cursors.PanSW : Cursors.PanSouth;
                return East ? Cursors.PanEast : Cursors.PanWest;
            }
            if (DraggingMap) return Cursors.SizeAll;
            if (Camera) return Cursors.NoMove2D;
            if (Button) return Cursors.Hand;
            if (Invalid) return Cursors.No;
            if (Attack || AttackTeam1 || AttackTeam2 || AttackTeam1And2) return Cursors.Cross;
            if (Load) return Cursors.UpArrow;
            // The move direction ranks below attack and load but above the plain selection flags.
            if (MoveDirection != null) return DirectionCursors[(int)MoveDirection.Value];
            if (Select || UnitSelect || GroupSelect) return Cursors.Hand;
            return Cursors.Default;
        }
    }
}
