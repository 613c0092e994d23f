/*
 * A generic publisher that keeps three multicast delegate chains: plain, destruction and property
 * subscribers. Each Add method combines a delegate into its chain with +=, so adding the same
 * delegate twice makes it run twice. Each Update call invokes every delegate in the matching
 * chain, and is skipped when nothing has been added.
 */
using System.ComponentModel;

namespace ZalteVan.DORVADEX.PublisherAndSubscriber
{
    public class UIPublisher<T>
    {
        UISubscriber<T> Subscribers;
        UISubscriber<T> DestructionSubscribers;
        UISubscriberProperty<T> PropertySubscribers;

        public void AddSubscriber(UISubscriber<T> newSubscriber)
        {
            Subscribers += newSubscriber;
        }
        public void AddDestructionSubscriber(UISubscriber<T> newSubscriber)
        {
            DestructionSubscribers += newSubscriber;
        }
        public void AddSubscriber(UISubscriberProperty<T> newSubscriber)
        {
            PropertySubscribers += newSubscriber;
        }
        public void Update(T item)
        {
            if (Subscribers != null)
                Subscribers(item);
        }
        public void UpdateDestruction(T item)
        {
            if (DestructionSubscribers != null)
                DestructionSubscribers(item);
        }
        public void Update(T item, string propertyName)
        {
            if (PropertySubscribers != null)
                PropertySubscribers(item, propertyName);
        }
        [Localizable(false)]
        public void UpdateItemAndProperty(T item, string propertyName)
        {
            Update(item);
            if (PropertySubscribers != null)
                PropertySubscribers(item, propertyName);
        }
    }
}
