/*
 * Abstract contract for whether a piece can hide, whether it is hidden, and how hiding and
 * revealing are applied over a Context at turn boundaries. It is serializable so subclasses can be
 * saved along with pieces.
 */
using System;
using ZalteVan.ModelSpace.ContextSpace;

namespace ZalteVan.ModelSpace.Pieces
{
    [Serializable()]
    public abstract class IPieceHider
    {
        public abstract bool CanHide(Context context);
        public abstract bool Hidden { get; }
        /// <summary>
        /// Not important for players who are switching during turns.
        /// Should be called at the beginning of a player's turn
        /// </summary>
        public abstract void Hide();
        /// <summary>
        /// Not important for players who are switching during turns.
        /// Should be called at the beginning of a player's turn
        /// </summary>
        public abstract void Unhide();
        /// <summary>
        /// What is done at the end of a player's turn
        /// </summary>
        /// <param name="context"></param>
        public abstract void RevealAll(Context context);

        /// <summary>
        /// Takes a Context like RevealAll, but works from this single piece only.
        /// </summary>
        public abstract void RevealEnemiesForThisPiece(Context context);
    }
}
