/*
 * Prepares the lay-land-mine action. CanDo and AIExecutor both use the same test: for each squad
 * of the active player, find the nearest enemy and check whether it is 2 to 4 hexes away. The AI
 * path then picks a neighbouring hex for the mine. Executor works out which hexes the player may
 * pick. It passes the resulting invalid-hex set to the card process, rebuilds line of sight and
 * reports a headline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Info;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Players;
using ZalteVan.DORVADEX;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Command
{
  [Serializable]
  class LayLandMine_Pre_Command : ICommand
  {
    public LayLandMine_Pre_Command()
    {
      // Returns true as soon as one squad qualifies. If the player has no squads or there are no
      // enemies, enemyDist never leaves InfiniteDist and the result is false.
      this.CanDo = new Permitter(() =>
      {
        foreach (Piece piece in ICommand.Context.PieceManager.GetPiecesOfPlayer((PlayerName)ICommand.Context.ActivePlayer).Where(x => x.IsSquad == true))
        {
          Piece pcClosestEnemy = null;

          float enemyDist = CohConstants.InfiniteDist;

          foreach (Piece pcEnemy in ICommand.Context.PieceManager.GetEnemyPieces(ICommand.Context.ActiveTeam))
          {
            float dist = MapCoord.Dist(piece.MapPos, pcEnemy.MapPos);

            // The strict comparison keeps the first enemy found when two are equally near.
            if (dist < enemyDist)
            {
              enemyDist = dist;
              pcClosestEnemy = pcEnemy;
            }
          }

          // Both bounds are inclusive. For example, a nearest enemy at 2 or at 4 qualifies, while
          // one at 1 or 5 sends the loop on to the next squad.
          if (enemyDist >= 2f && enemyDist <= 4f)
          {
            if (pcClosestEnemy != null) 
              return true;
          }
        }
        return false;
      });

      // Stops at the first squad that yields a usable hex, so later squads are not examined.
      this.AIExecutor = new AIInvoker(() =>
      {
        // For each squad the closest enemy is searched; if it is at the right distance, the mine goes on the squad's neighbor hex closest to that enemy.
        foreach (Piece piece in ICommand.Context.PieceManager.GetPiecesOfPlayer((PlayerName)ICommand.Context.ActivePlayer).Where(x => x.IsSquad == true))
        {
          Piece pcClosestEnemy = null;

          // First we search the closest enemy from this squad
          float enemyDist = CohConstants.InfiniteDist;

          foreach (Piece pcEnemy in ICommand.Context.PieceManager.GetEnemyPieces(ICommand.Context.ActiveTeam))
          {
            float dist = MapCoord.Dist(piece.MapPos, pcEnemy.MapPos);

            if (dist < enemyDist)
            {
              enemyDist = dist;
              pcClosestEnemy = pcEnemy;
            }
          }

          // If the minimum distance is right we search the neighbor hexes to see, where is the right place to lay the mine
          if (enemyDist >= 2f && enemyDist <= 4f)
          {
            if (pcClosestEnemy != null)
            {
              // Now take all direct neighbors of our squad
              var allTargets = from c in ICommand.Context.HexMap.GetNeighborList(piece.MapPos, 1) select c;

              // Take the neighbor with the lowest distance to the enemy
              var desiredPos = allTargets.SafeAggregate((least, x) => { return pcClosestEnemy.MapPos.Dist(x) < pcClosestEnemy.MapPos.Dist(least) ? x : least; });

              // A nearest neighbour for which IsClear() is true is skipped, and the search
              // continues with the next squad rather than trying another neighbour.
              if (!desiredPos.IsClear())
              {
                // PickHex is the only output besides the return value; it hands the chosen hex to
                // the pick state.
                ICommand.Context.Machine.PickSomethingState.PickHex = desiredPos;
                return true;
              }
            }
          }
        }
        return false;
      });

      // Builds the set of forbidden hexes by subtraction: every hex starts invalid, and hexes that
      // meet all conditions are removed.
      this.Executor = new Invoker(() =>
      {
        // Cleared first so hexes left from an earlier use do not remain in the set.
        ICommand.Context.GameScene.LineOfSight.InvalidHexes.Clear();
        foreach (MapCoord t_targetCoord in ICommand.Context.HexMap.GetAllCoordsInIndex())
        {
          ICommand.Context.GameScene.LineOfSight.InvalidHexes.Add(t_targetCoord);
        }

        foreach (MapCoord t_targetCoord in ICommand.Context.HexMap.GetAllCoordsInIndex())
        {
          HexProperty t_hex = ICommand.Context.HexMap.GetProp(t_targetCoord);

          // A hex can be freed only if it has no property record or all three mine counts are zero
          // or below. It is then freed when any squad of the active player is exactly one hex away
          // and no enemy is on that squad's own hex.
          if (t_hex == null || (t_hex[HexProperty.Types.AnyMine].Number <= 0 && t_hex[HexProperty.Types.FootMine].Number <= 0 && t_hex[HexProperty.Types.VehicleMine].Number <= 0))
          {
            foreach (Piece pc in ICommand.Context.PieceManager)
            {
              if (pc.PlayerName == ICommand.Context.ActivePlayer.Name)
                if (pc.IsSquad == true)
                  if (Map.Coordinates.MapCoord.Dist(pc.MapPos, t_targetCoord) == 1)
                    if (Info.Info.IsEnemyHere(ICommand.Context, ICommand.Context.ActivePlayer, pc.MapPos) == false)
                      ICommand.Context.GameScene.LineOfSight.InvalidHexes.Remove(t_targetCoord);
            }
          }
        }

        // The set is handed over and line of sight rebuilt only after the set is complete.
        ICommand.Context.GameScene.CardManager.Process.AddToInvalidHex(ICommand.Context.GameScene.LineOfSight.InvalidHexes);
        ICommand.Context.RebuildLOS();

        ICommand.HeadlineSubject.Report(Resources.LayLandMine_Pre_Command_LayLandMine_Pre_Command_Click_to_Lay_Land_Mine);
      });
    }
  }
}
