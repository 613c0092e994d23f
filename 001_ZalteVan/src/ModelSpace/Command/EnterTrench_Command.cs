/*
 * Moves a squad into a trench at its current hex. CanDo requires a piece that is not already in
 * something, is a squad and stands on a hex whose trench property count is positive. Unless
 * freeCost is set, the order mode must also be able to pay CostToEnterTrench. Executor checks only
 * null and InSomething and relies on CanDo for the rest. It sets InTrench, plays a voice line and
 * pays the cost. Unless noUpdate is set, it then clears the piece's targets, raises
 * ExecutingHandler and passes play to the next player.
 */
using System;
using System.Runtime.CompilerServices;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map;

namespace ZalteVan.ModelSpace.Command
{
	[Serializable]
	public class EnterTrench_Command : ICommand
	{
	    public delegate void Executing(Context context);
		/// <summary>
		/// Static, so a subscriber hears every instance; it is raised only when NoUpdate is false.
		/// </summary>
		public static event Executing ExecutingHandler;

		public EnterTrench_Command(Pieces.Piece piece, bool freeCost) : this(piece, freeCost, false)
		{
		}

	    /// <summary>
	    /// When true, the piece enters the trench and the cost is paid, but targets stay, the event
	    /// is not raised and the turn does not advance.
	    /// </summary>
	    private readonly bool NoUpdate;



		public EnterTrench_Command(Pieces.Piece piece, bool freeCost, bool noUpdate)
		{
			NoUpdate = noUpdate;
	        CanDo = () =>
	        {
	            if (piece == null)
	                return false;
	            if (piece.InSomething)
	                return false;
	            if (!piece.IsSquad)
	                return false;
	            if (!freeCost)
	            {
	                var cost = CohConstants.CostToEnterTrench;
	                if (!Context.OrderMode.CanPayCost(Context, cost))
	                    return false;
	            }
	            if (Context.HexMap.GetPropNumber(piece.MapPos, HexProperty.Types.Trench) <= 0)
	                return false;
	            return true;
	        };

			Executor = () =>
			{
				if (piece == null)
					return;
				if (piece.InSomething)
					return;

				piece.InTrench = true;
				CommandSubject.Voice(piece.PlayerName, "EnterStructure");

				if (!freeCost)
				{
					var cost = CohConstants.CostToEnterTrench;
					Context.OrderMode.PayCost(Context, cost);
				}


				if (!NoUpdate)
				{
					piece.Attacker.ClearTargets();
					piece.Attacker.ClearTargetsOnMap(Context.HexMap);

					if (ExecutingHandler != null)
						ExecutingHandler(Context);
					new NextPlayer_Command().Execute();
				}
			};
		}
	}
}
