/*
 * Lets a vehicle carry one infantry piece of its own team. The vehicle keeps the list of pieces it
 * carries, and the passenger's own carrier keeps the back reference to the vehicle. LoadPiece and
 * UnloadPiece update both sides together and raise the shared load/unload event. A static hook on
 * piece death unloads a dying piece from its vehicle and empties whatever it carries.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

#endregion

namespace ZalteVan.ModelSpace.Conflict_of_Heroes
{
    [Serializable]
    public class CohPieceCarrier : IPieceCarrier
    {
        private readonly Piece ThisPiece;
        private List<Piece> CarryList; // serializing

        /// <summary>
        /// Runs once, when the type is first used, so the death hook is subscribed a single time
        /// for all carriers.
        /// </summary>
        static CohPieceCarrier()
        {
            PieceManager.PieceDyingHandler += PieceManager_PieceDyingHandler;
        }

        public CohPieceCarrier()
        {
            CarryList = new List<Piece>();
        }

        public CohPieceCarrier(Piece thisPiece)
            : this()
        {
            ThisPiece = thisPiece;
        }

        private static void PieceManager_PieceDyingHandler(Piece piece)
        {
            if (piece.Carrier.GetContainer() != null) piece.Carrier.GetContainer().Carrier.UnloadPiece(piece);
            // GetCarryList hands back a copy, so UnloadPiece can remove from CarryList while this
            // loop walks the copy.
            foreach (Piece carrying in piece.Carrier.GetCarryList()) piece.Carrier.UnloadPiece(carrying);
        }

        #region Public virtual methods

        public override bool CanUnload(Piece _carry)
        {
            if (_carry == null) throw new ArgumentNullException("_carry");

            var TankLoader = ThisPiece as CohPiece;
            var Infanteer = _carry as CohPiece;

            if (TankLoader == null || Infanteer == null) return false;

            // Unloading requires only that neither piece moved with a group move this activation;
            // team and hex are not checked.
            return !TankLoader.MovedWithGroupMoveThisActivation && !Infanteer.MovedWithGroupMoveThisActivation;
        }

        public bool CanLoad(Piece _carry)
        {
            return CanLoad(_carry, false);
        }

        public override bool CanLoad(Piece _carry, bool ignoreLocationCriteria)
        {
            var TankLoader = ThisPiece as CohPiece;
            var Infanteer = _carry as CohPiece;

            if (TankLoader == null || Infanteer == null) return false;

            // Every check must pass: a vehicle loading a non-vehicle, the passenger carrying
            // nothing, this vehicle empty so it holds at most one, the vehicle not itself carried,
            // neither piece moved in a group move, both in the same hex unless
            // ignoreLocationCriteria is set, and the same team.
            return TankLoader.IsVehicle &&
                   !Infanteer.IsVehicle &&
                   Infanteer.Carrier.CountCarrying() == 0 &&
                   CountCarrying() == 0 &&
                   !IsCarried() &&
                   !TankLoader.MovedWithGroupMoveThisActivation &&
                   !Infanteer.MovedWithGroupMoveThisActivation &&
                   (ignoreLocationCriteria || MapCoord.AreEqual(ThisPiece.MapPos, Infanteer.MapPos)) &&
                   TankLoader.TeamName == Infanteer.TeamName;
        }

        public override void LoadPiece(Piece carry)
        {
            // Uses the overload that enforces the same hex; if any check fails nothing changes and
            // no event fires.
            if (CanLoad(carry))
            {
                CarryList.Add(carry);
                // The back reference goes on the passenger's own carrier, and the passenger takes
                // the vehicle's facing.
                PrivateAccess.SetPieceCarryingMe(carry.Carrier, ThisPiece);
                carry.Face = ThisPiece.Face;

                InvokePieceLoadOrUnloading(carry, ThisPiece);
            }
        }

        public override void UnloadPiece(Piece carry)
        {
            // Does not call CanUnload, so callers that need its rules check them first; clearing
            // the back reference and raising the event mirror LoadPiece.
            CarryList.Remove(carry);
            PrivateAccess.SetPieceCarryingMe(carry.Carrier, null);
            carry.Face = ThisPiece.Face;

            InvokePieceLoadOrUnloading(carry, ThisPiece);
        }


        public override int CountCarrying()
        {
            if (CarryList == null) return 0;
            return CarryList.Count();
        }

        public override bool IsCarried()
        {
            return PieceCarryingMe != null;
        }

        public override Piece GetContainer()
        {
            return PieceCarryingMe;
        }

        public override List<Piece> GetCarryList()
        {
            if (CarryList == null) CarryList = new List<Piece>();
            return new List<Piece>(CarryList);
        }

        public override List<Piece> GetCanCarryMeList(PieceManager pieceManager)
        {
            MapCoord here = ThisPiece.MapPos;

            // Asks every piece's carrier whether it could load this piece, and keeps only those in
            // the same hex.
            IEnumerable<Piece> list = pieceManager.PieceList.Where(
                p => p.Carrier.CanLoad(ThisPiece, false) && MapCoord.AreEqual(here, p.MapPos));

            return list.ToList();
        }

        #endregion
    }
}
