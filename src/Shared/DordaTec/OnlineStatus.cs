namespace Shared.DordaTec
{
	/// <summary>
	/// Offline comes first, so a new service starts Offline.
	/// </summary>
	public enum OnlineStatus
	{
		Offline,
		Connecting,
		Online
	}
}
