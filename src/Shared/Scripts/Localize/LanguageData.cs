using System;
using System.Collections.Generic;
using UnityEngine;

namespace Shared.Scripts.Localize
{
	/// <summary>
	/// The asset of one language: its terms and the fonts of each text style. The terms are read
	/// into a dictionary by Init; GetTerm gives null for a key the language lacks.
	/// </summary>
	public class LanguageData<TFontTypeEnum> : MonoBehaviour where TFontTypeEnum : struct, IComparable, IConvertible, IFormattable
	{
		public NMSystemLanguage m_language;

		public LangItemList m_langItems = new LangItemList();

		public Dictionary<TFontTypeEnum, FontStyleData> fontStyles = new Dictionary<TFontTypeEnum, FontStyleData>();

		/// <summary>
		/// Key to text, built from m_langItems by Init. A key listed twice keeps its last text.
		/// </summary>
		[NonSerialized]
		public Dictionary<string, string> m_dictionary;

		/// <summary>
		/// Builds the dictionary once; force rebuilds it from the current items.
		/// </summary>
		public void Init(bool force)
		{
			if (m_dictionary != null && !force) return;

			m_dictionary = new Dictionary<string, string>();
			if (m_langItems == null || m_langItems.m_items == null) return;
			foreach (var item in m_langItems.m_items)
			{
				if (item == null || string.IsNullOrEmpty(item.m_key)) continue;
				m_dictionary[item.m_key] = item.m_text;
			}
		}

		public string GetTerm(string key)
		{
			Init(false);
			if (key == null) return null;
			string text;
			return m_dictionary.TryGetValue(key, out text) ? text : null;
		}
	}
}
