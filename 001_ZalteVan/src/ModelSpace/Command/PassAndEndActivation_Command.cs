/*
 * Executes by delegating entirely to a newly created EndMove_Command each time.
 */
using System;

namespace ZalteVan.ModelSpace.Command
{
	[Serializable]
	public class PassAndEndActivation_Command : ICommand
	{
		public PassAndEndActivation_Command()
		{
			Executor = new Invoker(() =>
			{
				new EndMove_Command().Execute();
			});
		}

	}
}
