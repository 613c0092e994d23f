/*
 * Generic prototype contract; Clone returns a T, and how deep the copy goes depends on the
 * implementer.
 */
namespace ZalteVan.DORVADEX.Patterns.IPrototype
{
    /// <typeparam name="T"></typeparam>
    internal interface IPrototype<T>
    {
        T Clone();
    }
}
