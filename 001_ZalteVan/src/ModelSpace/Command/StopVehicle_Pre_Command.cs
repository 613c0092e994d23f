/*
 * Offers a card action that lets the player immobilize an enemy vehicle. CanDo and AIExecutor run
 * the same scan over the active team's enemies, looking for unhidden vehicles that are still
 * moving and can see at least one opposing piece. Both keep the one with the highest attack power,
 * and AIExecutor also hands that piece to the pick state. Executor instead marks every piece as an
 * invalid pick except enemy vehicles, then posts a headline prompt.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;
using Microsoft.Xna.Framework;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map;

namespace ZalteVan.ModelSpace.Command
{
  [Serializable]
  class StopVehicle_Pre_Command : ICommand
  {
    public StopVehicle_Pre_Command()
    {
      CanDo = () =>
      {
        Piece best = null;
        // The comparison is strict and starts from 0.0, so a vehicle with power 0 or less is never
        // chosen; among equal powers the first found is kept. Example: powers 3 and 5 select the
        // 5.
        double bestPower = 0.0;
        foreach (Piece piece in Context.PieceManager.GetEnemyPieces(Context.ActiveTeam))
        {
          if (piece.IsVehicle && piece.Mover.IsStillMoving() && !piece.Hider.Hidden)
          {
            var pieceSeer = new PieceSeer(Context);
            // Sight is checked from the vehicle's own position and team, meaning the vehicle must
            // see one of its enemies.
            if (pieceSeer.SeesAtLeastOneEnemy(piece.MapPos, piece.TeamName))
            {
              double power = piece.Attacker.CalcPower();
              if (power > bestPower)
              { 
                bestPower = power;
                best = piece;
              }
            }
          }
        }
        if (best != null)
        {
          return true;
        }

        return false;
      };

      AIExecutor = () =>
        {
          Piece best = null;
          double bestPower = 0.0;
          foreach (Piece piece in Context.PieceManager.GetEnemyPieces(Context.ActiveTeam))
          {
            if (piece.IsVehicle && piece.Mover.IsStillMoving() && !piece.Hider.Hidden)
            {
              var pieceSeer = new PieceSeer(Context);
              if (pieceSeer.SeesAtLeastOneEnemy(piece.MapPos, piece.TeamName))
              {
                double power = piece.Attacker.CalcPower();
                if (power > bestPower)
                {
                  bestPower = power;
                  best = piece;
                }
              }
            }
          }
          if (best != null)
          {
            // Hands the chosen vehicle to the pick state, so the AI skips the manual selection
            // that Executor sets up.
            Context.Machine.PickSomethingState.PickPiece = best;
            return true;
          }

          return false;
        };
      Executor = () =>
                   {
                     // Every piece starts out marked invalid; only enemy CohPiece vehicles are
                     // taken off the list. Unlike the scan above, this does not check movement or
                     // hiding.
                     foreach (Piece piece in Context.PieceManager)
                     {
                       Context.GameScene.CardManager.Process.InvalidPieceList.Add(piece);
                       if (Context.GameScene.PlayerManager.AreEnemies(Context.ActivePlayer.TeamName, piece.TeamName))
                       {
                         var cohPiece = piece as CohPiece;
                         if (cohPiece != null && cohPiece.IsVehicle)
                         {
                           Context.GameScene.CardManager.Process.InvalidPieceList.Remove(piece);
                         }
                       }
                     }
                     HeadlineSubject.Report(Resources.StopVehicle_Pre_Command_StopVehicle_Pre_Command_Choose_an_Enemy_Vehicle_to_Immobilize);
                   };
    }
  }
}
