/*
 * Data shapes that Json.NET or Unity serialization fill from online room and presence messages:
 * room lists, room removals, join results, players joining or leaving, and leader changes. The
 * field names follow the messages' snake_case keys, so renaming a field breaks the mapping.
 * Presence data stays as dictionaries keyed by user.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Shared.Online
{ 
	[Serializable]
	public class NetPresenceDiffApiDao
	{
		/// <summary>
		/// These fields are private, so Json.NET fills them only because of the JsonProperty
		/// attribute.
		/// </summary>
		[Newtonsoft.Json.JsonProperty]
		Dictionary<string, object> leaves;
		[Newtonsoft.Json.JsonProperty]
		Dictionary<string, object> joins;

		/// <summary>
		/// Only the dictionary keys are returned, and each entry's value is dropped. If the key is
		/// missing from the message, the result is an empty array, not null.
		/// </summary>
		public string[] Leaves => leaves != null ? leaves.Keys.ToArray() : new string[0];
		public string[] Joins  => joins  != null ? joins .Keys.ToArray() : new string[0];
	}

	[Serializable]
	public class NetPresenceStateApiDao : Dictionary<string, object>
	{
		public string[] Users => Keys.ToArray();
	}

	[Serializable]
	public class NetRoomApiDao
	{
		public string id       = string.Empty;
		public string title    = string.Empty;
		public NetRoomPlayerDao[] players = new NetRoomPlayerDao[0];
		public int max_players = 0;
	}
	
	[Serializable]
	public class NetRoomRemovedApiDao
	{
		public string id = string.Empty;
	}

	[Serializable]
	public class NetRoomListApiDao
	{
		public NetRoomApiDao[] Items = new NetRoomApiDao[0];
	}

	[Serializable]
	public class JoinResultApiDao
	{
		public JoinGameEvent.eResult result;
	}

	[Serializable]
	public class NetRoomPlayerDao
	{
		public string id     = null;
		public int    number = 0;
	}

	[Serializable]
	public class NetUserJoinApiDao : NetRoomPlayerDao
	{}

	[Serializable]
	public class NetUserLeftApiDao
	{
		public string player_id;
	}

	[Serializable]
	public class NetNewLeaderDao
	{
		public string player_id;
	}

}
