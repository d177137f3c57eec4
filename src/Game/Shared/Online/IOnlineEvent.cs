namespace Game.Shared.Online
{
	/// <summary>
	/// Marks the online events: connect, lobby and room entry and exit, joins and channel messages.
	/// </summary>
	public interface IOnlineEvent
	{
	}
}
