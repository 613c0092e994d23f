/*
 * Its executor is an empty action, so running this command changes nothing.
 */
using System;
using ZalteVan.ModelSpace.Command;

namespace ZalteVan.ModelSpace.Command {
	[Serializable]
	public class SetCAPUnit_Command : ICommand {
		static Invoker executor;

		public SetCAPUnit_Command() {
			Executor = new Invoker(() => {
			});
		}
	}
}
