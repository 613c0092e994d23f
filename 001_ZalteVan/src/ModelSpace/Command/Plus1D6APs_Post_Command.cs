/*
 * Runs card cleanup, hands play to the next player, then unhides any moving piece.
 */
using System;

namespace ZalteVan.ModelSpace.Command
{
	[Serializable]
	class Plus1D6APs_Post_Command : ICommand
	{
		public Plus1D6APs_Post_Command()
		{
			Executor = () => 
			{
				new CardCleanup_Command().Execute();
				new NextPlayer_Command().Execute();
				if (Context.MovingPiece != null) Context.MovingPiece.Hider.Unhide();
			};
		}
	}
}
