/*
 * Holds one leaderboard row as read-only values. It is filled either field by field or by copying
 * a REST API Player object, and nothing in it changes after construction.
 */
using System;
using TorsaNix.RestApi.GameLeaderboard;

public class LeaderboardEntry
{
    private int _rank;
    private int _id;
    private int _score;
    private string _context;
    private string _name;
    private string _avatar;
    private DateTime? _when;

    /// <summary>
    /// Internal, so only code in this assembly builds rows directly; the debug friends list uses it
    /// and passes null for When.
    /// </summary>
    internal LeaderboardEntry(int rank, int id, int score, string context, string name, string avatar, DateTime? when)
    {
        _rank = rank;
        _id = id;
        _score = score;
        _context = context;
        _name = name;
        _avatar = avatar;
        _when = when;
    }

    /// <summary>
    /// Copies each Player value once, so later changes to that Player object do not reach this
    /// entry.
    /// </summary>
    public LeaderboardEntry(Player player)
    {
        _rank = player.Rank;
        _id = player.Id;
        _score = player.Score;
        _context = player.Context;
        _name = player.Name;
        _avatar = player.Avatar;
        _when = player.When;
    }

    public int Rank { get { return _rank; } }
    public int Id { get { return _id; } }
    public int Score { get { return _score; } }
    public string Context { get { return _context; } }
    public string Name { get { return _name; } }
    public string Avatar { get { return _avatar; } }
    /// <summary>
    /// Null when the row carries no time.
    /// </summary>
    public DateTime? When { get { return _when; } }
}
