/*
 * Coroutine that pushes "create_room" on the channel and waits frame by frame for the reply. It
 * then stores the reply's status and the parsed room id and player cap in the caller's Result.
 */
using Phoenix;
using System.Collections;
using UnityEngine;

namespace Shared.DordaTec.NetRoutines
{
	public static class CreatePublicRoom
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

			public void Update(Reply.Status status, Dao dao)
			{
				Data = dao;
				Status = status;
			}

			/// <summary>
			/// This throws until Run has called Update, because Data starts out null.
			/// </summary>
			public string RoomId => Data.id;
			public Reply.Status Status { get; private set; }
			public Dao Data { get; private set; }
		}

		public static IEnumerator Run(Result result, Channel _channel)
		{
			Push push = _channel.Push("create_room");

			while (!push.reply.HasValue) yield return null;

			var dao = push.reply.Value.response.ToObject<Dao>();
			result.Update(push.reply.Value.status, dao);
		}

	}
}
