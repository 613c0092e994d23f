/*
 * Keeps a set of selected hexes, each mapped to the world matrix used to draw a selection model
 * over it. Select asks the map's measure where the hex is placed and lifts that placement
 * slightly; a hex the measure cannot place is not added. Draw renders the model given through
 * SetModel once for each selected hex. CalcInverseRegion builds a new selection from the map's
 * hexes that are not in this one, and MoveMapSelect keeps the same set but draws nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ViewSpace.Cameras;

namespace ZalteVan.ModelSpace.Map
{
    /// <summary>
    /// A set of selected hexes, each stored with the world matrix used to draw
    /// its selection model.
    /// </summary>
    public class MapSelect
    {
        /// <summary>
        /// The keys are the selection, and a coordinate appears at most once, so selecting a hex
        /// twice just replaces its matrix.
        /// </summary>
        readonly Dictionary<MapCoord, Matrix> HexesWorldCoord;

        public Color TextureShadeColorForExtraList { get; set; }

        Model SelectionModel;

        readonly IHexMap HexMap;

        public MapSelect(IHexMap hexMap)
        {
            this.HexesWorldCoord = new Dictionary<MapCoord, Matrix>();
            this.HexMap = hexMap;
        }

        public void SetModel(Model m)
        {
            this.SelectionModel = m;
        }

        public IEnumerator<MapCoord> GetEnumerator()
        {
            return this.HexesWorldCoord.Keys.GetEnumerator();
        }

        public IEnumerable<MapCoord> GetEnumerable()
        {
            return this.HexesWorldCoord.Keys;
        }

        /// <summary>
        /// Select a hex.
        /// </summary>
        /// <param name="c"></param>
        public void Select(MapCoord c)
        {
            Matrix? m = this.HexMap.Measure.CalcWorldMatrixForThingOnHex(c);
            if (m != null)
            {
                // Multiplying on the right applies the translation after the hex placement,
                // lifting the model 0.3 units along world y.
                m *= Matrix.CreateTranslation(0, 0.3f, 0);
                this.HexesWorldCoord[c] = m.Value;
            }
        }

        /// <summary>
        /// Unselect a hex.
        /// </summary>
        /// <param name="c"></param>
        public void Unselect(MapCoord c)
        {
            // Removing a hex that is not selected does nothing.
            this.HexesWorldCoord.Remove(c);
        }

        public void Toggle(MapCoord c)
        {
            if (IsSelected(c))
            {
                this.Unselect(c);
            }
            else
            {
                this.Select(c);
            }
        }

        public int Count
        {
            get { return this.HexesWorldCoord.Count(); }
        }

        public bool IsSelected(MapCoord c)
        {
            Matrix m = Matrix.Identity;
            // Only whether the key is present matters; the matrix read out is discarded.
            if (HexesWorldCoord.TryGetValue(c, out m))
                return true;
            return false;
        }
        
        public void Clear()
        {
            this.HexesWorldCoord.Clear();
        }

        public virtual void Draw(QuakeCamera fpsCam)
        {
            // Nothing is drawn until SetModel has supplied a model.
            if (this.SelectionModel == null)
                return;
            var HexList = this.HexesWorldCoord.Keys;
            foreach (MapCoord hpd in HexList)
            {
                Matrix mapPositionMatrix = this.HexesWorldCoord[hpd];
                var transforms = new Matrix[this.SelectionModel.Bones.Count];
                this.SelectionModel.CopyAbsoluteBoneTransformsTo(transforms);

                foreach (ModelMesh mesh in this.SelectionModel.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.EnableDefaultLighting();
                        // Each mesh's bone transform is combined with the hex matrix, so the model
                        // keeps its own layout while being placed at the hex.
                        effect.World = transforms[mesh.ParentBone.Index] * mapPositionMatrix;
                        effect.View = fpsCam.ViewMatrix;
                        effect.Projection = fpsCam.ProjectionMatrix;
                    }
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// Membership is tested against this selection, while the result is built on the map passed
        /// in. Every coordinate in that map's index that is not selected here, and that the map's
        /// measure can place, ends up selected in the result.
        /// </summary>
        public MapSelect CalcInverseRegion(IHexMap map )
        {
            MapSelect result = new MapSelect(map);
            IList<MapCoord> allCoords = map.GetAllCoordsInIndex();
            foreach (MapCoord c in allCoords)
            {
                if (!IsSelected(c))
                    result.Select(c);
            }
            return result;
        }
    }

    /// <summary>
    /// This is an overriden version of MapSelect with a Draw method that doesn't
    /// visibly change the selected hexes.
    /// </summary>
    public class MoveMapSelect : MapSelect
    {
        public MoveMapSelect(IHexMap hexMap) : base(hexMap) { }

        public override void Draw(QuakeCamera fpsCam) { }
    }
}
