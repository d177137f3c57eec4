// Stand-in for Facepunch.Steamworks (the Steam client wrapper): Steam is a host program that is not
// running here, so a Client never becomes valid and the friends list stays empty.
using System;
using System.Collections.Generic;

namespace Facepunch.Steamworks
{
    /// <summary>The connection to the local Steam client for one app id.</summary>
    public class Client : IDisposable
    {
        public static Client Instance { get; private set; }

        /// <summary>True once connected to a running Steam client; never here.</summary>
        public bool IsValid { get; private set; }
        public uint AppId { get; }
        public ulong SteamId { get; private set; }
        public string Username { get; private set; }
        public Friends Friends { get; }

        public Client(uint appId)
        {
            AppId = appId;
            Friends = new Friends(this);
            Instance = this;
        }

        /// <summary>Runs the Steam callbacks; nothing arrives without a Steam client.</summary>
        public void Update() { }

        public void Dispose()
        {
            IsValid = false;
            if (Instance == this) Instance = null;
        }
    }

    /// <summary>The user's Steam friends.</summary>
    public class Friends
    {
        public enum AvatarSize { Small, Medium, Large }

        readonly Client _client;
        readonly List<SteamFriend> _all = new List<SteamFriend>();

        internal Friends(Client client) { _client = client; }

        public IEnumerable<SteamFriend> AllFriends => _all;

        /// <summary>Reloads the list from the Steam client: empty when it is not running.</summary>
        public void Refresh() { _all.Clear(); }

        public SteamFriend Get(ulong steamId) => _all.Find(f => f.Id == steamId);

        /// <summary>Fetches an avatar; the callback gets null when Steam has none to give.</summary>
        public void GetAvatar(AvatarSize size, ulong steamId, Action<AvatarImage> callback)
        {
            if (!_client.IsValid) callback?.Invoke(null);
        }
    }

    public class SteamFriend
    {
        public ulong Id { get; internal set; }
        public string Name { get; internal set; }
        public bool IsOnline { get; internal set; }

        /// <summary>Sends a game invite whose connect string Steam passes to the game on launch.</summary>
        public bool InviteToGame(string connectString) => false;
    }

    /// <summary>An avatar's RGBA pixels, top row first.</summary>
    public class AvatarImage
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public byte[] Data { get; internal set; }
        public bool IsError { get; internal set; }
    }
}
