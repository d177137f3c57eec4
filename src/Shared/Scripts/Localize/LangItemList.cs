using System;
using System.Collections.Generic;

namespace Shared.Scripts.Localize
{
	/// <summary>
	/// The serialized terms of a language, in the order they were authored.
	/// </summary>
	[Serializable]
	public class LangItemList
	{
		public List<LangItem> m_items = new List<LangItem>();
	}
}
