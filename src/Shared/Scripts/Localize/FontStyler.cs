using System;
using Shared.Scripts.UI;
using TMPro;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Localize
{
	/// <summary>
	/// Gives the text beside it (a TextMesh Pro text, else a native Text) the font of its style in
	/// the current language, and the material of the selection state of the button it sits under.
	/// </summary>
	public abstract class FontStyler<TFontStyle> : MonoBehaviour, IFontStyler where TFontStyle : struct, IComparable, IConvertible, IFormattable
	{
		[Inject] protected LocalisationService<TFontStyle> _localisation;

		[SerializeField] protected TFontStyle fontStyle;

		protected TMP_Text _targetText;
		protected UnityEngine.UI.Text _nativeTargetText;
		protected CalmeFenButton.USelectionState _selectedState = CalmeFenButton.USelectionState.Normal;

		private void Awake()
		{
			FindTargets();
		}

		protected virtual void OnEnable()
		{
			FindTargets();
			UpdateStyle();
		}

		public virtual void UpdateStyle()
		{
			// Before injection, or before the first language has loaded, there is nothing to apply.
			if (_localisation == null || _localisation.CurrentLanguageData == null) return;
			FindTargets();

			FontStyleData style;
			if (!_localisation.CurrentLanguageData.fontStyles.TryGetValue(fontStyle, out style) || style == null) return;

			if (_targetText != null)
			{
				_targetText.font = style.font;
				_targetText.fontMaterial = style.GetStateMaterial(_selectedState);
			}
			else if (_nativeTargetText != null)
			{
				// Native text uses the TTF font and receives no material.
				_nativeTargetText.font = style.ttfFont;
			}
		}

		public void SetSelectedState(CalmeFenButton.USelectionState state)
		{
			_selectedState = state;
			UpdateStyle();
		}

		private void FindTargets()
		{
			if (_targetText == null) _targetText = GetComponent<TMP_Text>();
			if (_targetText == null && _nativeTargetText == null) _nativeTargetText = GetComponent<UnityEngine.UI.Text>();
		}
	}
}
