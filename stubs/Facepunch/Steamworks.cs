// Stand-in for Facepunch.Steamworks (the Steam client wrapper): Steam is a host program that is not
// rebuilt here. A plain stand-in that lets the game's Steam code run: STUBS_STEAM_USER ("name:id")
// names the signed-in Steam user, and STUBS_STEAM_FRIENDS ("name:id:online,name:id:offline,...")
// their friends. Unset, Steam is not running: a Client never becomes valid and there are no friends.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facepunch.Steamworks
{
    /// <summary>The connection to the local Steam client for one app id.</summary>
    public class Client : IDisposable
    {
        public static Client Instance { get; private set; }

        /// <summary>True once connected to a running Steam client: when STUBS_STEAM_USER names a user.</summary>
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
            var user = Environment.GetEnvironmentVariable("STUBS_STEAM_USER")?.Split(':');
            if (user != null && user.Length >= 2 && ulong.TryParse(user[1], out var id))
            {
                Username = user[0];
                SteamId = id;
                IsValid = true;
            }
        }

        /// <summary>Runs the Steam callbacks; the stand-in answers at once, so none are pending.</summary>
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

        /// <summary>Reloads the list from the Steam client: the friends STUBS_STEAM_FRIENDS names.</summary>
        public void Refresh()
        {
            _all.Clear();
            if (!_client.IsValid) return;
            var list = Environment.GetEnvironmentVariable("STUBS_STEAM_FRIENDS") ?? "";
            foreach (var entry in list.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var f = entry.Split(':');
                if (f.Length >= 2 && ulong.TryParse(f[1], out var id))
                    _all.Add(new SteamFriend { Id = id, Name = f[0], IsOnline = f.Length > 2 && f[2] == "online" });
            }
        }

        public SteamFriend Get(ulong steamId) => _all.Find(f => f.Id == steamId);

        /// <summary>Fetches an avatar: a blank image of the size's pixels; null when Steam is not running.</summary>
        public void GetAvatar(AvatarSize size, ulong steamId, Action<AvatarImage> callback)
        {
            if (!_client.IsValid) { callback?.Invoke(null); return; }
            int side = size == AvatarSize.Small ? 32 : size == AvatarSize.Medium ? 64 : 184;
            callback?.Invoke(new AvatarImage { Width = side, Height = side, Data = new byte[side * side * 4] });
        }
    }

    public class SteamFriend
    {
        public ulong Id { get; internal set; }
        public string Name { get; internal set; }
        public bool IsOnline { get; internal set; }

        /// <summary>Sends a game invite whose connect string Steam passes to the game on launch: here
        /// the invite and its connect string go to the log.</summary>
        public bool InviteToGame(string connectString)
        {
            Debug.Log("Steam invite to " + Name + " (" + Id + "): " + connectString);
            return true;
        }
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
