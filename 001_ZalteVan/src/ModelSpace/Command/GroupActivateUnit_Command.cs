/*
 * Adds a piece to the current group activation and makes it the moving piece. CanDoPlayerInput
 * decides whether a player's selection is allowed. The invoker clears every piece's moving flag
 * and selects the new piece. It may copy the group's highest action points to the piece, adds it
 * and any linked carrier or cargo to the active set, rebuilds its movement and line of sight, and
 * finally raises ExecutingHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Info;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Command {
	[Serializable]
	public class GroupActivateUnit_Command : ICommand {
		public delegate void Executing(Context context);

		public static event Executing ExecutingHandler;

		static Invoker executor;

		/// <summary>
		/// Allowed when the group key is held and the piece is within one hex of an active piece,
		/// or when a group activation is under way and the piece is already active. In either case
		/// it also needs action points left unless the order mode is not Normal. errorMsg is
		/// written only for the held-key-but-not-adjacent case; otherwise the caller's value stays.
		/// </summary>
		public static bool CanDoPlayerInput(Piece piece, bool pressingSelectGroupKey, ref string errorMsg) {
			bool CanSelectForGroup = false;
			foreach (Piece activePiece in Context.ActivePieces)
				if (MapCoord.Dist(piece.MapPos, activePiece.MapPos) <= 1) CanSelectForGroup = true;

			var onlyByActingWithGroupKey = pressingSelectGroupKey && CanSelectForGroup;
			var onlyByBeingHalfGreen = Context.IsGroupActivation() && Context.ActivePieces.Contains(piece);
			var stillHaveMovement = piece.Mover.GetAPs() > 0;
			var byAdjacency = Context.OrderMode.orderMode == OrderMode.Type.Normal;

			if(pressingSelectGroupKey && !CanSelectForGroup) errorMsg = Resources.GroupActivateUnit_Command_CanDoPlayerInput_Unit_must_be_adjacent_to_current_members_of_a_group_in_order_to_add_unit_to_group;
			return (onlyByActingWithGroupKey || onlyByBeingHalfGreen) && (stillHaveMovement || !byAdjacency);
		}

		public GroupActivateUnit_Command(Context context, Piece piece) {
			Executor = new Invoker(() => {
				// This is read before the piece joins, so it is the highest action point count
				// among existing members, or null when none are active.
				var max = 
					context.ActivePieces.Any()
					? context.ActivePieces.Max(x => x.Mover.GetAPs())
					: default(int?);
				context.MovingPiece = piece;
				
				foreach (Piece target in context.PieceManager) {
					target.SelectedForMoving = false;
				}

				piece.SelectedForMoving = true;
				piece.Selected = true;

				// Under classic APs in Normal mode, a newcomer's APs are set to the group maximum.
				// With members at 3 and 5, the joining piece gets 5, even if it had more; a piece
				// already in the group keeps its own.
				if (
					OptionManager.Instance.ClassicAps() &&
					(context.OrderMode.orderMode == OrderMode.Type.Normal) &&
					(context.MovingPiece != null) &&
					(max.HasValue) &&
					(!context.ActivePieces.Contains(piece))) {
					piece.Mover.SetAPs(max.Value);
				}

				// The Contains check keeps the piece from being added to the active set twice.
				if (!context.ActivePieces.Contains(piece)) context.AddActivePiece(piece);

				//Check if piece is carrying someone
				Piece heavyPiece = piece.Carrier.GetContainer();
				List<Piece> carryPieceList = piece.Carrier.GetCarryList();
				// Both the container and each carried piece are activated with this one, skipping
				// nulls and pieces already active.
				if (heavyPiece != null && !context.ActivePieces.Contains(heavyPiece))
					context.AddActivePiece(heavyPiece);
				if (carryPieceList != null)
					foreach (Piece lightPiece in carryPieceList) {
						if (lightPiece != null && !context.ActivePieces.Contains(lightPiece))
							context.AddActivePiece(lightPiece);
					}

				context.RebuildMoveAndLOSForPiece(piece);
				// Subscribers are notified last, after the active set and line of sight are up to
				// date.
				if (ExecutingHandler != null) ExecutingHandler(Context);
			});
		}

		
	}
}
