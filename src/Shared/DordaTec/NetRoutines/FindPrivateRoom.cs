/*
 * Coroutine that sends a room key under "room_key" to look up a private room. After the reply
 * arrives, the room id parsed from it is kept in Result.
 */
using Phoenix;
using System.Collections;
using UnityEngine;

namespace Shared.DordaTec.NetRoutines
{
	public static class FindPrivateRoom
	{	
		[System.Serializable]
		public class Dao
		{
			public string room_id  = string.Empty;
		}
		
		public class Result
		{
			Dao _dao;
			public Result() {}

			public void Update(Dao dao)
			{
				_dao = dao;
			}

			/// <summary>
			/// Valid only after Run completes, because _dao is null until then.
			/// </summary>
			public string RoomId => _dao.room_id;
		}

		public static IEnumerator Run(string key, Result result, Channel _channel)
		{
			Push push = _channel.Push("find_private_room", new System.Collections.Generic.Dictionary<string, object>{{"room_key", key}});

			while (!push.reply.HasValue) yield return null;

			var dao = push.reply.Value.response.ToObject<Dao>();
			result.Update(dao);
		}
	}
}
