/*
 * Holds a received message's event name, payload and raw text, and builds outgoing JSON that
 * carries only an event name.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Shared.DordaTec
{
	public class NetMessage
	{
		public readonly string Event      = string.Empty;
		public readonly JToken Payload    = null;
		public readonly string MessageStr = string.Empty;

		public NetMessage(string @event, JToken payload, string messageStr)
		{
			Event      = @event;
			Payload    = payload;
			MessageStr = messageStr;
		}

		static public string CreateJSON(string @event)
		{
			var message = new JObject();
			// nameof(@event) is "event", so CreateJSON("ping") builds an object whose one key,
			// event, holds "ping".
			message.Add(nameof(@event), @event);
			return message.ToString();
		}
	}
}
