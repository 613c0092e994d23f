/*
 * Marks every active piece that is not connected to the given piece as having moved with the group
 * this activation. Connection is chained: pieces count as connected if a path of steps of at most
 * one hex links them through other active pieces. The whole step is skipped while any active piece
 * already carries the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class MarkDisconnectedGroup_Command : ICommand
    {
        public MarkDisconnectedGroup_Command(Piece piece)
        {
            this.Executor = new Invoker(() =>
            {
                bool groupIsMoving = false;
                foreach (Piece p in ICommand.Context.ActivePieces)
                {
                    if (p.MovedWithGroupMoveThisActivation == true)
                        groupIsMoving = true;
                }

                // While any flag is set, calling this again changes nothing.
                if (groupIsMoving == false)
                {
                    List<Piece> newConnectedGroup = new List<Piece>() { piece };
                    // ToList makes a separate copy, so removing pieces below leaves ActivePieces
                    // untouched.
                    List<Piece> restPieces = ICommand.Context.ActivePieces.ToList();
                    restPieces.Remove(piece);
                    Boolean foundSomeBorderPieces = false;

                    // Each pass moves every remaining piece within one hex of the current group
                    // into the group. The loop ends on a pass that adds nothing, which always
                    // comes because restPieces shrinks on each productive pass. Example: with A
                    // the given piece, B next to A and C next to B only, pass one adds B, pass two
                    // adds C, and pass three adds none.
                    do
                    {
                        foundSomeBorderPieces = false;
                        List<Piece> borderPieces = new List<Piece>();
                        List<Piece> newConnectedGroupPieces = new List<Piece>();

                        foreach (Piece p in restPieces)
                        {
                            foreach (Piece n in newConnectedGroup)
                            {
                                float dist = MapCoord.Dist(p.MapPos, n.MapPos);
                                if (dist <= 1f)
                                {
                                    borderPieces.Add(p);
                                    newConnectedGroupPieces.Add(p);
                                    foundSomeBorderPieces = true;
                                    // The break keeps a piece from being added once per group
                                    // member it touches.
                                    break;
                                }
                            }
                        }

                        // The group and rest lists are changed only after the pass, because
                        // changing a list while a foreach enumerates it throws. This is also why a
                        // piece found this pass does not link further pieces until the next pass.
                        newConnectedGroup.AddRange(borderPieces);
                        foreach (Piece p in newConnectedGroupPieces)
                            restPieces.Remove(p);

                    } while (foundSomeBorderPieces == true);

                    // The given piece starts in the group, so it is never flagged.
                    foreach (Piece p in ICommand.Context.ActivePieces)
                    {
                        if (newConnectedGroup.Contains(p) == false)
                            p.MovedWithGroupMoveThisActivation = true;
                    }
                }
            });
        }
    }
}
