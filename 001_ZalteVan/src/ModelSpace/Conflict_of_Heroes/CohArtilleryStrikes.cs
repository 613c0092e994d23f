/*
 * Keeps planned artillery strikes as a list of ArtilleryPlan, each added with a single target hex,
 * and exposes the list read-only.
 */
#region USING

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.ContextSpace;

#endregion

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    [Serializable]
    public class CohArtilleryStrikes
    {
        /// <summary>
        /// Only AddStrike and Clear change this list; PlanList wraps it with AsReadOnly, a live
        /// view that shows later changes.
        /// </summary>
        private List<ArtilleryPlan> m_PlanList;

        /// <summary>
        /// A read-only list of ArtilleryPlan 
        /// </summary>
        public ReadOnlyCollection<ArtilleryPlan> PlanList {get { return m_PlanList.AsReadOnly(); }}

        #region Constructors

        public CohArtilleryStrikes()
        {
            m_PlanList = new List<ArtilleryPlan>();
        }

        /// <summary>
        /// The context argument is not stored; this builds the same empty list as the parameterless
        /// constructor.
        /// </summary>
        public CohArtilleryStrikes(Context context)
        {
            m_PlanList = new List<ArtilleryPlan>();
        }

        #endregion

        public void Clear()
        {
            m_PlanList.Clear();
        }

        public void AddStrike(MapCoord coord, ArtilleryType type, int forTurn, int strikeStrength, PlayerName playerName, int chanceOfDelay)
        {
            // Each call makes a new plan holding just this coord, so two strikes for the same turn
            // become two plans.
            var a = new ArtilleryPlan(forTurn, strikeStrength, type, playerName, chanceOfDelay);
            a.StrikeList.Add(coord);
            m_PlanList.Add(a);
        }
    }
}
