/*
 * Pairs a piece with an integer reinforcement index, and both are fixed when the pair is
 * constructed.
 */
#region Using Directives

using ZalteVan.ModelSpace.ContextSpace;
using Microsoft.Xna.Framework;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ModelSpace.Pieces;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

#endregion

namespace ZalteVan.Controllers.GameStates
{
    /// <summary>
    /// Both fields are readonly, so changing either value means building a new pair.
    /// </summary>
    class PieceForReinforcementIndex
    {
        public readonly int ReinforcementIndex;
        public readonly Piece Piece;

        public PieceForReinforcementIndex(int reinforcementIndex, Piece piece)
        {
            ReinforcementIndex = reinforcementIndex;
            Piece = piece;
        }
    }
}
