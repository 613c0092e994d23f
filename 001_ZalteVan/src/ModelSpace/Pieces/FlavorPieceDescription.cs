/*
 * Describes a decorative model attached to a piece: which model to show, how it animates, its
 * placement and shadow offsets, shadow settings, and flags for crew, towing and removal when the
 * unit dies. It holds only settable data; the constructors chain to the parameterless one, which
 * sets four of the flags to false.
 */
using System;
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.Pieces
{
    [Serializable]
    public class FlavorPieceDescription
    {
        #region Properties
        public string ModelName { get; set; }        
        public FlavorModelAnimationType Type { get; set; }
        /// <summary>
        /// Only stored here; how placement uses this flag is decided wherever the description is
        /// read.
        /// </summary>
        public bool IgnorePlacement { get; set; }
        public Vector3 Offset { get; set; }
        public Vector3 ShadowOffset { get; set; }
        public bool NoShadow { get; set; }
        public float ShadowSize { get; set; }
        public bool RemoveWhenUnitDies { get; set; }
        public bool CrewAssistant { get; set; }
        public bool TowedByFront { get; set; }
        #endregion

        #region CTOR
        /// <summary>
        /// These assignments match the default bool values. ShadowSize, TowedByFront, Type and the
        /// offsets keep their defaults unless they are set afterwards.
        /// </summary>
        public FlavorPieceDescription()
        {
            IgnorePlacement = false;
            NoShadow = false;
            RemoveWhenUnitDies = false;
            CrewAssistant = false;
        }
        public FlavorPieceDescription(string modelName):this()
        {
            ModelName = modelName;
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the four flags it sets are false before the
        /// model name and animation type are assigned.
        /// </summary>
        public FlavorPieceDescription(string modelName, FlavorModelAnimationType type) : this()
        {
            ModelName = modelName;
            Type = type;
        }
        #endregion

    }
}
