/*
 * Lets the active player choose a mine to defuse next to one of their pieces. CanDo and the AI
 * path scan each hex that has properties for a mine visible both to an enemy team and to the
 * active player, with an adjacent own piece whose hex holds no enemy. The AI path also stores the
 * first such hex as its pick. The executor instead marks every hex invalid, re-enables hexes with
 * a mine the active player sees and an adjacent clear own piece, hands that set to the card
 * process, rebuilds line of sight and prompts the player.
 */
using System;
using ZalteVan.ModelSpace.Info;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Command {
    [Serializable]
    class DefuseLandMine_Pre_Command : ICommand {
        public DefuseLandMine_Pre_Command() {
            // Returns true at the first qualifying hex and false when none qualify, including when
            // PropertyCoordList is empty.
            CanDo = new Permitter(() => {
                //Find tiles with undetected mines
                foreach (var coord in Context.HexMap.PropertyCoordList) {
                    var hexProperty = Context.HexMap.GetProp(coord);
                    // Reset for each hex. It is set when at least one enemy team of the active
                    // player can see the mine, and is never cleared inside the team loop.
                    bool mineDetectedByTeam = false;
                    //For each team, check for mines.
                    foreach (var team in Context.PlayerManager.GetEnemyTeams(Context.ActivePlayer.TeamName)) {
                        // Each clause tests a different mine count (any, foot, vehicle) but reads
                        // visibility from the AnyMine entry. A hex with only a foot mine therefore
                        // passes when its AnyMine entry is visible to the team.
                        if ((hexProperty[HexProperty.Types.AnyMine].Number > 0 &&
                                hexProperty[HexProperty.Types.AnyMine].IsVisibleTo(team)) ||
                            (hexProperty[HexProperty.Types.FootMine].Number > 0 &&
                                hexProperty[HexProperty.Types.AnyMine].IsVisibleTo(team)) ||
                            (hexProperty[HexProperty.Types.VehicleMine].Number > 0 &&
                                hexProperty[HexProperty.Types.AnyMine].IsVisibleTo(team))
                                ) {
                            mineDetectedByTeam = true;
                        }
                    }
                    if (mineDetectedByTeam) {
                        // Second gate: the active player, given by name and active team, must see
                        // the mine too, under the same three-count test.
                        if ((hexProperty[HexProperty.Types.AnyMine].Number > 0 &&
                                hexProperty[HexProperty.Types.AnyMine].IsVisibleTo(Context.ActivePlayer.Name, Context.ActiveTeam)) ||
                            (hexProperty[HexProperty.Types.FootMine].Number > 0 &&
                                hexProperty[HexProperty.Types.AnyMine].IsVisibleTo(Context.ActivePlayer.Name, Context.ActiveTeam)) ||
                            (hexProperty[HexProperty.Types.VehicleMine].Number > 0 &&
                                hexProperty[HexProperty.Types.AnyMine].IsVisibleTo(Context.ActivePlayer.Name, Context.ActiveTeam))
                        ) {
                            foreach (var piece in Context.PieceManager) {
                                // A piece qualifies when the active player owns it by name, it is
                                // exactly one hex from the mine by MapCoord.Dist, and no enemy is
                                // reported on its own hex. A piece on the mine hex itself, at
                                // distance 0, does not count.
                                if (piece.PlayerName == Context.ActivePlayer.Name &&
                                    MapCoord.Dist(piece.MapPos, coord) == 1 &&
                                    !Info.Info.IsEnemyHere(Context, Context.ActivePlayer, piece.MapPos)
                                ) {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            });
            // Repeats the CanDo scan so the AI can act on the hex it finds.
            AIExecutor = new AIInvoker(() => {
                //Find tiles with undetected mines
                foreach (var coord in Context.HexMap.PropertyCoordList) {
                    var hexProperty = Context.HexMap.GetProp(coord);
                    bool mineDetectedByTeam = false;
                    //For each team, check for mines.
                    foreach (var team in Context.PlayerManager.GetEnemyTeams(Context.ActivePlayer.TeamName)) {
                        if ((hexProperty[HexProperty.Types.AnyMine].Number > 0 &&
                                hexProperty[HexProperty.Types.AnyMine].IsVisibleTo(team)) ||
                            (hexProperty[HexProperty.Types.FootMine].Number > 0 &&
                                hexProperty[HexProperty.Types.AnyMine].IsVisibleTo(team)) ||
                            (hexProperty[HexProperty.Types.VehicleMine].Number > 0 &&
                                hexProperty[HexProperty.Types.AnyMine].IsVisibleTo(team))
                                ) {
                            mineDetectedByTeam = true;
                        }
                    }
                    if (mineDetectedByTeam) {
                        if ((hexProperty[HexProperty.Types.AnyMine].Number > 0 &&
                                hexProperty[HexProperty.Types.AnyMine].IsVisibleTo(Context.ActivePlayer.Name, Context.ActiveTeam)) ||
                            (hexProperty[HexProperty.Types.FootMine].Number > 0 &&
                                hexProperty[HexProperty.Types.AnyMine].IsVisibleTo(Context.ActivePlayer.Name, Context.ActiveTeam)) ||
                            (hexProperty[HexProperty.Types.VehicleMine].Number > 0 &&
                                hexProperty[HexProperty.Types.AnyMine].IsVisibleTo(Context.ActivePlayer.Name, Context.ActiveTeam))
                        ) {
                            foreach (var piece in Context.PieceManager) {
                                if (piece.PlayerName == Context.ActivePlayer.Name &&
                                    MapCoord.Dist(piece.MapPos, coord) == 1 &&
                                    !Info.Info.IsEnemyHere(Context, Context.ActivePlayer, piece.MapPos)
                                ) {
                                    // Records the first qualifying hex as the AI's pick hex before
                                    // reporting success.
                                    Context.Machine.PickSomethingState.PickHex = coord;
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            });
            Executor = new Invoker(() => {
                // Clearing the set and then adding every indexed hex makes all hexes unpickable by
                // default. Only hexes re-enabled below stay pickable.
                Context.GameScene.LineOfSight.InvalidHexes.Clear();
                foreach (var coord in Context.HexMap.GetAllCoordsInIndex()) {
                    Context.GameScene.LineOfSight.InvalidHexes.Add(coord);
                }
                //Find tiles with undetected mines
                foreach (var coord in Context.HexMap.PropertyCoordList) {
                    var hexProperty = Context.HexMap.GetProp(coord);
                    // Unlike CanDo, this pass does not require an enemy team to see the mine.
                    // Visibility to the active player and an adjacent own piece clear of enemies
                    // are enough.
                    if ((hexProperty[HexProperty.Types.AnyMine].Number > 0 &&
                            hexProperty[HexProperty.Types.AnyMine].IsVisibleTo(Context.ActivePlayer.Name, Context.ActiveTeam)) ||
                        (hexProperty[HexProperty.Types.FootMine].Number > 0 &&
                            hexProperty[HexProperty.Types.AnyMine].IsVisibleTo(Context.ActivePlayer.Name, Context.ActiveTeam)) ||
                        (hexProperty[HexProperty.Types.VehicleMine].Number > 0 &&
                            hexProperty[HexProperty.Types.AnyMine].IsVisibleTo(Context.ActivePlayer.Name, Context.ActiveTeam))
                    ) {
                        foreach (var piece in Context.PieceManager) {
                            if (piece.PlayerName == Context.ActivePlayer.Name &&
                                MapCoord.Dist(piece.MapPos, coord) == 1 &&
                                !Info.Info.IsEnemyHere(Context, Context.ActivePlayer, piece.MapPos)
                            ) {
                                // Taking the hex out of the invalid set is what lets the player
                                // pick it.
                                Context.GameScene.LineOfSight.InvalidHexes.Remove(coord);
                            }
                        }
                    }
                }
                // Runs after the scan, so the card process receives the final invalid set.
                Context.GameScene.CardManager.Process.AddToInvalidHex(Context.GameScene.LineOfSight.InvalidHexes);
                Context.RebuildLOS();
                // Prompts the player, through the headline, to click a land mine to defuse.
                HeadlineSubject.Report(Resources.DefuseLandMine_Pre_Command_DefuseLandMine_Pre_Command_Click_to_Defuse_a_Land_Mine);
            });
        }
    }
}
