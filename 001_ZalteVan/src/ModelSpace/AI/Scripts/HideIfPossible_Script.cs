
/*
 * Queues an AI hide command for a piece that is not already hidden, but only if the command
 * reports it can be done.
 */
namespace ZalteVan.ModelSpace.AI.Scripts
{
	public class HideIfPossible_Script : ScriptBase
	{
		public override void Execute(Pieces.Piece piece, ref bool isDone, ref bool happyHere)
		{
			if (piece.Hider.Hidden)
			{
				return;
			}
			var command = new Command.Hide_Command(piece);
			if (command.CanDo.Invoke())
			{
				Command.ICommand.AddAi(new Command.Hide_Command(piece));
				isDone = true;
			}
		}


	}
}
