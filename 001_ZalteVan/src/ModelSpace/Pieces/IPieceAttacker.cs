/*
 * Abstract, serializable contract for a piece's attacks. It covers power, finding and marking
 * targets on an IHexMap, range and forward-arc checks, attack and smoke actions, and attack
 * statistics. Implementations supply all logic; this type only fixes the signatures that callers
 * depend on.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.Application;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map;
using ZalteVan.Properties;
using ZalteVan.ViewSpace;

namespace ZalteVan.ModelSpace.Pieces
{
    [Serializable()]
	public abstract class IPieceAttacker
	{
		public abstract double CalcPower();
		public abstract double CalcPowerToDefenseRatio();

		public abstract void FindTargets(Context context);

        /// <summary>
        /// The LOS-ignoring and arc checks are separate methods, so callers can combine
        /// line-of-sight, forward-arc and range tests as they need.
        /// </summary>
        public abstract bool CanTargetIgnoringLOS(MapCoord c);
        public abstract bool CanFireOutsideOfForwardArc();

        public abstract bool IsInForwardArc(MapCoord c);

		public abstract bool IsTarget(MapCoord c);
		public abstract bool IsIndirectTargetOnly(MapCoord c);
		
		public abstract void MarkTargetsOnMap(IHexMap map);
		public abstract void ClearTargets();
		public abstract void ClearTargetsOnMap(IHexMap map);

		/// <summary>
		/// The int threshold lets callers count only targets that meet a given to-hit roll value.
		/// </summary>
		public abstract int CountTargets(Context context, int ToHitRollThreshold);

        /// <summary>
        /// Used for drawing highlighted hexes during a player's turn.
        /// </summary>
        /// <returns></returns>
        public abstract int ShortRange();

        /// <summary>
        /// This function ignores LOS, FOW, and forward arc
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public abstract bool IsInRange(MapCoord target);
		
		/// <summary>
		/// The Random is passed in, so the caller controls the random source behind the attack
		/// outcome.
		/// </summary>
		public abstract void AttackLocation(GameTime gameTime, Context context, int apCost,  MapCoord targetCoord, Random rand);
		/// <summary>
		/// Both overloads return frontal, attack and defense through out parameters. The second
		/// also updates a ref description string and takes a flag for the defender's hidden damage
		/// instead of the attacker's fog-of-war flag.
		/// </summary>
		public abstract void GetAttackStats(Context context, Piece targetPiece, int apCost, out bool frontal, out int att, out int def, bool considerFowForAttacker);
        public abstract void GetAttackStats(Context context, Piece targetPiece, int apCost, out bool Frontal,  out int att, out int def, ref string modfDescription, bool useDefenderHiddenDamage);
		public abstract int GetAttackCost();

		/// <summary>
		/// Like AttackLocation, it takes a Context and a caller-supplied Random.
		/// </summary>
		public abstract void SmokeLocation(GameTime gameTime, Context context, MapCoord coord, Random rand);

        public abstract bool IsVulnerableToArtillery();

        public abstract bool IsInShortRange(MapCoord target);

        /// <summary>
        /// Used by offline AI.
        /// This ignores FOW, forward arc, LOS
        /// </summary>
        /// <returns></returns>
        public abstract int CountTargetsIgnoreCost(Context context, int toHitRollThreshold);
	}
}
