using System.Collections.Generic;

namespace Shared.Scripts.Services
{
	/// <summary>
	/// Reads the scene director's change messages from a channel, dropping a change to the screen
	/// that is already current.
	/// </summary>
	public class SceneEventFilter
	{
		public class SceneEventFilterConfig
		{
			public readonly string Channel;

			public SceneEventFilterConfig(string channel)
			{
				Channel = channel;
			}
		}

		private readonly PubSubService _pubSub;
		private readonly PubSubService.Subscriber _subscriber;

		public SceneEventFilter(PubSubService pubSub, SceneEventFilterConfig config)
		{
			_pubSub = pubSub;
			_subscriber = pubSub.RegisterSubscriber();
			pubSub.Subscribe(_subscriber, config.Channel);
		}

		public IEnumerator<SceneDirector.SceneChangeMessage> FilteredMessages()
		{
			var messages = _pubSub.Messages(_subscriber);
			while (messages.MoveNext())
			{
				var change = messages.Current.Message as SceneDirector.SceneChangeMessage;
				if (change != null && change.SceneName != change.PreviousSceneName)
				{
					yield return change;
				}
			}
		}
	}
}
