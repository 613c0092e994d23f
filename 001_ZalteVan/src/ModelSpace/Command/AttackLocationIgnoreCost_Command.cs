/*
 * Attack command identical to its base except IgnoreCost is set, so availability skips the AP
 * check and nothing is paid.
 */
using System;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class AttackLocationIgnoreCost_Command : AttackLocation_Command
    {
        public AttackLocationIgnoreCost_Command(Piece piece, MapCoord? coord) : base(piece, coord)
        {
            IgnoreCost = true;
        }
    }
}
