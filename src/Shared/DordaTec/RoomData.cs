/*
 * Holds a room's state for both transports: identity and limits copied from a room-state Dao, a
 * player list kept sorted by player number, and queues to which the rooms append incoming game
 * actions and chat. Player changes arrive through PlayerJoined and PlayerLeft, and SetNewLeader
 * replaces LeaderId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using AiUnity.Common.Patterns;
using Game.Shared.Online;
using static Shared.DordaTec.NetRoutines.GetRoomState;

namespace Shared.DordaTec
{
    public class RoomData
    {
        /// <summary>
        /// Entries stay queued until something dequeues them; nothing in this class removes them.
        /// </summary>
        public readonly Queue<GameEvent> Messages = new Queue<GameEvent>();
        public readonly Queue<GameChatEvent> ChatMessages = new Queue<GameChatEvent>();

        public string Name;
        public string Id;
        public string LeaderId;
        public int MaxPlayers;
        public string InviteKey;
        public Dao.eType RoomType;

        public List<Player> Players;

        public RoomData(Dao data)
        {
            Name = data.title;
            Id = data.id;
            LeaderId = data.owner;
            MaxPlayers = data.max_players;
            RoomType = data.type;
            InviteKey = data.room_key;
            Players = data.players.Select(e => new Player(e)).ToList();
            // Sorted ascending by Number; the sort is repeated after every player change so the
            // order holds.
            Players.Sort((lhs, rhs) => lhs.Number - rhs.Number);
        }

        public void OnMessage(GameEvent message)
        {
            Messages.Enqueue(message);
        }

        public void OnChatMessage(GameChatEvent message)
        {
            ChatMessages.Enqueue(message);
        }

        public int PlayerCount { get { return Players.Count; } }
        /// <summary>
        /// True once the count reaches MaxPlayers; a MaxPlayers of zero reports full even when the
        /// room is empty.
        /// </summary>
        public bool IsFull { get { return Players.Count >= MaxPlayers; } }

        public string GetPlayerIdForIndex(int index)
        {
            return string.Empty;
        }

        public void PlayerEntered(string playerId) { }
        public void PlayerExited(string playerId) { }
        /// <summary>
        /// A player counts as a duplicate only when both id and number match, so the same id with a
        /// different number is added a second time.
        /// </summary>
        public void PlayerJoined(Player player)
        {
            if (Players.Find(p => p.Id == player.Id && p.Number == player.Number) == null)
            {
                Players.Add(player);
                Players.Sort((lhs, rhs) => lhs.Number - rhs.Number);
            }
        }
        public void PlayerLeft(string playerId)
        {
            // Assigns a new list without any player of that id, so a reference to Players taken
            // earlier still holds the removed players.
            Players = Players.Where(p => p.Id != playerId).ToList();
            Players.Sort((lhs, rhs) => lhs.Number - rhs.Number);
        }

        public void SetNewLeader(string newLeader)
        {
            LeaderId = newLeader;
        }
    }

    public class Player
    {
        public Player(NetRoomPlayerDao player)
        {
            Id = player.id;
            Number = player.number;
        }

        public string Id { get; private set; }
        public int Number { get; private set; }
    }
}
