/*
 * Defines the game's font-style enum and specialises the shared localisation types for it. It adds
 * a text styler that switches to a second set of font styles when the current language's font
 * cannot draw the text. That fallback set is loaded from an asset bundle into a static dictionary
 * shared by all instances.
 */
using UnityEngine;
using UniRx;
using TMPro;
using System.Collections.Generic;
using UnityEngine.Assertions;
using System;
using Shared.Scripts;
using Zenject;

using Shared.Scripts.Localize;
using Shared.Scripts.Services;

namespace Game.Localisation
{
	public class LLFontStyler : FontStyler<LLLanguageData.LLFontStyle> { }

	public class LLLanguageData : LanguageData<LLLanguageData.LLFontStyle>
	{
		public enum LLFontStyle
		{
			Header,
			Body,
			GelButton
		}
	}

	public class LLLocalisationService : LocalisationService<LLLanguageData.LLFontStyle> { }

	public class LLUsernameFontStyler: LLFontStyler {
		[Inject] protected AssetBundleService _assetBundles;

		protected static Dictionary<LLLanguageData.LLFontStyle, FontStyleData> UnicodeStyles;
		
		protected override void OnEnable () {
			// Only the first enabled instance loads the prefab; later ones reuse the static table,
			// which is filled before base.OnEnable runs.
			if ( UnicodeStyles == null ) {
				GameObject prefab = _assetBundles.LoadAsset<GameObject>( "locale", "jpLangPrefab" );
				UnicodeStyles = prefab.GetComponent<LanguageData<LLLanguageData.LLFontStyle>>().fontStyles;			
			}
			base.OnEnable();
		}

		public override void UpdateStyle() {			
			if ( _localisation == null ) return;

			FontStyleData useStyle = _localisation.CurrentLanguageData.fontStyles[fontStyle];

			string currentText = _targetText == null ? _nativeTargetText.text : _targetText.text;
			if ( currentText.Equals( string.Empty ) ) return;

			List<char> missingChars;
			// If the current language's font lacks any character of the text, the fallback style
			// is used instead.
			if ( !useStyle.font.HasCharacters( currentText, out missingChars ) ) {
				useStyle = UnicodeStyles[fontStyle];
			}
			if ( _targetText != null ) {
				List<char> unicodeMissingChars;
				//Prefer to use the default language styler unless 
				//  the default language is significantly more missing characters
				//  then the Unicode language.
				//  This is an edge case with users with lots of Japanese characters and English numbers perhaps.
				if ( !UnicodeStyles[fontStyle].font.HasCharacters( currentText, out unicodeMissingChars )
					&& unicodeMissingChars != null 
					&& missingChars.Count <= unicodeMissingChars.Count ) {
					
					// Example: the current font misses 2 characters and the fallback misses 5;
					// since 2 ≤ 5 the current language style is restored.
					useStyle = _localisation.CurrentLanguageData.fontStyles[fontStyle];
				}
				_targetText.font = useStyle.font;
				_targetText.fontMaterial = useStyle.GetStateMaterial( _selectedState );
			} else {
				// Without _targetText, only the native text's ttfFont is swapped and no material
				// is set.
				_nativeTargetText.font = useStyle.ttfFont;
			}
		}
		
	}	
}
