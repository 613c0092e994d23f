/*
 * Serializable record of a decal's placement parameters, from which GetDecalObject builds a
 * DecalObject.
 */
using System;
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.ViewSpace.Decals {
	[Serializable]
	public class DecalData {
		public string DecalName;
		public WorldCoord WorldCoord;
		public float Radius;
		public float SpinRate;
		public string UnitName;
		public float Angle;
		public MapCoord? VisibleCoord;

		public DecalData(string decalName, WorldCoord worldCoord, float radius, float spinRate, string unitName, float angle, MapCoord? visibleCoord) {
			DecalName = decalName;
			WorldCoord = worldCoord;
			Radius = radius;
			SpinRate = spinRate;
			UnitName = unitName;
			Angle = angle;
			VisibleCoord = visibleCoord;
		}

		/// <summary>
		/// Each call builds a new object. DecalName is not passed on; only position, radius, spin
		/// rate, unit name, angle and visible coordinate carry over.
		/// </summary>
		public DecalObject GetDecalObject() {
			return new DecalObject(WorldCoord, Radius) {
				SpinRate = SpinRate,
				UnitName = UnitName,
				Angle = Angle,
				VisibleCoord = VisibleCoord
			};
		}
	}
}
