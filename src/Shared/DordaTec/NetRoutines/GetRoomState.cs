/*
 * Coroutine that requests "room_state" and parses the reply into Dao. Dao describes the room's
 * owner, type, title, key, player cap and players.
 */
using System;
using Game.Shared.Online;
using Phoenix;
using System.Collections;
using UnityEngine;

namespace Shared.DordaTec.NetRoutines
{
	public static class GetRoomState
	{	
		[Serializable]
		public class Dao
		{
			/// <summary>
			/// The explicit values let a numeric type in the reply map to these members: 0 is
			/// private and 1 is public.
			/// </summary>
			public enum eType
			{
				private_room = 0,
				public_room  = 1,
			}

			public string        owner;
			public int           max_players = 0;
			public string        id;
			/// <summary>
			/// When the reply leaves a field out, it keeps its initializer value here. For example,
			/// a missing type still reads as private_room.
			/// </summary>
			public eType         type        = eType.private_room;
			public string        title       = string.Empty;
			public string 		 room_key    = string.Empty;
			public NetRoomPlayerDao[] players = new NetRoomPlayerDao[0];
		}
		
		public class Result
		{
			public Result() {}

			public void Update(Dao dao)
			{
				Data = dao;
			}

			public Dao Data { get; private set; }
		}

		public static IEnumerator Run(Result result, Channel _channel)
		{
			Push push = _channel.Push("room_state");

			while (!push.reply.HasValue) yield return null;

			var dao = push.reply.Value.response.ToObject<Dao>();
			result.Update(dao);
		}
	}
}
