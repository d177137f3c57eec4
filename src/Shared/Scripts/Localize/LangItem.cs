using System;

namespace Shared.Scripts.Localize
{
	/// <summary>
	/// One term of a language: the key the code asks for and the text shown for it.
	/// </summary>
	[Serializable]
	public class LangItem
	{
		public string m_key;
		public string m_text;
	}
}
