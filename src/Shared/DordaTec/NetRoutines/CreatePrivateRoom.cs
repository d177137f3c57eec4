/*
 * Coroutine that asks the channel to create a private room. It polls once per frame until the push
 * has a reply, then writes the reply's status and parsed room data into the caller's Result.
 */
using Phoenix;
using System.Collections;
using UnityEngine;

namespace Shared.DordaTec.NetRoutines
{
	public static class CreatePrivateRoom
	{	
		[System.Serializable]
		public class Dao
		{
			public string id       = string.Empty;
			public int max_players = 0;
		}
		
		public class Result
		{
			public Result() {}

			/// <summary>
			/// The data is stored whatever the status, so callers should check Status before
			/// trusting RoomId.
			/// </summary>
			public void Update(Reply.Status status, Dao dao)
			{
				Data = dao;
				Status = status;
			}

			/// <summary>
			/// Data stays null until Update runs, so read this only after Run has finished.
			/// </summary>
			public string RoomId => Data.id;
			public Reply.Status Status { get; private set; }
			public Dao Data { get; private set; }
		}

		public static IEnumerator Run(Result result, Channel _channel)
		{
			Push push = _channel.Push("create_private_room");

			while (!push.reply.HasValue) yield return null;

			var dao = push.reply.Value.response.ToObject<Dao>();
			result.Update(push.reply.Value.status, dao);
		}

		public static IEnumerator RunWithKey(Result result, Channel _channel, string room_key)
		{
			// This does the same as Run, but also sends the caller's key under "room_key".
			Push push = _channel.Push("create_private_room", new System.Collections.Generic.Dictionary<string, object>{{"room_key", room_key}});

			while (!push.reply.HasValue) yield return null;

			var dao = push.reply.Value.response.ToObject<Dao>();
			result.Update(push.reply.Value.status, dao);
		}
	}
}
