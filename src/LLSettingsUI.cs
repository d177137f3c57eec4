/*
 * Connects settings widgets to the shared settings screen. Start copies the current music and
 * effect volumes, performance mode and saved fast-mode flag into the widgets. Each setter, wired
 * to a widget, passes that widget's value to the matching base method.
 */
using Game.Localisation;
using Sirenix.OdinInspector;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class LLSettingsUI : SettingsUI
{
    [SerializeField, Required] private Slider _bgmSlider;
    [SerializeField, Required] private Slider _sfxSlider;
    [SerializeField, Required] private Slider _performanceSlider;
    [SerializeField, Required] private Toggle _gameSpeedToggle;
    [SerializeField, Required] private TextMeshProUGUI _languageLabel;

    protected override void Start()
    {
        base.Start();
        _bgmSlider.value = _music.CurrentVolume;
        _sfxSlider.value = _sfx.CurrentVolume;
        // The performance mode is stored on the slider as its integer value and cast back in
        // SetPerformanceMode, so slider steps must match the mode values.
        _performanceSlider.value = (int) _fpsService.performanceMode;
        // A missing key reads as 0, so fast mode is off until a 1 is saved.
        _gameSpeedToggle.isOn = PlayerPrefs.GetInt("enable_fast_mode", 0) == 1;
    }

    public void SetSFXVolume()
    {
        ChangeSFXVolume(_sfxSlider.value);
    }

    public void SetMusicVolume()
    {
        ChangeMusicVolume(_bgmSlider.value);
    }

    public void SetPerformanceMode()
    {
        ChangePerformanceMode((int)_performanceSlider.value);
    }

    public void ToggleFastMode()
    {
        ToggleGameSpeed(_gameSpeedToggle.isOn);
    }

    protected override void UpdateLanguageDisplay(string languageText)
    {
        _languageLabel.text = languageText;
    }
}
