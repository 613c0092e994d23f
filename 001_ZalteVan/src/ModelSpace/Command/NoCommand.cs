/*
 * Command whose executor does nothing, for places that need an ICommand without effect.
 */
using System;

namespace ZalteVan.ModelSpace.Command
{

   [Serializable]
   public class NoCommand : ICommand
   {

      public NoCommand()
      {
         Executor = ( ) =>
         {
            // Do nothing
         };
      }

   }
}
