/*
 * Abstract contract for a piece's load-and-carry behaviour, plus one static load/unload event that
 * every carrier of every type shares. Derived carriers raise the event through
 * InvokePieceLoadOrUnloading and record who carries a piece through PrivateAccess, which writes
 * the protected PieceCarryingMe of another carrier instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ZalteVan.ModelSpace.Pieces
{
    [Serializable]
    public abstract class IPieceCarrier
    {
        #region Delegates

        public delegate void PieceLoadOrUnloading(Piece carry, Piece carrier);

        #endregion

        /// <summary>
        /// Static backing delegate, so a handler added once hears loads and unloads from all
        /// carriers.
        /// </summary>
        private static PieceLoadOrUnloading pieceLoadOrUnloading;

        protected Piece PieceCarryingMe;

        #region Public events

        public static event PieceLoadOrUnloading PieceLoadOrUnloadingHandler
        {
            // Synchronized accessors on a static event lock on the type, so adds and removes from
            // different threads don't lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { pieceLoadOrUnloading += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { pieceLoadOrUnloading -= value; }
        }

        #endregion

        protected void InvokePieceLoadOrUnloading(Piece carry, Piece carrier)
        {
            if (pieceLoadOrUnloading != null) pieceLoadOrUnloading(carry, carrier);
        }

        // prevents a public inherited classes from calling SetPieceCarryingMe
        protected abstract class PrivateAccess
        {
            /// <summary>
            /// A derived class may reach protected members only through its own type, so it cannot
            /// set PieceCarryingMe on a plain IPieceCarrier reference; this helper nested in the
            /// base can.
            /// </summary>
            public static void SetPieceCarryingMe(IPieceCarrier me, Piece piece)
            {
                me.PieceCarryingMe = piece;
            }
        }

        #region Public abstract methods

        public abstract bool CanLoad(Piece carry, bool ignoreLocationCriteria);
        public abstract bool CanUnload(Piece carry);
        public abstract void LoadPiece(Piece carry);
        public abstract void UnloadPiece(Piece carry);
        public abstract int CountCarrying();
        public abstract bool IsCarried();
        public abstract Piece GetContainer();
        public abstract List<Piece> GetCarryList();
        public abstract List<Piece> GetCanCarryMeList(PieceManager pieceManager);

        #endregion
    }
}
