/*
 * Defines a mortar piece that differs from its base piece only in its type flags and its XML
 * loading. The flags mark it as a mortar and as neither a vehicle nor a gun.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Map;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    [Serializable]
    public class CohMortar : CohPiece
    {
        /// <summary>
        /// XmlSerializer needs a parameterless constructor. This one chains to the full constructor
        /// with null names and model and a default MapCoord.
        /// </summary>
        public CohMortar()
            : this(null, null, null, new MapCoord())
        {
        }

        public CohMortar(string masterName, string modelName, Model model, MapCoord hexMapPos)
            : base(masterName, modelName, model, hexMapPos)
        {
        }

        public override bool IsVehicle { get { return false; } }
        public override bool IsGun { get { return false; } }
        public override bool IsMortar { get { return true; } }

        /// <summary>
        /// The `as` cast yields null if the stream holds some other type. A read failure shows a
        /// message box and also returns null, so callers must check for null.
        /// </summary>
        public override Piece Deserialize(XmlSerializer serializer, Stream stream)
        {
            try
            {
                return serializer.Deserialize(stream) as CohMortar;
            }
            catch (Exception error)
            {
                MessageBox.Show(string.Format("{0}: {1}", error.Message, error.InnerException != null ? error.InnerException.Message : string.Empty));
            }
            return null;
        }
    }
}
