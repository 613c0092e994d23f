/*
 * Command that spends CAPs to raise the next roll bonus; it is refused once the bonus reaches the
 * CAP-funded maximum.
 */
using System;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class CAPToRollBonus_Command : ICommand
    {
        public CAPToRollBonus_Command(int amt)
        {
            CanDo = () =>
                        {
                            if (Context.NextRollBonus >= CohConstants.MaxRollBonusFromCaps) return false;
                            return true;
                        };
            Invoker executor = () =>
                                   {
                                       // Clamps to available CAPs; asking for 3 with 2 available
                                       // moves 2. Both Caps and SisterCaps drop by the same
                                       // amount.
                                       amt = Math.Min(amt, Context.Caps);
                                       Context.Caps -= amt;
                                       Context.SisterCaps -= amt;
                                       Context.NextRollBonus += amt;
                                       if (Context.ActivePlayer.IsHumanAndLocal ) CommandSubject.Voice(Context.ActivePlayer, "CapToRollBonus");
                                   };
            Executor = executor;
        }
    }
}
