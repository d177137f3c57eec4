namespace Shared.Scripts.Localize
{
	/// <summary>
	/// The languages the game can be shown in. The value is stored as an int in the player's
	/// preferences, so the order must not change.
	/// </summary>
	public enum NMSystemLanguage
	{
		English,
		German,
		French,
		Italian,
		Spanish,
		Russian,
		Japanese,
		SimplifiedChinese
	}
}
