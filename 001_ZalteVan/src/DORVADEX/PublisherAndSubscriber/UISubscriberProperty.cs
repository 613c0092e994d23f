namespace ZalteVan.DORVADEX.PublisherAndSubscriber
{
    /// <summary>
    /// To restore properties and other information about items.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="item"></param>
    /// <param name="propertyName"></param>
    public delegate void UISubscriberProperty<T>(T item, string propertyName);
}
