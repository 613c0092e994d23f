/*
 * Delegate for a parameterless call that returns a bool result.
 */
namespace ZalteVan.ModelSpace.Command
{
    public delegate bool AIInvoker();
}
