/*
 * Walks the artillery plans that are due by a given turn. For each plan that fires, it yields this
 * same object once per hex around every strike coordinate, with Type, Coord, PlayerName and
 * StrikeStrength set for that hex. A plan is due once StrikeOnTurn is at or below the turn number
 * and it has not struck yet, and a delay roll can push it to a later call. Callers must read the
 * fields before advancing, because the next step overwrites them. GameTime must be set beforehand
 * for the strike banner to show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ViewSpace.Cameras;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ViewSpace.GUI;
using ZalteVan.Properties;

namespace ZalteVan.Controllers.GameStates
{
    class ArtilleryStepper : IEnumerable<ArtilleryStepper>
    {
        private readonly GraphicsDevice Device;
        private readonly QuakeCamera FpsCam;
        /// <summary>
        /// True until the first hex of the current plan has been consumed, and set back to true for
        /// each plan that fires.
        /// </summary>
        public bool FirstCoord;

        #region IEnumerable<ArtilleryStepper> Members
        public ArtilleryType Type { get; set; }
        public MapCoord Coord { get; set; }
        public PlayerName PlayerName { get; set; }
        public int StrikeStrength;
        public GameTime GameTime;

        public ArtilleryStepper(GraphicsDevice device,QuakeCamera fpsCam)
        {
            Device = device;
            FpsCam = fpsCam;
        }
        /// <summary>
        /// Only the four-argument GetEnumerator overload steps through strikes; plain enumeration
        /// is not supported.
        /// </summary>
        IEnumerator<ArtilleryStepper> IEnumerable<ArtilleryStepper>.GetEnumerator()
        {
            throw new NotSupportedException();
        }

        public IEnumerator GetEnumerator()
        {
            throw new NotSupportedException();

            yield break;
        }

        public IEnumerator<ArtilleryStepper> GetEnumerator(int turnNumber, IEnumerable<ArtilleryPlan> planList, IHexMap hexMap, PlayerManager playerManager)
        {
            foreach (var plan in planList)
            {
                if (((plan.StrikeOnTurn <= turnNumber)) && (!plan.PerformedStrike))
                {
                    // A delayed plan keeps PerformedStrike false, so it is tried again on every
                    // later call once its turn has passed; for example, a ChanceOfDelay of 20
                    // delays on rolls 0 through 19.
                    var roll = DORVADEX.RandomNumbers.RandGen.Next(100);
                    if (roll < plan.ChanceOfDelay)
                    {
                        Context.TurnEventsSubject.Report(string.Format(Resources.TurnSetupState_DoArtilleryStrikes__0__artillery_strike_is_delayed_,
                        playerManager[plan.PlayerName].Adjective));
                    }
                    else
                    {
                        plan.PerformedStrike = true;
                        FirstCoord = true;
                        foreach (var coord in plan.StrikeList)
                        {
                            if (FirstCoord)
                            {
                                if (GameTime != null) 
                                    FlyingTextManager.AddBigFloatFade(GameTime, String.Format(Resources.ArtilleryStepper_GetEnumerator__0__Artillery_Strike,playerManager[plan.PlayerName].Adjective), Color.White, new Vector2(250f, (Device.Viewport.Height / 2) + 75),Device,FpsCam);
                            }
                            foreach (var targetCoord in hexMap.GetNeighborList(coord, 1))
                            {
                                Type = plan.Type;
                                Coord = targetCoord;
                                PlayerName = plan.PlayerName;
                                StrikeStrength = plan.StrikeStrength;
                                // Yields the shared instance, not a copy; FirstCoord is cleared
                                // only after the consumer resumes, so it is still true while the
                                // first hex is being handled.
                                yield return this;
                                FirstCoord = false;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
