/// <summary>
/// Told when the player picks another language, so that it can re-read its texts.
/// </summary>
public interface ILanguageChangedListener
{
	void OnLanguageChanged();
}
