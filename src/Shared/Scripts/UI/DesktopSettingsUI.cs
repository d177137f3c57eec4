/*
 * Desktop settings screen on top of SettingsUI. It holds volume sliders with step buttons, monitor
 * selection, windowed/borderless mode, and pause-when-unfocused and fast-mode toggles. Start loads
 * current volumes and saved PlayerPrefs into the controls while _settingUp is true, so the change
 * handlers ignore those programmatic updates. Monitor and mode changes are passed to
 * ResolutionManager.SetScreenMode as a coroutine. Update keeps the mode dropdown and windowed
 * toggle matched to Screen.fullScreenMode when it changes elsewhere.
 */
using System;
using System.Collections.Generic;
using Shared.Scripts.Settings;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Shared.Scripts.UI
{
    public abstract class DesktopSettingsUI : SettingsUI
    {
        [SerializeField, Required] private Slider _bgmSlider;
        [SerializeField, Required] private Button _increaseBGMVolumeButton;
        [SerializeField, Required] private Button _decreaseBGMVolumeStepButton;

        [Space]
        [SerializeField, Required] private Slider _sfxSlider;
        [SerializeField, Required] private Button _increaseSFXVolumeButton;
        [SerializeField, Required] private Button _decreaseSFXVolumeStepButton;

        [Space]
        [SerializeField, Required] private TextMeshProUGUI _languageLabel;
        
        [SerializeField] private Dropdown _resolutionDropdown;
        [SerializeField] private CanvasGroup _resolutionsDropdownCanvasGroup;
        [SerializeField] private Dropdown _fullScreenModeDropdown;
        [SerializeField] private Toggle _windowedMode;
        [SerializeField] private Toggle _outOfFocusToggle;
        [SerializeField] private Toggle _gameSpeedToggle;
        
        [Inject] private ResolutionManager _resolutionManager;

        /// <summary>
        /// Starts true so callbacks fired while Start fills the controls do nothing; also raised
        /// around programmatic toggle changes.
        /// </summary>
        private bool _settingUp = true;

        /// <summary>
        /// Amount each step button adds to or removes from a slider.
        /// </summary>
        private float _volumeStep = .1f;

        protected override void Start()
        {
            base.Start();

            _bgmSlider.value = _music.CurrentVolume;
            _sfxSlider.value = _sfx.CurrentVolume;
            
            _resolutionDropdown.ClearOptions ();
            _resolutionDropdown.AddOptions (GetMonitorOptions ());
            _fullScreenModeDropdown.ClearOptions();
            _fullScreenModeDropdown.AddOptions (GetFullScreenModeOptions ());

            // Monitor index defaults to 0 when nothing is saved.
            _resolutionDropdown.value = PlayerPrefs.GetInt("selected_monitor", 0);
            _resolutionDropdown.RefreshShownValue();

            // A saved mode is stored as its int value; without one, the current screen mode is
            // shown.
            var currentMode = PlayerPrefs.HasKey("SelectedScreenMode") ? 
                (FullScreenMode)PlayerPrefs.GetInt("SelectedScreenMode") : Screen.fullScreenMode;

            _windowedMode.isOn = currentMode == FullScreenMode.Windowed;
            // The dropdown index is the mode's position in GetSupportedScreenModes, so that
            // array's order must match the option list built by GetFullScreenModeOptions.
            _fullScreenModeDropdown.value = Array.IndexOf(_resolutionManager.GetSupportedScreenModes(), currentMode); 
            _fullScreenModeDropdown.RefreshShownValue();
            
            int pauseInt = 0;
            // Pausing when unfocused is off unless a 1 has been saved.
            if (PlayerPrefs.HasKey("pause_when_out_of_focus"))
            {
                pauseInt = PlayerPrefs.GetInt("pause_when_out_of_focus");
            }

            _outOfFocusToggle.isOn = pauseInt == 1;
            _gameSpeedToggle.isOn = PlayerPrefs.GetInt("enable_fast_mode", 0) == 1;

            _settingUp = false;
        }

        public void SelectOutOfFocusOption()
        {
            if (_outOfFocusToggle.isOn)
                PlayerPrefs.SetInt("pause_when_out_of_focus", 1);
            else
                PlayerPrefs.SetInt("pause_when_out_of_focus", 0);
            // Saved at once, so the choice persists even if the settings screen is not closed
            // normally.
            PlayerPrefs.Save();
        }

        public void SelectScreenResOption()
        {
            if (_settingUp)
                return;

            // Stores the chosen monitor, then reapplies the screen mode so the change takes
            // effect.
            _resolutionManager.SelectedMonitor = _resolutionDropdown.value;
            SelectFullScreenModeOption();
        }

        List<Dropdown.OptionData> GetMonitorOptions()
        {
            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            // One option per display, labelled by its index starting at 0.
            for (int i = 0; i < _resolutionManager.GetAllDisplays().Length; i++)
            {
                options.Add(new Dropdown.OptionData("Monitor " + i));
            }

            return options;
        }

        public void SelectFullScreenModeOption()
        {
            if (_settingUp)
                return;

            // The mode comes from the windowed toggle, not from the mode dropdown.
            var selectedMode = _windowedMode.isOn ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow;
            SetFullScreenMode(selectedMode);
        }

        private void SetFullScreenMode(FullScreenMode mode)
        {
            if (mode == FullScreenMode.FullScreenWindow)
            {
                // Raising _settingUp here makes any callback fired by the toggle change return
                // early instead of applying the mode again.
                _settingUp = true;
                _windowedMode.isOn = false;
                _settingUp = false;
            }
            else 
            {
                _windowedMode.isOn = true;
            }
            StartCoroutine(_resolutionManager.SetScreenMode(mode));
        }

        List<Dropdown.OptionData> GetFullScreenModeOptions()
        {
            return new List<Dropdown.OptionData>
            {
                new Dropdown.OptionData("Windowed"),
                new Dropdown.OptionData("Borderless Windowed")
            };
        }

        private void Update()
        {
            var actualMode = Screen.fullScreenMode;
            // Runs every frame; the dropdown is only rewritten when the actual mode no longer
            // matches the mode at its current index.
            if (actualMode != _resolutionManager.GetSupportedScreenModes()[_fullScreenModeDropdown.value])
            {
                // Guard keeps the control updates below from being treated as player choices.
                _settingUp = true;
                _fullScreenModeDropdown.value = Array.IndexOf(_resolutionManager.GetSupportedScreenModes(), actualMode);
                _fullScreenModeDropdown.RefreshShownValue();

                if (actualMode == FullScreenMode.FullScreenWindow)
                {
                    _windowedMode.isOn = false;
                }
                else
                {
                    _windowedMode.isOn = true;
                }
                
                _settingUp = false;
            }
        }

        public void SetMusicVolume()
        {
            ChangeMusicVolume(_bgmSlider.value);
        }

        public void IncreaseBGMVolume()
        {
            var curVal = _bgmSlider.value;
            // No step is taken once the slider is at its maximum; a step that overshoots is left
            // to the slider's own range limits.
            if (curVal >= _bgmSlider.maxValue)
                return;
            curVal += _volumeStep;
            _bgmSlider.value = curVal;
        }

        public void DecreaseBGMVolume()
        {
            var curVal = _bgmSlider.value;
            // Mirror of the increase case at the slider's minimum.
            if (curVal <= _bgmSlider.minValue)
                return;
            curVal -= _volumeStep;
            _bgmSlider.value = curVal;
        }

        public void SetSFXVolume()
        {
            ChangeSFXVolume(_sfxSlider.value);
        }

        public void IncreaseSFXVolume()
        {
            var curVal = _sfxSlider.value;
            // Same stepping rule as IncreaseBGMVolume, for the sound effects slider.
            if (curVal >= _sfxSlider.maxValue)
                return;
            curVal += _volumeStep;
            _sfxSlider.value = curVal;
        }

        public void DecreaseSFXVolume()
        {
            var curVal = _sfxSlider.value;
            // Same stepping rule as DecreaseBGMVolume, for the sound effects slider.
            if (curVal <= _sfxSlider.minValue)
                return;
            curVal -= _volumeStep;
            _sfxSlider.value = curVal;
        }

        /// <summary>
        /// Shows the language name supplied by SettingsUI.
        /// </summary>
        protected override void UpdateLanguageDisplay(string languageText)
        {
            _languageLabel.text = languageText;
        }

        public void ToggleGameSpeed()
        {
            // Passes the toggle state to the SettingsUI overload.
            ToggleGameSpeed(_gameSpeedToggle.isOn);
        }
    }
}
