/*
 * Holds four per-hex result maps keyed by MapCoord: visible hexes, human-visible flags, fire hexes
 * and indirect-fire hexes; each starts empty and the readonly references are never replaced.
 */
using System.Collections.Generic;
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.ModelSpace.Map {
  public class LineOfSightResults {
    public readonly IDictionary<MapCoord, int> VisibleHexes = new Dictionary<MapCoord, int>();
    public readonly IDictionary<MapCoord, bool> HumanVisibleHexes = new Dictionary<MapCoord, bool>();
    public readonly IDictionary<MapCoord, int> FireHexes = new Dictionary<MapCoord, int>();
    public readonly IDictionary<MapCoord, int> IndirectFireHexes = new Dictionary<MapCoord, int>();
  }
}
