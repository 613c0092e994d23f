/*
 * A serializable set of lighting and material values with fixed defaults. Separate groups cover
 * terrain, scenery, units and skinned units, giving shininess, specular power, ambient and light
 * colours, plus one light angle in degrees.
 */
using System;
using Microsoft.Xna.Framework;

namespace ZalteVan.ViewSpace.Lighting
{
	[Serializable]
	public class LightData
	{
		public float TerrainShininess = 0.5f;
		public float TerrainSpecPower = 10.0f;
    public float TerrainAmbience = 0.05f;

		public float Light2AngleDegrees = 80.0f;

    public Vector4 SceneryLightColor = new Vector4( 1.0f, 1.0f, 1.0f, 1.0f);
    public Vector4 SceneryAmbientColor = new Vector4(0.5f, 0.5f, 0.5f, 1.0f );
    public float SceneryShininess = 4.0f;
    public float ScenerySpecularPower = 10.0f;

    public Vector4 UnitAmbientColor = new Vector4(0.6f, 0.6f, 0.6f, 1.0f);
    public float UnitShininess = 4.8f;
    public float UnitSpecularPower = 48.0f;

    public Vector3 SkinUnitSpecularColor = new Vector3(0.3f, 0.3f, 0.3f);
    public float SkinUnitSpecularPower = 2.0f;
    public Vector3 SkinUnitAmbient = new Vector3(0.8f);
	}
}
