/*
 * Leaves a scorch decal where a piece is destroyed, built as a command whose Executor runs later.
 * When executed for a vehicle, a gun or no defender at all, it picks a random tank scorch, rolls
 * its size and places it with a random rotation. It then removes the shrub billboards under it.
 * For any other defender it does nothing.
 */
using System.Collections.Generic;
using ZalteVan.Controllers;
using ZalteVan.Controllers.GameScene;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Decals;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX.RandomNumbers;
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.Command
{
    public class CreateDeathScorch_Command : ICommand
    {
        private readonly List<NameAndSize> TankList;

        public CreateDeathScorch_Command(
            PersistentDecals persistentDecals,
            BillboardManagerManager bmm,
            Piece defender, 
            GameScene gameScene,
            MapCoord coord)
        {
            // Each entry gives a decal name, a base size and a roll that scales two random
            // additions to that size.
            this.TankList = new List<NameAndSize>()
                            {
                                new NameAndSize("Scorch01_Tank", 1.5f, 0.75f),
                                new NameAndSize("Scorch03_Tank", 1.5f, 1.0f),
                                new NameAndSize("Scorch06_Tank", 1.5f, 0.75f),
                                new NameAndSize("Scorch07_Tank", 1.5f, 0.75f),
                                new NameAndSize("Scorch08_Tank", 1.5f, 0.75f),
                                new NameAndSize("Scorch09_Tank", 1.5f, 0.75f)
                            };


            {
                Invoker a = null;
                // The constructor only captures its arguments in this delegate; no decal is made
                // until the Executor runs.
                base.Executor = (a ?? (a = new Invoker(delegate ()
               {
                  
                   NameAndSize usedThis = null;
                   if (defender == null)
                   {
                       // pick one at random
                       usedThis = TankList.GetSingleRandom(FluffyRandGen.GetRandom());
                   }
                   else if (defender.IsVehicle || defender.IsGun)
                   {
                       // pick one at random
                       usedThis = TankList.GetSingleRandom(FluffyRandGen.GetRandom());
                   }

                   // usedThis stays null for a defender that is neither a vehicle nor a gun, which
                   // skips everything below.
                   if (usedThis != null)
                   {
                       // The map coordinate is converted to world coordinates and offset by half
                       // of GetHexSizeInWorldCoord. Both the decal and the shrub clearing use this
                       // point.
                       var eapStyleCoords = (WorldCoord) coord + (WorldCoord.GetHexSizeInWorldCoord()*0.5f);

                       // Size is the base plus two rolls. With draws of 0.4 and 0.7, Scorch03_Tank
                       // gives 1.5 + 1.0*0.4 + 1.0*0.7 = 2.6, and for a gun 2.6 * 0.6 = 1.56.
                       float size = usedThis.Size + usedThis.Roll * FluffyRandGen.NextFloat() + usedThis.Roll * FluffyRandGen.NextFloat();

                       // Guns are small
                       if (defender != null && defender.IsGun)
                       {
                           size *= 0.6f;
                       }

                       gameScene.GameWorld.DecalManager.AddPersistentDecal(usedThis.Name,
                                                                  new DecalObject(eapStyleCoords, size)
                                                                      {
                                                                          // Make a random orientation around the y axis
                                                                          Angle = FluffyRandGen.NextFloat()*MathHelper.TwoPi
                                                                      },
                                                                  persistentDecals);


                     
                       // Shrubs are cleared out to 1.2 times the final size, so a gun's smaller
                       // scorch clears a smaller area: a size of 2.6 clears within 3.12, and 1.56
                       // within 1.872.
                       Vector3 center = new Vector3(eapStyleCoords.x, eapStyleCoords.y, eapStyleCoords.z);
                       // And now remove any shrubs that happen to be under the tank.
                       bmm.Remove(
                           bb => bb.BillboardOptions.IsShrub,
                           x => (x.Position - center).Length() <= size * 1.2f);
                       return;
                   }
               })));
            }
        }

        /// <summary>
        /// An entry in the scorch table; Roll is multiplied by each random draw added to Size.
        /// </summary>
        private class NameAndSize
        {
            public string Name;
            public float Size;
            public float Roll;

            public NameAndSize(string name, float size, float roll)
            {
                this.Name = name;
                this.Size = size;
                this.Roll = roll;
            }
        }
    }
}
