/*
 * A serializable command whose Executor does nothing when it runs.
 */
using System;

namespace ZalteVan.ModelSpace.Command
{
  [Serializable]
  internal class DualAttack_Post_Command : ICommand
  {
    public DualAttack_Post_Command()
    {
      Executor = () =>
                   {
                   };
    }
  }
}
