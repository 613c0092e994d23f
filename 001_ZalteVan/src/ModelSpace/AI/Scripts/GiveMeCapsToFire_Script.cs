/*
 * AI script that converts command action points into action points so a piece can afford an
 * attack. The shortfall is the attack cost minus the current APs, and a conversion for exactly
 * that amount is queued only when the shortfall is positive and no larger than the available caps.
 */
namespace ZalteVan.ModelSpace.AI.Scripts

{
    using ZalteVan.ModelSpace.Command;
    using ZalteVan.ModelSpace.Pieces;

    public class GiveMeCapsToFire_Script : ScriptBase
    {
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            var caps = Context.Caps;
            var attackCost = piece.Attacker.GetAttackCost();
            var attackAPs = Context.APs;
            // For example, cost 4, APs 1 and caps 5 queues 3. With APs of 4, or with caps of 2,
            // nothing is queued.
            var neededCaps = attackCost - attackAPs;
            if (neededCaps > 0 && neededCaps <= caps)
            {
                ICommand.AddAi(new CAPToAP_Command(neededCaps));

                // isDone is set only when a command is queued, and happyHere is never changed.
                isDone = true;
            }
        }

        /// <summary>
        /// Runs the same test as Execute but reports the result through the return value instead of
        /// isDone.
        /// </summary>
        public static bool AddCapsToFireCommand(Piece piece)
        {
            var caps = Context.Caps;
            var attackCost = piece.Attacker.GetAttackCost();
            var attackAPs = Context.APs;
            var neededCaps = attackCost - attackAPs;
            if (neededCaps > 0 && neededCaps <= caps)
            {
                ICommand.AddAi(new CAPToAP_Command(neededCaps));


                return true;
            }

            return false;
        }
    }
}
