/*
 * Command whose Executor delegate, when invoked, steps the shared context's NextCapsForInit value
 * through 0, 1 and 2.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Command;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class CycleCAPForInitBonus_Command : ICommand
    {
        private static Invoker abm;

        public CycleCAPForInitBonus_Command()
        {
            Executor = new Invoker(() =>
            {
                // Modulo 3 wraps the counter, so starting from 0 it goes 0, 1, 2, then 0 again.
                ICommand.Context.NextCapsForInit = (ICommand.Context.NextCapsForInit + 1) % 3;
            });
        }
    }      
}
