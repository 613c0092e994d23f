/*
 * Builds a command whose deferred action scatters crater decals around a hex. For fire with no
 * attacker, or from a mortar, it also lays one scorch decal at the hex center and removes nearby
 * shrub billboards. Nothing is drawn in the constructor: the lambda stored in Executor captures
 * the constructor arguments and does the work when invoked.
 */
using ZalteVan.Controllers.GameScene;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Decals;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX.RandomNumbers;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.ComponentModel;

namespace ZalteVan.ModelSpace.Command
{
    public class CreateCraters_Command : ICommand
    {
        /// <summary>
        /// Pairs a decal texture name with a base size and a roll. When drawn, the roll is
        /// multiplied by a random float twice and both results are added to the base size.
        /// </summary>
        [Localizable(false)]
        class NameAndSize
        {
            public readonly string Filename;
            public readonly float Size;
            public readonly float Roll;

            public NameAndSize(string filename, float size, float roll)
            {
                Filename = filename;
                Size = size;
                Roll = roll;
            }
        }

        readonly List<NameAndSize> MortarList;
        readonly List<NameAndSize> TankList;
        readonly List<NameAndSize> ObArtyList;
        
        public CreateCraters_Command(BillboardManagerManager bmm, Piece attacker, GameScene gameScene, MapCoord coord, int noCraters, float baseSize, float sizeVariant)
        {
            MortarList = new List<NameAndSize>
            {
                new NameAndSize("Scorch02_Mortar", 4.5f, 1),
                new NameAndSize("Scorch04_Mortar", 4.5f, 1)
            };

            TankList = new List<NameAndSize>()
            {
                new NameAndSize("Scorch01_Tank",8,0),
                new NameAndSize("Scorch03_Tank",4.5f,1),
                new NameAndSize("Scorch06_Tank",8,0),
                new NameAndSize("Scorch07_Tank",8,0),
                new NameAndSize("Scorch08_Tank",8,0),
                new NameAndSize("Scorch09_Tank",8,0)
            };

            ObArtyList = new List<NameAndSize>
            {
                new NameAndSize("Scorch05_OBArty", 3f, 2),
                new NameAndSize("Scorch10_OBArty", 3f, 2)
            };
            Invoker exeInvoker = new Invoker(() =>
            {
                for (int i = 0; i < noCraters; i++)
                {
                    // Each crater is placed at the hex's world coordinate plus a random offset
                    // from RandomHexBox. Its size is baseSize plus sizeVariant times a random
                    // float.
                    WorldCoord b = WorldCoord.RandomHexBox();

                    gameScene.GameWorld.DecalManager.AddDecal("Crater_01_diff", 
                        new DecalObject((WorldCoord) coord + b, baseSize + sizeVariant*FluffyRandGen.NextFloat())
                        {VisibleCoord = coord});
                }

                // craters at target location.
                {
                    // With no attacker, the OB artillery list is used, and a mortar attacker uses
                    // the mortar list. Any other attacker leaves nameAndSize null, so no scorch
                    // decal is placed and no shrubs are removed.
                    NameAndSize nameAndSize = null;
                    if (attacker == null)
                        nameAndSize = ObArtyList.GetSingleRandom(FluffyRandGen.GetRandom());
                    else if (attacker.IsMortar)
                        nameAndSize = MortarList.GetSingleRandom(FluffyRandGen.GetRandom());
                        
                    if(nameAndSize != null)
                    {
                        // Shifts the hex's world coordinate by half a hex size to get the scorch
                        // center, which is used for both the decal and the shrub distance test.
                        WorldCoord center = (WorldCoord) coord + WorldCoord.GetHexSizeInWorldCoord()*.5f;
                        // Example: an OB artillery entry (size 3, roll 2) with draws 0.5 and 0.25
                        // gives 3 + 1 + 0.5 = 4.5.
                        float size = nameAndSize.Size + nameAndSize.Roll*FluffyRandGen.NextFloat() + nameAndSize.Roll*FluffyRandGen.NextFloat();
                        gameScene.GameWorld.DecalManager.AddDecal(nameAndSize.Filename, 
                            new DecalObject(center, size)
                                                                {Angle = FluffyRandGen.NextFloat()*MathHelper.TwoPi,
                                                                VisibleCoord = coord});
                        Vector3 vcenter = new Vector3(center.x, center.y, center.z);

                        // Removes shrub billboards whose position lies within 1.1 times the scorch
                        // size of its center; a size of 4.5 gives a radius of 4.95.
                        bmm.Remove((bb)=> bb.BillboardOptions.IsShrub, 
                            (x) => (x.Position - vcenter).Length() <= size*1.1f);
                    }
                }
            });
            Executor = exeInvoker;
        }
    }
}
