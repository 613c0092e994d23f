/*
 * Describes a text label placed at a map coordinate, with colour, height and scale. It defaults to
 * white, height 5 and scale 1. The string U and V properties convert the coordinate to and from
 * text. The byte R, G and B properties edit single colour channels.
 */
using System;
using System.Diagnostics;
using ZalteVan.ModelSpace.Map.Coordinates;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Scenarios
{
	[Serializable]
	[DebuggerDisplay("Name = {Message}")]
	public class MapTag
	{
		public MapCoord MapPos;
		public string Message { get; set; }
		/// <summary>
		/// Color is a struct, so R, G and B write to this field directly; changing a channel
		/// through the Color property would change only a copy.
		/// </summary>
		private Color m_Color;
		public Color Color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}
		public float Height {get;set;}
		public float Scale {get;set;}
		public string U
		{
			get
			{
				return System.Convert.ToString(MapPos.U);
			}
			set
			{
				MapPos.U = (float) System.Convert.ToDouble(value);
			}
		}

		public string V
		{
			get
			{
				return System.Convert.ToString(MapPos.V);
			}
			set
			{
				MapPos.V = (float)System.Convert.ToDouble(value);
			}
		}
		public byte R
		{
			get
			{
				return m_Color.R;
			}
			set
			{
				m_Color.R = value;
			}
		}
		public byte G
		{
			get
			{
				return m_Color.G;
			}
			set
			{
				m_Color.G = value;
			}
		}
		public byte B
		{
			get
			{
				return m_Color.B;
			}
			set
			{
				m_Color.B = value;
			}
		}

		public MapTag()
		{
			Color = Color.White;
			Height = 5.0f;
			Scale = 1.0f;
		}

		public void Validate()
		{
		}
	}
}
