/*
 * A command that puts a piece into hasty defense. CanDo allows it only for a non-vehicle piece at
 * full hit points that is not already in hasty defense, and only when the entrench cost can be
 * paid. Executing sets the flag, reports and voices the action, pays the cost and clears the
 * piece's targets. It then raises the static ExecutingHandler event, records a replay state and
 * passes to the next player.
 */
using ZalteVan.ModelSpace.ContextSpace;
using System;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Replay;
using ZalteVan.DORVADEX.StringStuff;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class HastyDefense_Command : ICommand
    {
        [field: NonSerialized]
        public static event Executing ExecutingHandler;
        public HastyDefense_Command(Piece piece)
        {
            CanDo = () =>
            {
                if (piece == null)
                    return false;
                // Only an undamaged piece qualifies: any hit points below MaxHp block the command.
                if (piece.Hp() < piece.MaxHp())
                    return false;

                if (piece.IsVehicle)
                    return false;
                if (piece.HastyDefense)
                    return false;

                int cost = Conflict_of_Heroes.CohConstants.HastyEntrenchCost;
                if (Context.OrderMode.CanPayCost(Context, cost) == false)
                    return false;
                return true;
            };
            Executor = () =>
            {
                // Unlike CanDo, Executor checks only for a null piece. Hit points, vehicle status,
                // an existing hasty defense and the cost are not rechecked here.
                if (piece == null)
                    return;
                piece.HastyDefense = true;
                CommandSubject.Report(String.Format(Properties.Resources.HastyDefense_Command_HastyDefense_Command__0__makes_a_hasty_defense_, piece.UnitName.StripUnderscores()), Color.LightBlue);
                int cost = Conflict_of_Heroes.CohConstants.HastyEntrenchCost;
                Context.OrderMode.PayCost(Context, cost);
                CommandSubject.Voice(piece.PlayerName, "HastyDefense");

                piece.Attacker.ClearTargets();
                piece.Attacker.ClearTargetsOnMap(Context.HexMap);
                if (ExecutingHandler != null)
                    ExecutingHandler(Context);

                // The replay entry uses the same formatted message as the report, so the two texts
                // match, and it is saved after the flag and cost are applied.
                ReplayManager.Instance.AddState(Context.PieceManager, String.Format(Properties.Resources.HastyDefense_Command_HastyDefense_Command__0__makes_a_hasty_defense_, piece.UnitName.StripUnderscores()));

                // Passing to the next player comes last, after the event has fired and the replay
                // state is stored.
                new NextPlayer_Command().Execute();
            };
        }
        public delegate void Executing(Context context);
    }

}
