/*
 * In-memory publish/subscribe keyed by channel name. A caller gets a Subscriber id and subscribes
 * it to channels. Publish queues one shared envelope on the queue of each subscriber whose
 * subscriptions contain that channel. Messages yields a subscriber's queue in publish order and
 * empties it once enumeration finishes. Messages published before a subscription exist are never
 * delivered to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;

namespace Shared.Scripts.Services
{
	public class PubSubService
	{
		public class MessageEnvelope
		{
			public string ChannelName;
			public object Message;

			public override string ToString()
			{
				// Message must be non-null, or this throws.
				return ChannelName + " ~ " + (Message.ToString());
			}
		}

		public struct Subscriber
		{
			public int subId;
		}

		private class SubscriberData
		{
			public readonly HashSet<string> Subscriptions = new HashSet<string>();
			public readonly Queue<MessageEnvelope> Messages = new Queue<MessageEnvelope>();
		}

		private readonly Dictionary<Subscriber, SubscriberData> _subscribers = new Dictionary<Subscriber, SubscriberData>();
		/// <summary>
		/// The first id handed out is int.MinValue + 1.
		/// </summary>
		private int _nextSubscriberId = int.MinValue;

		private NLogger logger => _logger = _logger != null ? _logger : NLogManager.Instance.GetLogger(this);
		private NLogger _logger;

		public Subscriber RegisterSubscriber()
		{
			// Registering only issues an id. The subscriber's data is created on its first
			// Subscribe, so until then Unsubscribe returns false and Messages yields nothing.
			_nextSubscriberId++;
			return new Subscriber { subId = _nextSubscriberId };
		}

		public bool Subscribe(Subscriber subscriber, string channelName)
		{
			if (!_subscribers.ContainsKey(subscriber))
			{
				_subscribers.Add(subscriber, new SubscriberData());
			}

			if (_subscribers[subscriber].Subscriptions.Contains(channelName))
			{
				return false;
			}
            
			_subscribers[subscriber].Subscriptions.Add(channelName);

			return true;
		}

		public bool Unsubscribe(Subscriber subscriber, string channelName)
		{
			if (!_subscribers.ContainsKey(subscriber))
			{
				return false;
			}
			return _subscribers[subscriber].Subscriptions.Remove(channelName);
		}

		public bool UnsubscribeAll(Subscriber oldSubscriber)
		{
			if (!_subscribers.ContainsKey(oldSubscriber))
			{
				return false;
			}
			// Subscriptions are cleared but queued messages and the entry remain.
			_subscribers[oldSubscriber].Subscriptions.Clear();
			return true;
		}

		public void Publish(string channelName, object message)
		{
			var envelope = new MessageEnvelope { ChannelName = channelName, Message = message };
			// Every matching subscriber receives the same envelope object.
			foreach (var kvp in _subscribers.Where(kvp => kvp.Value.Subscriptions.Contains(channelName)))
			{
				kvp.Value.Messages.Enqueue(envelope);
			}
		}

		public IEnumerator<MessageEnvelope> Messages(Subscriber subscriber)
		{
			if (!_subscribers.ContainsKey(subscriber))
			{
				yield break;
			}

			var iter = _subscribers[subscriber].Messages.GetEnumerator();
			while (iter.MoveNext())
			{
				yield return iter.Current;
			}

			// Reached only if the caller enumerates to the end; stopping early leaves every
			// message queued. Publishing to this subscriber mid-enumeration makes the queue
			// enumerator throw.
			_subscribers[subscriber].Messages.Clear();
		}
	}
}
