/*
 * Pairs an LTrees tree with the world matrix that places it and the map view association it
 * belongs to. Each placed copy of a shared tree keeps its own transform this way.
 */
using LTreesLibrary.Trees;
using Microsoft.Xna.Framework;
using ZalteVan.Controllers;

namespace ZalteVan.ViewSpace.Trees
{
    public class SimpleTreeInstance
    {
        public SimpleTree SimpleTree;
        public Matrix WorldMatrix;
        public MapViewAssociation MapViewAssociation;

        public SimpleTreeInstance(SimpleTree simpleTree, Matrix worldMatrix, MapViewAssociation mapViewAssociation)
        {
            this.SimpleTree = simpleTree;
            this.WorldMatrix = worldMatrix;
            this.MapViewAssociation = mapViewAssociation;
        }
    }
}
