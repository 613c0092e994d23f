/*
 * Defines a gun piece that reports itself as a gun and not a vehicle, reads itself back from XML,
 * and on first use gets the same kind of mover as infantry.
 */
using System;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Map.Coordinates;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ViewSpace.Drawers;
using ZalteVan.ModelSpace.Map;
using Microsoft.Xna.Framework;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace;
using System.IO;
using System.Xml.Serialization;
using ZalteVan.ViewSpace.Decals;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    [
        Serializable()
    ]
    public class CohGun : CohPiece
    {
        /// <summary>
        /// XmlSerializer needs a parameterless constructor, so this one passes nulls and a default
        /// map coordinate.
        /// </summary>
        public CohGun()
            : this(null, null, null, default(MapCoord))
        {
        }

        public CohGun(string masterName, string modelName, Model model, MapCoord hexMapPos)
            : base(masterName, modelName, model, hexMapPos)
        {
        }

        public override bool IsVehicle
        {
            get
            {
                return false;
            }
        }

        public override bool IsGun
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns null when the stream holds something other than a CohGun, or when
        /// deserialization throws, after showing the error in a message box.
        /// </summary>
        public override Piece Deserialize(XmlSerializer serializer, Stream stream)
        {
            try
            {
                return serializer.Deserialize(stream) as CohGun;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(
                    string.Format(
                        "{0}: {1}",
                        ex.Message,
                        ex.InnerException != null ? ex.InnerException.Message : string.Empty
                    )
                );
                return null;

            }
        }

        /// <summary>
        /// Left out of XML. A mover is created on first read, and setting null makes the next read
        /// create a new one.
        /// </summary>
        [XmlIgnore()]
        public sealed override IPieceMover Mover
        {
            get
            {
                if (this.m_Mover == null)
                    return this.m_Mover = new CohInfantryMover(this);

                return this.m_Mover;
            }
            set
            {
                this.m_Mover = value;
            }
        }

    }
}
