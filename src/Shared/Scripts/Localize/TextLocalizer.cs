using Game.Localisation;
using TMPro;
using UnityEngine;
using Zenject;

namespace Shared.Scripts
{
	/// <summary>
	/// Shows the localised text of its key on the text beside it (a TextMesh Pro text, else a
	/// native Text), and shows it again when the language changes.
	/// </summary>
	public class TextLocalizer : MonoBehaviour, ILanguageChangedListener
	{
		[Inject] private LLLocalisationService _localisation;

		[SerializeField] private string _key;

		private TMP_Text _text;
		private UnityEngine.UI.Text _nativeText;

		private void OnEnable()
		{
			UpdateText();
		}

		// Scene objects may be injected after OnEnable; Start comes after the injection.
		private void Start()
		{
			UpdateText();
		}

		public void SetKey(string key)
		{
			_key = key;
			UpdateText();
		}

		public void UpdateText()
		{
			if (string.IsNullOrEmpty(_key) || _localisation == null || _localisation.CurrentLanguageData == null) return;

			string text = _localisation.GetText(_key);
			if (_text == null) _text = GetComponent<TMP_Text>();
			if (_text != null)
			{
				_text.text = text;
				return;
			}
			if (_nativeText == null) _nativeText = GetComponent<UnityEngine.UI.Text>();
			if (_nativeText != null) _nativeText.text = text;
		}

		public void OnLanguageChanged()
		{
			UpdateText();
		}
	}
}
