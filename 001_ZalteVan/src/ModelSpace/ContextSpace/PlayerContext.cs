/*
 * Holds one player's turn state: selected pieces, the piece being moved, point counters, the order
 * mode and the caps balance kept in a CohCapsManager. Clone makes a deep copy through binary
 * serialization, then re-attaches the parent Context, which is not serialized, and the original
 * Sister reference. CopyFromSister pulls the selection and spending state from the paired context.
 * RefreshPieces pushes the selection into each piece's flags and rebuilds movement and line of
 * sight. After deserialization, Restore must be called to set Context again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.ContextSpace
{
    // =================================================================================
    // PlayerContext
    // =================================================================================
    [Serializable]
    public class PlayerContext : ICloneable
    {
        public List<Piece> ActivePieces;

        public Piece MovingPiece;

        // total aps spent when moving a group -> used to split up aps between shift clicked pieces
        public int GroupMoveSpendingAPs;

        public int NextRollBonus { get; set; }
        
        public int NextCapsForInit { get; set; }

        /// <summary>
        /// Caps is stored in CohCapsManager, so every read and write goes through the manager, and
        /// PrepareForNewGame's Clear affects it.
        /// </summary>
        public int Caps { get { return this.CohCapsManager.Caps; } set { this.CohCapsManager.Caps = value; } }

        public CohCapsManager CohCapsManager { get; private set; }

        // For implementing video prompt.  Resets per turn change.
        public bool PassedLastTurn;

        public OrderMode OrderMode;     // which piece clicks mean -- cursor shows this

        [NonSerialized] 
        private Context Context;

        // The two players have reference copies of each other
        public PlayerContext Sister;


        //////////////////////// End of Fields ////////////////////////

        /////////////////////////////////////////////
        #region Constructors
        /////////////////////////////////////////////

        //============================================
        // PlayerContext
        //============================================
        public PlayerContext(Context _context, PlayerName playerName)
        {
            this.Context = _context;
            this.ActivePieces = new List<Piece>();
            this.MovingPiece = null;
            // The OrderMode holds a reference back to this context.
            this.OrderMode = new OrderMode(this);
            this.CohCapsManager = new CohCapsManager(playerName);
        }

        #endregion

        //////////////////////// End of Constructors ////////////////////////

        /////////////////////////////////////////////
        #region Methods and Properties
        /////////////////////////////////////////////

        //============================================
        // Clone
        //============================================
        public object Clone()
        {
            // NOTE:  here is how you copy a class using .Net serialization automatic code

            using (MemoryStream ms = new MemoryStream(10))
            {
                // Everything reachable from this object is serialized, including the pieces in
                // ActivePieces and the Sister graph. Every type involved must therefore be
                // serializable, and the clone gets its own copies of those objects.
                IFormatter formatter = new BinaryFormatter();

                formatter.Serialize(ms, this);

                // The stream is rewound so deserialization reads from the first byte written.
                ms.Seek(0, SeekOrigin.Begin);

                PlayerContext stateClone = formatter.Deserialize(ms) as PlayerContext;

                // restore non serialized fields
                // Context is the parent context -- it does not need to be cloned 
                // it also doesn't make it to the clone -- nonserialized

                stateClone.Context = this.Context;
                // The deserialized Sister copy is replaced with the original reference, so the
                // clone and the original share one sister.
                stateClone.Sister = this.Sister;

                return stateClone;
            }
        }

        //============================================
        // CopyFromSister
        //============================================
        public void CopyFromSister()
        {
            // The list is refilled rather than replaced, so the two contexts keep separate lists
            // holding the same Piece objects. Sister must be set before this call.
            this.ActivePieces.Clear();
            foreach (Piece p in this.Sister.ActivePieces)
            {
                this.ActivePieces.Add(p);
            }
            this.MovingPiece = this.Sister.MovingPiece;
            // NextRollBonus, NextCapsForInit and OrderMode are not copied from the sister.
            this.CohCapsManager.Caps = this.Sister.CohCapsManager.Caps;

            this.GroupMoveSpendingAPs = this.Sister.GroupMoveSpendingAPs;
            this.PassedLastTurn = this.Sister.PassedLastTurn;
        }

        //============================================
        // RefreshPieces
        //============================================
        public void RefreshPieces()
        {
            // Every piece is cleared first so that pieces dropped from ActivePieces lose their
            // marks, and then only the active ones are marked. Context must be set, which after
            // deserialization means after Restore.
            foreach (Piece p in this.Context.PieceManager)
            {
                p.SelectedForMoving = false;
                p.Selected = false;
            }
            foreach (Piece p in this.ActivePieces)
            {
                p.Selected = true;
            }

            // With a moving piece, that piece's moves and line of sight are rebuilt; otherwise the
            // move display is cleared and line of sight is rebuilt with no piece.
            if (this.MovingPiece != null)
            {
                this.MovingPiece.SelectedForMoving = true;
                this.Context.RebuildMoveAndLOSForPiece(this.MovingPiece);
            }
            else
            {
                this.Context.ClearMoveAndRebuildLOS(null);
            }
        }

        //============================================
        // PrepareForNewGame
        // - called from PrepareGame for this player - ready for a new team assignment
        //============================================
        public void PrepareForNewGame()
        {
            // GroupMoveSpendingAPs, PassedLastTurn, NextRollBonus and NextCapsForInit keep their
            // values through this reset.
            this.ActivePieces.Clear();
            this.MovingPiece = null;
            this.OrderMode = new OrderMode(this);
            this.CohCapsManager.Clear();
        }

        //============================================
        // Restore
        //============================================
        public void Restore(Context context)
        {
            this.Context = context;
        }
        #endregion

    }
}
