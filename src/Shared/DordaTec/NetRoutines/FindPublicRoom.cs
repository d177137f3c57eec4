/*
 * Coroutine that pushes "find_public_room" and waits one frame at a time for the reply. It then
 * keeps the room id parsed from that reply in Result.
 */
using Phoenix;
using System.Collections;
using UnityEngine;

namespace Shared.DordaTec.NetRoutines
{
	public static class FindPublicRoom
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
			/// Read this only after Run has finished, because _dao is unset before that.
			/// </summary>
			public string RoomId => _dao.room_id;
		}

		public static IEnumerator Run(Result result, Channel _channel)
		{
			Push push = _channel.Push("find_public_room");

			while (!push.reply.HasValue) yield return null;

			var dao = push.reply.Value.response.ToObject<Dao>();
			result.Update(dao);
		}
	}
}
