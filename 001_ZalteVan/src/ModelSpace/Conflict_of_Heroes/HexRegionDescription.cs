/*
 * Describes a hex-map placement region by an optional script, four boundary coordinates, two
 * coordinate lists and an invert flag. When ReferenceName resolves through the static
 * GetReferencedRegionHandler, comparison and placement calls are handed to the resolved region.
 * ApplyRnfPlacementScript writes the refused hexes into LineOfSight.InvalidHexes by running the
 * script, boundary filters, also-at list, only-at list and inversion, in that order. It then warns
 * if no hex is left and rebuilds fog of war for a human player. RnfPlacementScriptToMapSelect runs
 * the same steps into a MapSelect and returns its complement.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.Properties;
using ZalteVan.DORVADEX.Collections;
using ZalteVan.DORVADEX.Script;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace ZalteVan.ModelSpace.Conflict_of_Heroes {
    /// <summary>
    /// Serializable, so the public fields and auto-properties are the stored form of a region; a
    /// null or IsClear() boundary and a null or empty list each mean that rule is off.
    /// </summary>
    [Serializable]
    public class HexRegionDescription {
        /// <summary>
        /// Matched against another region's ReferenceName in IsSameRegionAsNoReference, not
        /// compared field by field.
        /// </summary>
        public string Name;
        public string ScriptFilename { get; set; }
        /// <summary>
        /// When non-empty and the handler returns a region, that region replaces this one in
        /// comparison and placement.
        /// </summary>
        public string ReferenceName;
        public bool InvertRegion { get; set; }
        /// <summary>
        /// Each boundary refuses every hex not on its named side of the line through it; set
        /// together they intersect, so North and East leave only hexes above and right of both
        /// lines.
        /// </summary>
        public MapCoord EnterNorthOf;
        public MapCoord EnterEastOf;
        public MapCoord EnterSouthOf;
        public MapCoord EnterWestOf;
        /// <summary>
        /// Removed from the refused set after the script and boundary filters, so these hexes stay
        /// enterable even outside the boundaries.
        /// </summary>
        public List<MapCoord> EnterAlsoAtList;
        /// <summary>
        /// When non-empty, discards all earlier results and refuses every other hex; only
        /// InvertRegion still acts after it.
        /// </summary>
        public List<MapCoord> EnterOnlyAtList;

        public delegate HexRegionDescription GetReferencedRegion(string referenceName);

        /// <summary>
        /// Static and shared by all instances; with no subscriber every ReferenceName is ignored,
        /// and with several subscribers the last handler's return value is used.
        /// </summary>
        public static event GetReferencedRegion GetReferencedRegionHandler;

        /// <summary>
        /// Example: Name "A" and ScriptFilename "s" give "A [s] ", trailing space included; no
        /// script gives just "A".
        /// </summary>
        public string Description {
            get {
                return Name + (!string.IsNullOrEmpty(ScriptFilename) ? string.Format(" [{0}] ", ScriptFilename) : "");
            }
        }

        /// <summary>
        /// Only this side's reference is resolved; the other region's ReferenceName is checked by
        /// name inside IsSameRegionAsNoReference.
        /// </summary>
        public bool IsSameRegionAs(HexRegionDescription other) {
            HexRegionDescription reference = GetReferenceRegion();
            if (reference != null) {
                return reference.IsSameRegionAsNoReference(other);
            } else {
                return IsSameRegionAsNoReference(other);
            }
        }

        /// <summary>
        /// Null never matches, and a region referencing this one by Name always matches. Otherwise
        /// both lists must hold the same coordinates in any order, and the script, four boundaries
        /// and invert flag must be equal; Name and ReferenceName are not compared here.
        /// </summary>
        private bool IsSameRegionAsNoReference(HexRegionDescription other) {
            if (other == null) {
                return false;
            }

            if (!string.IsNullOrEmpty(other.ReferenceName)) {
                if (other.ReferenceName == Name) {
                    return true;
                }
            }
            if (!CollectionEquality.UnorderedEqual(EnterAlsoAtList, other.EnterAlsoAtList)) {
                return false;
            }
            if (!CollectionEquality.UnorderedEqual(EnterOnlyAtList, other.EnterOnlyAtList)) {
                return false;
            }

            return ScriptFilename == other.ScriptFilename &&
                   EnterNorthOf == other.EnterNorthOf &&
                   EnterEastOf == other.EnterEastOf &&
                   EnterSouthOf == other.EnterSouthOf &&
                   EnterWestOf == other.EnterWestOf &&
                   InvertRegion == other.InvertRegion;
        }

        /// <summary>
        /// Null when ReferenceName is empty, nobody subscribed, or the handler finds nothing;
        /// callers then fall back to this instance.
        /// </summary>
        private HexRegionDescription GetReferenceRegion() {
            if (!string.IsNullOrEmpty(ReferenceName) && GetReferencedRegionHandler != null) {
                var result = GetReferencedRegionHandler(ReferenceName);
                return result;
            }
            return null;
        }

        public void ApplyRnfPlacementScript(Context context, string defaultScriptName, string placeThingName) {
            ApplyRnfPlacementScript(context, defaultScriptName, placeThingName, null);
        }
        /// <summary>
        /// Each step below edits the InvalidHexes the previous one left, so reordering them changes
        /// the result.
        /// </summary>
        public void ApplyRnfPlacementScript(Context context, string defaultScriptName, string placeThingName, List<MapSelect> mapSelects) {
            var reference = GetReferenceRegion();
            if (reference != null) {
                reference.ApplyRnfPlacementScript(context, defaultScriptName, placeThingName, mapSelects);
                return;
            }
            var scene = context.GameScene;
            // Without a script the refused set starts empty and sight is opened only for a human
            // active player. With a script, sight is opened for every player before the script
            // runs, and the later steps build on whatever InvalidHexes holds afterwards.
            if (string.IsNullOrEmpty(ScriptFilename)) {
                context.GameScene.LineOfSight.InvalidHexes.Clear();
                if (!context.ActivePlayer.IsComputer) {
                    scene.LineOfSight.SeeAll(context.HexMap);
                }
            } else {
                scene.LineOfSight.SeeAll(context.HexMap);

                ScriptManager.LoadScriptAndDo(ScriptFilename, context);
            }

            // Refuses each map hex not above the horizontal line through EnterNorthOf; the three
            // blocks after it do the same for east, south and west.
            if (EnterNorthOf != null && !EnterNorthOf.IsClear()) {
                foreach (var coord in scene.HexMap.GetAllCoordsInIndex()) {
                    if (!coord.IsAboveHorizLineThrough(EnterNorthOf)) {
                        scene.LineOfSight.InvalidHexes.Add(coord);
                    }
                }
            }
            if (EnterEastOf != null && !EnterEastOf.IsClear()) {
                foreach (var coord in scene.HexMap.GetAllCoordsInIndex()) {
                    if (!coord.IsRightOfVertLineThrough(EnterEastOf)) {
                        scene.LineOfSight.InvalidHexes.Add(coord);
                    }
                }
            }
            if (EnterSouthOf != null && !EnterSouthOf.IsClear()) {
                foreach (var coord in scene.HexMap.GetAllCoordsInIndex()) {
                    if (!coord.IsBelowHorizLineThrough(EnterSouthOf)) {
                        scene.LineOfSight.InvalidHexes.Add(coord);
                    }
                }
            }
            if (EnterWestOf != null && !EnterWestOf.IsClear()) {
                foreach (var coord in scene.HexMap.GetAllCoordsInIndex()) {
                    if (!coord.IsLeftOfVertLineThrough(EnterWestOf)) {
                        scene.LineOfSight.InvalidHexes.Add(coord);
                    }
                }
            }
            if (EnterAlsoAtList != null && EnterAlsoAtList.Count > 0) {
                foreach (var coord in EnterAlsoAtList) {
                    scene.LineOfSight.InvalidHexes.Remove(coord);
                }
            }
            // Example: a 3-hex list on a 100-hex map leaves 97 refused hexes, whatever the steps
            // above produced.
            if (EnterOnlyAtList != null && EnterOnlyAtList.Count > 0) {
                scene.LineOfSight.InvalidHexes.Clear();
                var all = scene.HexMap.GetAllCoordsInIndex();
                foreach (var coord in all.Where(x=>!EnterOnlyAtList.Contains(x))) {
                    scene.LineOfSight.InvalidHexes.Add(coord);
                }
            }

            // Rebuilt from the map index with Contains, so in the example above the 3 listed hexes
            // become the refused ones and the other 97 become enterable.
            if (InvertRegion) {
                var temp = new List<MapCoord>();
                foreach (var coord in scene.HexMap.GetAllCoordsInIndex()) {
                    if (!scene.LineOfSight.InvalidHexes.Contains(coord)) {
                        temp.Add(coord);
                    }
                }
                scene.LineOfSight.InvalidHexes.Clear();
                scene.LineOfSight.InvalidHexes.AddRange(temp);
            }
            // Only a warning: when every indexed hex is refused the message names placeThingName
            // and the method carries on.
            if (scene.LineOfSight.InvalidHexes.Count == scene.HexMap.GetAllCoordsInIndex().Count()) {
                MessageBox.Show(Resources.HexRegionDescription_ApplyRnfPlacementScript_Scenario_XML_Error__Placement_has_no_valid_entry_locations__ + placeThingName);
            }

            // Fog of war is rebuilt only for a human player, with the optional map selections
            // passed through.
            if (!context.ActivePlayer.IsComputer) {
                BuildFow(context.GameScene.Terrain, context.GameScene.LineOfSight, mapSelects);
            }
        }

        /// <summary>
        /// Forwards only the line of sight and the selections; every other argument to
        /// BuildFowTexture is fixed.
        /// </summary>
        public static void BuildFow(Terrain terrain, LineOfSight los, List<MapSelect> selects) {
            terrain.BuildFowTexture(los, null, true, 0, null, null, selects);
        }

        /// <summary>
        /// Mirrors ApplyRnfPlacementScript step by step, but records refused hexes in a fresh
        /// MapSelect and shows no warning or fog. With a script it still calls SeeAll and runs the
        /// script, changing the scene's line of sight as a side effect.
        /// </summary>
        public MapSelect RnfPlacementScriptToMapSelect(Context context, string defaultScriptName) {
            var reference = GetReferenceRegion();
            if (reference != null) {
                return reference.RnfPlacementScriptToMapSelect(context, defaultScriptName);
            }

            var scene = context.GameScene;

            var select = new MapSelect(scene.HexMap);
            if (string.IsNullOrEmpty(ScriptFilename)) {
                select.Clear();
            } else {
                scene.LineOfSight.SeeAll(context.HexMap);
                ScriptManager.LoadScriptAndDo(ScriptFilename, context);
                // Copies the refused hexes the script left in InvalidHexes into the selection.
                foreach (var coord in scene.LineOfSight.InvalidHexes) {
                    select.Select(coord);
                }
            }

            if (EnterNorthOf != null && !EnterNorthOf.IsClear()) {
                foreach (var coord in scene.HexMap.GetAllCoordsInIndex()) {
                    if (!coord.IsAboveHorizLineThrough(EnterNorthOf)) {
                        select.Select(coord);
                    }
                }
            }
            if (EnterEastOf != null && !EnterEastOf.IsClear()) {
                foreach (var coord in scene.HexMap.GetAllCoordsInIndex()) {
                    if (!coord.IsRightOfVertLineThrough(EnterEastOf)) {
                        select.Select(coord);
                    }
                }
            }
            if (EnterSouthOf != null && !EnterSouthOf.IsClear()) {
                foreach (var coord in scene.HexMap.GetAllCoordsInIndex()) {
                    if (!coord.IsBelowHorizLineThrough(EnterSouthOf)) {
                        select.Select(coord);
                    }
                }
            }
            if (EnterWestOf != null && !EnterWestOf.IsClear()) {
                foreach (var coord in scene.HexMap.GetAllCoordsInIndex()) {
                    if (!coord.IsLeftOfVertLineThrough(EnterWestOf)) {
                        select.Select(coord);
                    }
                }
            }
            if (EnterAlsoAtList != null && EnterAlsoAtList.Count > 0) {
                foreach (var coord in EnterAlsoAtList) {
                    select.Unselect(coord);
                }
            }
            if (EnterOnlyAtList != null && EnterOnlyAtList.Count > 0) {
                select.Clear();
                var all = scene.HexMap.GetAllCoordsInIndex();
                foreach (var coord in all.Where(x=>!EnterOnlyAtList.Contains(x))) {
                    select.Select(coord);
                }
            }

            if (InvertRegion) {
                var temp = new List<MapCoord>();
                foreach (var coord in scene.HexMap.GetAllCoordsInIndex()) {
                    if (!select.IsSelected(coord)) {
                        temp.Add(coord);
                    }
                }
                select.Clear();
                foreach (var coord in temp) {
                    select.Select(coord);
                }
            }

            // Returns the complement: enemyRegion holds each hex the steps above left unrefused.
            var enemyRegion = new MapSelect(scene.HexMap);
            foreach (var coord in scene.HexMap.GetAllCoordsInIndex()) {
                if (!select.IsSelected(coord)) {
                    enemyRegion.Select(coord);
                }
            }

            return enemyRegion;
        }

        /// <summary>
        /// Example: ReferenceName "R" and Name "A" give "R (A)"; a region without a reference shows
        /// " (A)".
        /// </summary>
        public override string ToString() {
            return string.Format("{0} ({1})", ReferenceName, Name);
        }
    }
}
