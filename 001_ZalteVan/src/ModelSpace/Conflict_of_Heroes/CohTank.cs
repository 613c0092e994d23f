/*
 * Defines a tank piece that counts as a vehicle and not a gun. It creates a CohTankMover on first
 * access to Mover. It loads itself from XML, showing any failure in a message box and returning
 * null.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ZalteVan.ModelSpace.Conflict_of_Heroes { 
	[Serializable]
	public class CohTank : CohPiece{
		/// <summary>
		/// Excluded from XML, so after loading the mover is rebuilt lazily by the getter.
		/// </summary>
		[XmlIgnore]
		public sealed override IPieceMover Mover {
			get {
				if( m_Mover == null ) {
					return m_Mover = new CohTankMover(this);
				}
				return m_Mover;
			}
			set {
				m_Mover = value;
			}
		}

		/// <summary>
		/// Parameterless constructor for XmlSerializer; it passes null names and model and a
		/// default coordinate.
		/// </summary>
		public CohTank()
		  : this( null, null, null, new MapCoord() ) { }

		public CohTank( string masterName, string modelName, Model model, MapCoord hexMapPos ) :
			base( masterName, modelName, model, hexMapPos ) {
		}

		public override bool IsVehicle {
			get {
				return true;
			}
		}
		public override bool IsGun {
			get {
				return false;
			}
		}

		public override Piece Deserialize( XmlSerializer serializer, Stream stream ) {
			try {
				return serializer.Deserialize( stream ) as CohTank;
			}
			catch( Exception e ) {
				MessageBox.Show( string.Format( "{0}: {1}", e.Message, e.InnerException != null ? e.InnerException.Message : string.Empty ) );
				return null;
			}
		}
	}
}
