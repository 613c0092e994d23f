/*
 * Holds the settings for a water surface. WaterColor is kept in step with WaterColorRGB by that
 * property's setter.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Map.TerrainStuff
{
    [Serializable]
    public class WaterProperty
    {
        Vector3 m_WaterColorRGB;
        public Vector3 WaterColorRGB
        {
            get { return m_WaterColorRGB; }
            // Rebuilds WaterColor each time WaterColorRGB is set, including during
            // deserialization. XNA's float Color constructor reads each component on a 0 to 1
            // scale.
            set
            {
                m_WaterColorRGB = value;
                WaterColor = new Color(m_WaterColorRGB.X, m_WaterColorRGB.Y, m_WaterColorRGB.Z);
            }
        }

        public float Height = 0.7f;
        public float WaveLength = 0.1f, WaveHeight = 0.2f;
        public float WaveLength2 = 0.11f, WaveHeight2 = 0.2f;
        public float TimeDivisor = 6000000;
        public float WindForce = 10, WindForce2 = 10.1f;
        public Vector3 WindDirection = new Vector3(1, 0,1);
        public float Dullness = 0.3f;
        public string BumpMapFilename;

        /// <summary>
        /// WaterColor is excluded from both binary and XML serialization, and is recreated from
        /// WaterColorRGB instead.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public Color WaterColor = new Color((byte)0, (byte)0, (byte)0);

        public WaterProperty()
        {
            WaterColorRGB = new Vector3(0,0,0);
            // Replaces the field initializer's (1,0,1) with (1,0,2) and normalizes it in place.
            // Its length is √5, so the direction becomes about (0.447, 0, 0.894).
            WindDirection = new Vector3(1, 0, 2);
            WindDirection.Normalize();
        }
    }
}
