// Stands in for the MvvmCross 4.4 Messenger plugin: exact-type publish/subscribe, held weakly; the token keeps a subscription alive.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Plugins.Messenger
{
	public abstract class MvxMessage
	{
		protected MvxMessage(object sender)
		{
			Sender = sender;
		}

		public object Sender { get; }
	}

	public sealed class MvxSubscriptionToken : IDisposable
	{
		private readonly Action _disposeMe;
		private readonly object _dependentObject;

		public MvxSubscriptionToken(Action disposeMe, object dependentObject)
		{
			_disposeMe = disposeMe;
			_dependentObject = dependentObject;
		}

		public void Dispose() => _disposeMe();
	}

	public interface IMvxMessenger
	{
		MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
		void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
	}

	public class MvxMessengerHub : IMvxMessenger
	{
		// Per message type: subscription id -> a weak reference to the delivery action.
		private readonly Dictionary<Type, Dictionary<Guid, WeakReference>> _subscriptions = new Dictionary<Type, Dictionary<Guid, WeakReference>>();

		public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
		{
			Action<object> deliver = message => deliveryAction((TMessage)message);
			var id = Guid.NewGuid();
			lock (_subscriptions)
			{
				Dictionary<Guid, WeakReference> ofType;
				if (!_subscriptions.TryGetValue(typeof(TMessage), out ofType))
					_subscriptions[typeof(TMessage)] = ofType = new Dictionary<Guid, WeakReference>();
				ofType[id] = new WeakReference(deliver);
			}
			return new MvxSubscriptionToken(() => Unsubscribe<TMessage>(id), deliver);
		}

		private void Unsubscribe<TMessage>(Guid id)
		{
			lock (_subscriptions)
			{
				Dictionary<Guid, WeakReference> ofType;
				if (_subscriptions.TryGetValue(typeof(TMessage), out ofType))
					ofType.Remove(id);
			}
		}

		public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
		{
			var type = message.GetType();
			List<KeyValuePair<Guid, WeakReference>> current;
			lock (_subscriptions)
			{
				Dictionary<Guid, WeakReference> ofType;
				if (!_subscriptions.TryGetValue(type, out ofType))
					return;
				current = ofType.ToList();
			}
			foreach (var subscription in current)
			{
				var deliver = subscription.Value.Target as Action<object>;
				if (deliver != null)
				{
					deliver(message);
					continue;
				}
				// The token was collected: the weak subscription is dead.
				lock (_subscriptions)
					_subscriptions[type].Remove(subscription.Key);
			}
		}
	}
}
