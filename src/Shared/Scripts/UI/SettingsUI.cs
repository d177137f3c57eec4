/*
 * Base for settings screens that turns settings input into calls on the injected music,
 * sound-effect, frame-rate and localisation services. Subclasses show the chosen language's name
 * through UpdateLanguageDisplay. Start finds the current language in the supported-language list.
 * The left and right handlers step that index with wraparound, set the language and pass its
 * localised name on. Fast mode is stored in PlayerPrefs as 1 or 0.
 */
using LoveLetter.Scripts.Audio;
using Shared.Scripts.Services;
using UnityEngine;
using Zenject;
using Game.Localisation;
using Shared.Scripts.Localize;

namespace Shared.Scripts.UI {
    public abstract class SettingsUI : MonoBehaviour {
        [Inject]
        protected MusicService _music;

        [Inject]
        protected LLSFXService _sfx;
        
        [Inject]
        protected FrameRateService _fpsService;

        [Inject]
        protected LLLocalisationService _localisation;

        /// <summary>
        /// Index into GetSupportedLanguages(). Both language handlers keep it in range by wrapping
        /// at either end.
        /// </summary>
        private int _selectedLanguageIndex;

        protected abstract void UpdateLanguageDisplay(string languageText);

        /// <summary>
        /// Must run before either language handler, because both step from the index found here.
        /// </summary>
        protected virtual void Start() {
            _selectedLanguageIndex = LocalisationService<LLLanguageData.LLFontStyle>.GetSupportedLanguages().IndexOf(_localisation.CurrentLanguage);
            UpdateLanguageDisplayInternal();
        }

        protected void ChangeMusicVolume(float value) {
            _music.SetNormalVolume(value);
        }

        protected void ChangeSFXVolume(float value) {
            _sfx.SetNormalVolume(value);
        }
        
        public void OnPointerUp() {
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuSelect, 0f);
        }

        public void ChangePerformanceMode(int performanceMode) {
            _fpsService.performanceMode = performanceMode;
        }
        
        public void ChangeLanguageRight() {
            // With 3 languages, for example, index 2 steps right to 0, and index 0 steps left to
            // 2.
            _selectedLanguageIndex += 1;
            var supLangCnt = LocalisationService<LLLanguageData.LLFontStyle>.GetSupportedLanguages().Count;
            if (_selectedLanguageIndex >= supLangCnt) {
                _selectedLanguageIndex = 0;
            }
            ChangeLanguage();
        }
        
        public void ChangeLanguageLeft() {
            _selectedLanguageIndex -= 1;
            if (_selectedLanguageIndex < 0) {
                _selectedLanguageIndex = LocalisationService<LLLanguageData.LLFontStyle>.GetSupportedLanguages().Count - 1;
            }
            ChangeLanguage();
        }

        private void ChangeLanguage() {
            var supportedLanguages = LocalisationService<LLLanguageData.LLFontStyle>.GetSupportedLanguages();
            NMSystemLanguage language = supportedLanguages[_selectedLanguageIndex];
            _localisation.SetLanguage(language);
            UpdateLanguageDisplayInternal();
        }

        private void UpdateLanguageDisplayInternal() {
            var supportedLanguages = LocalisationService<LLLanguageData.LLFontStyle>.GetSupportedLanguages();
            NMSystemLanguage language = supportedLanguages[_selectedLanguageIndex];

            // The display name is looked up under the key "language_" followed by the language
            // value as text.
            string languageText = _localisation.GetText("language_" + language);
            
            UpdateLanguageDisplay(languageText);
        }

        protected void ToggleGameSpeed(bool fastModeEnabled) {
            // Save writes the preference to disk at once rather than when the application quits.
            PlayerPrefs.SetInt("enable_fast_mode", fastModeEnabled ? 1 : 0);
            PlayerPrefs.Save();
        }
        
    }
}
