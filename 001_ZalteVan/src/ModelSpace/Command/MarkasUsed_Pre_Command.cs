/*
 * Sets up marking an enemy unit as used. CanDo and AIExecutor scan the same enemy pieces and pick
 * the strongest one that is still moving, not hidden and able to see one of its own enemies. CanDo
 * only reports whether such a piece exists, while AIExecutor also hands it to the pick state.
 * Executor prepares a player's choice by leaving only enemy pieces selectable, then posts a
 * prompt.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    internal class MarkasUsed_Pre_Command : ICommand
    {
        public MarkasUsed_Pre_Command()
        {
            CanDo = delegate
            {
                // A piece replaces the pick only when its power is above 0 and above the best so
                // far, so zero or negative power is never chosen and the first of equal powers
                // wins; powers 0, 3, 3, 2 choose the first 3.
                Piece pieceToHit = null;
                double maxPower = 0;
                foreach (Piece p in Context.PieceManager.GetEnemyPieces(Context.ActiveTeam))
                {
                    if (p.Mover.IsStillMoving() && !p.Hider.Hidden)
                    {
                        var seer = new PieceSeer(Context);
                        // Sight is checked from the enemy piece's own position and team, asking
                        // whether that piece sees one of its enemies.
                        if (seer.SeesAtLeastOneEnemy(p.MapPos, p.TeamName))
                        {
                            double mp = p.Attacker.CalcPower();
                            if (mp > maxPower)
                            {
                                maxPower = mp;
                                pieceToHit = p;
                            }
                        }
                    }
                }
                if (pieceToHit != null)
                {
                    return true;
                }
                else return false;
            };
            AIExecutor = delegate
                             {
                                 Piece pieceToHit = null;
                                 double maxPower = 0;
                                 foreach (Piece p in Context.PieceManager.GetEnemyPieces(Context.ActiveTeam))
                                 {
                                     if (p.Mover.IsStillMoving() && !p.Hider.Hidden)
                                     {
                                         var seer = new PieceSeer(Context);
                                         if (seer.SeesAtLeastOneEnemy(p.MapPos, p.TeamName))
                                         {
                                             double mp = p.Attacker.CalcPower();
                                             if (mp > maxPower)
                                             {
                                                 maxPower = mp;
                                                 pieceToHit = p;
                                             }
                                         }
                                     }
                                 }
                                 if (pieceToHit != null)
                                 {
                                     // The AI's pick is stored in the pick state rather than
                                     // waiting for a player choice.
                                     Context.Machine.PickSomethingState.PickPiece = pieceToHit;
                                     return true;
                                 }
                                 return false;
                             };
            Executor = delegate
                           {
                               // Every piece is first marked invalid, then enemies of the active
                               // player are taken off the list again, leaving only enemy pieces
                               // valid to pick.
                               foreach (Piece p in Context.PieceManager)
                               {
                                   Context.GameScene.CardManager.Process.InvalidPieceList.Add(p);
                                   if (Context.GameScene.PlayerManager.AreEnemies(Context.ActivePlayer.TeamName,
                                                                                  p.TeamName))
                                       Context.GameScene.CardManager.Process.InvalidPieceList.Remove(p);
                               }
                               HeadlineSubject.Report(Resources.
                                                          MarkasUsed_Pre_Command_MarkasUsed_Pre_Command_Choose_an_Enemy_Unit_to_Mark_as_Used);
                           };
        }
    }
}
