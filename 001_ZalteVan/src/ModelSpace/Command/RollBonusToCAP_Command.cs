/*
 * Spends the pending roll bonus as command points. It is permitted only while the bonus is
 * positive, and moves at most the requested amount. For example, requesting 3 with a bonus of 2
 * adds 2 to both Caps and SisterCaps and leaves the bonus at 0.
 */
using System;

namespace ZalteVan.ModelSpace.Command
{
	[Serializable]
	public class RollBonusToCAP_Command : ICommand
	{
		private static Permitter aml;

		public RollBonusToCAP_Command(int amt)
		{
			CanDo = new Permitter(
				() =>
				{
					if (Context.NextRollBonus <= 0)
						return false;
					return true;
				});

			Executor = new Invoker(() =>
				{
					int take = Math.Min(amt, Context.NextRollBonus);
					Context.Caps += take;
					Context.SisterCaps += take;
					Context.NextRollBonus -= take;
				}
				);
		}
	}
}
