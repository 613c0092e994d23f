/*
 * Delegate for a parameterless action with no return value.
 */
namespace ZalteVan.ModelSpace.Command
{
    public delegate void Invoker();
}
