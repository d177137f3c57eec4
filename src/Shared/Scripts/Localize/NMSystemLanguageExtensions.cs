namespace Shared.Scripts.Localize
{
	public static class NMSystemLanguageExtensions
	{
		/// <summary>
		/// The two-letter code that names the language's asset ("&lt;code&gt;LangPrefab" in the
		/// "locale" bundle). Japanese is "jp", as its asset is named, not the ISO "ja".
		/// </summary>
		public static string IsoCode(this NMSystemLanguage language)
		{
			switch (language)
			{
				case NMSystemLanguage.German: return "de";
				case NMSystemLanguage.French: return "fr";
				case NMSystemLanguage.Italian: return "it";
				case NMSystemLanguage.Spanish: return "es";
				case NMSystemLanguage.Russian: return "ru";
				case NMSystemLanguage.Japanese: return "jp";
				case NMSystemLanguage.SimplifiedChinese: return "zh";
				default: return "en";
			}
		}
	}
}
