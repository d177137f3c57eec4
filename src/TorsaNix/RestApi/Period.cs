namespace TorsaNix.RestApi
{
	/// <summary>
	/// The span of time a leaderboard covers; the names are part of the endpoints' paths.
	/// </summary>
	public enum Period
	{
		ever,
		month,
		week,
		day,
	}
}
