/*
 * Starts loading the moving piece onto a carrier. CanDo allows the command only while a piece is
 * moving and at least one piece can carry it. With exactly one candidate, that carrier joins the
 * active group if needed and the Load command runs directly. Otherwise, handlers subscribed to the
 * static ExecutingHandler event receive the context.
 */
using System;
using System.Linq;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class EnterLoadMode_Command : ICommand
    {
        #region Event Definitions And Constructors

        public delegate void Executing(Context context);

        /// <summary>
        /// Static, so a handler added through ExecutingHandler applies to every instance of this
        /// command until it is removed.
        /// </summary>
        private static Executing ue;
        public static event Executing ExecutingHandler
        {
            add { ue += value; }
            remove { ue -= value; }
        }

        public
        EnterLoadMode_Command()
        {
            CanDo = new Permitter(delegate
            {
                if (Context.MovingPiece != null)
                {
                    var canCarryMe = Context.MovingPiece.Carrier.GetCanCarryMeList(Context.PieceManager);
                    if (canCarryMe.Count() > 0)
                    {
                        return true;
                    }
                }

                return false;
            });

            Executor = new Invoker(
                delegate
                {
                    if (Context.MovingPiece != null)
                    {
                        var canCarryMe = Context.MovingPiece.Carrier.GetCanCarryMeList(Context.PieceManager);
                        // A single candidate needs no choice. Adding it to the active group first
                        // means it is in the group when Load runs.
                        if (canCarryMe.Count() == 1)
                        {
                            var p = canCarryMe.ElementAt(0);
                            if (!Context.ActivePieces.Contains(p))
                            {
                                new GroupAddUnit_Command(Context, p).Execute();
                            }

                            new Load_Command(Context.MovingPiece, p).Execute();
                            return;
                        }
                    }

                    // Reached with two or more candidates, or when no piece is moving at run time.
                    // Nothing happens if no handler is subscribed.
                    if (ue != null)
                    {
                        ue(Context);
                    }
                });
        }
        #endregion
    }
}
