/*
 * Line-of-sight preview toggled from the hex under the pointer for a local human: first call shows
 * that hex's view in the fog texture with an eyeball decal, a second call on the same hex restores
 * the normal view.
 */
using System;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Decals;

namespace ZalteVan.ModelSpace.Command
{
    public class TestLOS_Command : ICommand
    {
        /// <summary>
        /// Remembers the previously tested hex; null means no preview is showing.
        /// </summary>
        public MapCoord? LastMapCoord = null;
        public TestLOS_Command()
        {
            Executor = delegate
                           {
                               // No preview for remote or AI players; a null active player is
                               // allowed through.
                               if (Context.ActivePlayer != null && !Context.ActivePlayer.IsHumanAndLocal) return;
                               MapCoord mapCoord = Context.GameScene.Terrain.PointerMapCoord;
                               MapCoord curPos = mapCoord;
                               // Picking the same hex again turns the preview off instead of
                               // rebuilding it.
                               if (LastMapCoord != null && curPos == LastMapCoord)
                               {
                                   ClearTheEyeball();
                                   LastMapCoord = null;
                                   return;
                               }
                               Context.GameScene.LineOfSight.Clear();
                               Context.GameScene.LineOfSight.Build(Context, mapCoord);
                               // Visible hexes are copied into FireHexes only while the fog
                               // texture is built, then cleared so later fire checks do not see
                               // them.
                               foreach (MapCoord key in Context.GameScene.LineOfSight.VisibleHexes.Keys)
                               {
                                   Context.GameScene.LineOfSight.FireHexes.Add(key, 1);
                               }

                               Context.GameScene.Terrain.BuildFowTexture(Context.GameScene.LineOfSight, Context.GameScene.HexMap.MoveSelection);
                               Context.GameScene.LineOfSight.FireHexes.Clear();
                               LastMapCoord = mapCoord;
                               Context.GameScene.GameWorld.DecalManager.ClearDecals(x => x.Name.Contains("EyeballDecal"));
                               // Decal is offset by half a hex and raised 0.5 on the second axis
                               // from the hex's world coordinate.
                               Context.GameScene.GameWorld.DecalManager.AddDecal("EyeballDecal", new DecalObject((WorldCoord)curPos + WorldCoord.GetHexSizeInWorldCoord()*0.5f + new WorldCoord(0, 0.5f, 0), 2.5f));
                           };
        }

        /// <summary>
        /// Removes the eyeball and rebuilds either the moving piece's movement and LOS or the
        /// active team's LOS.
        /// </summary>
        public static void ClearTheEyeball()
        {
            Context.GameScene.GameWorld.DecalManager.ClearDecals(x => x.Name.Contains("EyeballDecal"));
            if (Context.MovingPiece != null)
            {
                Context.RebuildMoveAndLOSForPiece(Context.MovingPiece);
            }
            else
            {
                Context.RebuildLOS(Context.ActiveTeam);
            }
        }
    }
}
