/*
 * A squad piece that is never a vehicle or a gun, reads itself back from XML, and creates a
 * CohInfantryMover the first time Mover is read.
 */
#region

using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using global::ZalteVan.ModelSpace.Map.Coordinates;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.AI;
using ZalteVan.ModelSpace.Pieces;

#endregion

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    [Serializable]
    public class CohSquad : CohPiece
    {
        #region Constructors

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; it passes nulls and a default
        /// MapCoord to the full constructor.
        /// </summary>
        public CohSquad()
            : this(null, null, null, new MapCoord())
        {
        }

        public CohSquad(string masterName, string modelName, Model model, MapCoord hexMapPos)
            : base(masterName, modelName, model, hexMapPos)
        {
        }

        #endregion

        /// <summary>
        /// A failed read shows the exception message, plus any inner message, in a message box and
        /// returns null. A stream holding another type also yields null through as.
        /// </summary>
        public override Piece Deserialize(XmlSerializer serializer, Stream stream)
        {
            try
            {
                return serializer.Deserialize(stream) as CohSquad;
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("{0}: {1}", e.Message,
                                              e.InnerException != null ? e.InnerException.Message : string.Empty));
                return null;
            }
        }

        public override bool IsVehicle
        {
            get { return false; }
        }

        public override bool IsGun
        {
            get { return false; }
        }

        #region Properties

        /// <summary>
        /// Mover is excluded from XML, so after deserializing, the getter builds a fresh
        /// CohInfantryMover on first read. Assigning null makes the next read build another.
        /// </summary>
        [XmlIgnore]
        public sealed override IPieceMover Mover
        {
            get { return m_Mover ?? (m_Mover = new CohInfantryMover(this)); }
            set { m_Mover = value; }
        }

        #endregion
    }
}
