// Stands in for the MvvmCross 5 Messenger plugin: exact-type publish/subscribe, held weakly unless asked otherwise; the token keeps a weak subscription alive.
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

	public enum MvxReference { Weak, Strong }

	public sealed class MvxSubscriptionToken : IDisposable
	{
		private readonly Action _disposeMe;
		private readonly object _dependentObject;

		public MvxSubscriptionToken(Guid id, Action disposeMe, object dependentObject)
		{
			Id = id;
			_disposeMe = disposeMe;
			_dependentObject = dependentObject;
		}

		public Guid Id { get; }

		public void Dispose() => _disposeMe();
	}

	public interface IMvxMessenger
	{
		MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
		void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage;
		void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
	}

	public class MvxMessengerHub : IMvxMessenger
	{
		// Per message type: subscription id -> the delivery action, or a weak reference to it.
		private readonly Dictionary<Type, Dictionary<Guid, object>> _subscriptions = new Dictionary<Type, Dictionary<Guid, object>>();

		public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
		{
			Action<object> deliver = message => deliveryAction((TMessage)message);
			var id = Guid.NewGuid();
			lock (_subscriptions)
			{
				Dictionary<Guid, object> ofType;
				if (!_subscriptions.TryGetValue(typeof(TMessage), out ofType))
					_subscriptions[typeof(TMessage)] = ofType = new Dictionary<Guid, object>();
				ofType[id] = reference == MvxReference.Weak ? new WeakReference(deliver) : (object)deliver;
			}
			return new MvxSubscriptionToken(id, () => Unsubscribe<TMessage>(id), deliver);
		}

		public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage => Unsubscribe<TMessage>(subscriptionToken.Id);

		private void Unsubscribe<TMessage>(Guid id)
		{
			lock (_subscriptions)
			{
				Dictionary<Guid, object> ofType;
				if (_subscriptions.TryGetValue(typeof(TMessage), out ofType))
					ofType.Remove(id);
			}
		}

		public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
		{
			var type = message.GetType();
			List<KeyValuePair<Guid, object>> current;
			lock (_subscriptions)
			{
				Dictionary<Guid, object> ofType;
				if (!_subscriptions.TryGetValue(type, out ofType))
					return;
				current = ofType.ToList();
			}
			foreach (var subscription in current)
			{
				var deliver = (subscription.Value as WeakReference)?.Target as Action<object> ?? subscription.Value as Action<object>;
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
