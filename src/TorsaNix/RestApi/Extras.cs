namespace TorsaNix.RestApi
{
	/// <summary>
	/// Additional details that a user query may ask the backend to include.
	/// </summary>
	public enum Extras
	{
		None,
	}
}
