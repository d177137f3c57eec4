namespace Shared.DordaTec
{
	/// <summary>
	/// Where the connection is: outside any room, or in one.
	/// </summary>
	public enum OnlineLocation
	{
		None,
		Room
	}
}
