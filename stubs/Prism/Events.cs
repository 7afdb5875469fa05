// Replacement for Prism.Core's Prism.Events (EventAggregator, PubSubEvent), written from the app's
// publishers and subscribers. Subscribers are held strongly until their token is disposed or
// unsubscribed.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prism.Events
{
    public enum ThreadOption
    {
        /// <summary>The handler runs at once on the publishing thread.</summary>
        PublisherThread,
        /// <summary>The handler is posted to the UI thread the aggregator was made on.</summary>
        UIThread
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        /// <summary>
        /// One event object per type for the aggregator's lifetime.
        /// </summary>
        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType { SynchronizationContext = _synchronizationContext };
                    _events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }

    public sealed class SubscriptionToken : IDisposable
    {
        Action<SubscriptionToken> _unsubscribe;

        internal SubscriptionToken(Action<SubscriptionToken> unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            _unsubscribe?.Invoke(this);
            _unsubscribe = null;
        }
    }

    public abstract class EventBase
    {
        readonly List<KeyValuePair<SubscriptionToken, Action<object>>> _subscriptions = new List<KeyValuePair<SubscriptionToken, Action<object>>>();

        public SynchronizationContext SynchronizationContext { get; set; }

        protected SubscriptionToken InternalSubscribe(Action<object> handler, ThreadOption threadOption)
        {
            var context = SynchronizationContext;
            Action<object> dispatch = handler;
            // With no context captured, a UIThread handler runs on the publisher's thread in this
            // stub; Prism throws InvalidOperationException instead.
            if (threadOption == ThreadOption.UIThread && context != null)
            {
                dispatch = payload => context.Post(o => handler(payload), null);
            }
            var token = new SubscriptionToken(Unsubscribe);
            lock (_subscriptions)
            {
                _subscriptions.Add(new KeyValuePair<SubscriptionToken, Action<object>>(token, dispatch));
            }
            return token;
        }

        /// <summary>
        /// Delivers to a snapshot of the subscribers, so a handler may subscribe or unsubscribe.
        /// </summary>
        protected void InternalPublish(object payload)
        {
            List<KeyValuePair<SubscriptionToken, Action<object>>> snapshot;
            lock (_subscriptions)
            {
                snapshot = new List<KeyValuePair<SubscriptionToken, Action<object>>>(_subscriptions);
            }
            foreach (var subscription in snapshot)
            {
                subscription.Value(payload);
            }
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Key == token);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread);

        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption)
        {
            return InternalSubscribe(payload => action(), threadOption);
        }

        public void Publish() => InternalPublish(null);
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            return InternalSubscribe(payload => action((TPayload)payload), threadOption);
        }

        public void Publish(TPayload payload) => InternalPublish(payload);
    }
}
