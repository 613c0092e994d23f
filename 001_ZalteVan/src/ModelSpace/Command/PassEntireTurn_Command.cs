/*
 * Marks the active player as passing for the entire turn.
 */
using System;

namespace ZalteVan.ModelSpace.Command
{
	[Serializable]
	public class PassEntireTurn_Command : ICommand
	{
		public PassEntireTurn_Command()
		{
			Executor = () =>
			{
				Context.ActivePlayer.PassEntireTurn = true;
			};
		}
	}
}
