namespace ZalteVan.DORVADEX.PublisherAndSubscriber
{
    /// <summary>
    /// To restore state of items.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="item"></param>
    public delegate void UISubscriber<T> (T item);
}
