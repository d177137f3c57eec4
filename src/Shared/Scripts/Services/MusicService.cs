/*
 * Plays one of four persistent music tracks, each instantiated from an asset-bundle prefab holding
 * an AudioSource, through a loaded music mixer. LoadRoutine does nothing when music is disabled;
 * otherwise it creates a persistent AudioListener, loads the mixer, then loads and routes the four
 * tracks in order before applying the saved volume. PlayTrack starts the chosen source, stops the
 * other three and remembers the choice, so pause and resume, which suspend and resume also call,
 * act only on that track. Dispose destroys whichever track and listener objects exist.
 */
using AiUnity.NLog.Core;
using UnityEngine;
using UnityEngine.Audio;
using Zenject;

namespace Shared.Scripts.Services
{
    public class MusicService : AsyncService, System.IDisposable, ISuspendHandler, IResumeHandler
    {
        [Inject] private AssetBundleService _assetBundles;
        private AudioMixer _mixer;
        private AudioSource _titleMusic;
        private AudioSource _ingame1Music;
        private AudioSource _ingame2Music;
        private AudioSource _ingame3Music;
        /// <summary>
        /// Defaults to Title until PlayTrack first records a track, so an early pause acts on the
        /// title source.
        /// </summary>
        private Track _currentAudioTrack;
        /// <summary>
        /// Created only when music is enabled at load time.
        /// </summary>
        private AudioListener _listener;

        public enum Track
        {
            Title,
            Ingame_1,
            Ingame_2,
            Ingame_3
        }

        private bool MusicEnabled => CalmeFenGlobalSettings.EnableMusic;

        /// <summary>
        /// Read once per track during loading, so the mixer must be loaded before any track is
        /// routed.
        /// </summary>
        private AudioMixerGroup _musicGroup => _mixer.FindMatchingGroups("Master")[0];

        public void Dispose()
        {
            // Unity's bool conversion is false for missing or destroyed components, so this works
            // after a skipped or partial load.
            if (_titleMusic) Object.DestroyImmediate(_titleMusic.gameObject);
            if (_ingame1Music) Object.DestroyImmediate(_ingame1Music.gameObject);
            if (_ingame2Music) Object.DestroyImmediate(_ingame2Music.gameObject);
            if (_ingame3Music) Object.DestroyImmediate(_ingame3Music.gameObject);
            if (_listener) Object.DestroyImmediate(_listener.gameObject);
        }

        protected override System.Collections.IEnumerator LoadRoutine()
        {
            // When disabled nothing is created; PlayTrack and SetNormalVolume return early while
            // the flag stays off, and pause and resume skip the null sources.
            if (!MusicEnabled) yield break;

            var listenerContainer = new GameObject("AudioListener");
            Object.DontDestroyOnLoad(listenerContainer);
            _listener = listenerContainer.AddComponent<AudioListener>();

            var mixerLoad = _assetBundles.LoadAssetAsync<AudioMixer>("audio", "MusicMixer");
            yield return mixerLoad;
            _mixer = mixerLoad.Asset;

            var titleLoad = _assetBundles.LoadAssetAsync<GameObject>("audio", "title");
            yield return titleLoad;
            // Instantiate makes a scene copy of the prefab and DontDestroyOnLoad keeps it across
            // scene loads; the same steps repeat for each in-game track.
            var titleGo = Object.Instantiate(titleLoad.Asset);
            Object.DontDestroyOnLoad(titleGo);
            _titleMusic = titleGo.GetComponent<AudioSource>();
            // Routing through the music group lets the volume set at the end of loading apply to
            // this source.
            _titleMusic.outputAudioMixerGroup = _musicGroup;

            var gameLoad1 = _assetBundles.LoadAssetAsync<GameObject>("audio", "ingame_1");
            yield return gameLoad1;
            var ingameGo1 = Object.Instantiate(gameLoad1.Asset);
            Object.DontDestroyOnLoad(ingameGo1);
            _ingame1Music = ingameGo1.GetComponent<AudioSource>();
            _ingame1Music.outputAudioMixerGroup = _musicGroup;

            var gameLoad2 = _assetBundles.LoadAssetAsync<GameObject>("audio", "ingame_2");
            yield return gameLoad2;
            var ingameGo2 = Object.Instantiate(gameLoad2.Asset);
            Object.DontDestroyOnLoad(ingameGo2);
            _ingame2Music = ingameGo2.GetComponent<AudioSource>();
            _ingame2Music.outputAudioMixerGroup = _musicGroup;

            var gameLoad3 = _assetBundles.LoadAssetAsync<GameObject>("audio", "ingame_3");
            yield return gameLoad3;
            var ingameGo3 = Object.Instantiate(gameLoad3.Asset);
            Object.DontDestroyOnLoad(ingameGo3);
            _ingame3Music = ingameGo3.GetComponent<AudioSource>();
            _ingame3Music.outputAudioMixerGroup = _musicGroup;

            // Applied last, once every track is routed to the mixer.
            SetNormalVolume(CurrentVolume);
        }

        public void PlayTrack(Track i_nextTrack)
        {
            // Returns before recording the track, so a request while disabled leaves
            // _currentAudioTrack unchanged.
            if (!MusicEnabled) return;

            _currentAudioTrack = i_nextTrack;

            switch (i_nextTrack)
            {
                case Track.Title:
                    _titleMusic.Play();
                    _ingame1Music.Stop();
                    _ingame2Music.Stop();
                    _ingame3Music.Stop();
                    break;
                case Track.Ingame_1:
                    _titleMusic.Stop();
                    _ingame1Music.Play();
                    _ingame2Music.Stop();
                    _ingame3Music.Stop();
                    break;
                case Track.Ingame_2:
                    _titleMusic.Stop();
                    _ingame1Music.Stop();
                    _ingame2Music.Play();
                    _ingame3Music.Stop();
                    break;
                case Track.Ingame_3:
                    _titleMusic.Stop();
                    _ingame1Music.Stop();
                    _ingame2Music.Stop();
                    _ingame3Music.Play();
                    break;
                default:
                    // Reached only by a Track value outside the four named members, such as a cast
                    // integer.
                    throw new System.ArgumentOutOfRangeException(nameof(i_nextTrack), i_nextTrack, null);
            }
        }

        /// <summary>
        /// Acts on the remembered track alone; the null checks cover skipped or unfinished loads.
        /// </summary>
        public void PauseTrack()
        {
            switch (_currentAudioTrack)
            {
                case Track.Title:
                    if (_titleMusic != null) _titleMusic.Pause();
                    break;
                case Track.Ingame_1:
                    if (_ingame1Music != null) _ingame1Music.Pause();
                    break;
                case Track.Ingame_2:
                    if (_ingame2Music != null) _ingame2Music.Pause();
                    break;
                case Track.Ingame_3:
                    if (_ingame3Music != null) _ingame3Music.Pause();
                    break;
            }
        }

        /// <summary>
        /// Calls Play on the remembered track only, with the same null checks as PauseTrack.
        /// </summary>
        public void ResumeTrack()
        {
            switch (_currentAudioTrack)
            {
                case Track.Title:
                    if (_titleMusic != null) _titleMusic.Play();
                    break;
                case Track.Ingame_1:
                    if (_ingame1Music != null) _ingame1Music.Play();
                    break;
                case Track.Ingame_2:
                    if (_ingame2Music != null) _ingame2Music.Play();
                    break;
                case Track.Ingame_3:
                    if (_ingame3Music != null) _ingame3Music.Play();
                    break;
            }
        }

        public float CurrentVolume
        {
            // Kept under its own PlayerPrefs key, separate from the SFX volume, defaulting to 0.5.
            get => PlayerPrefs.GetFloat("music_volume", 0.5f);
            private set => PlayerPrefs.SetFloat("music_volume", value);
        }

        public void SetNormalVolume(float value)
        {
            CurrentVolume = value;

            // Stored before this check, so a change made while music is off is kept.
            if (!MusicEnabled) return;

            const float maxValue = -5f;
            const float minValue = -80f;
            const float volumeDifference = maxValue - minValue;
            // Maps 0..1 onto log10(1..11), roughly 0..1.04, clamped to 1 so that values above 0.9
            // stay at maxValue. For example, 0.5 gives log10(6) ≈ 0.778, which becomes
            // 0.778 * 75 - 80 ≈ -21.6 dB.
            float AudioMixerValue = Mathf.Clamp01(Mathf.Log10(1 + value * 10f));
            float finalVolume = AudioMixerValue * volumeDifference + minValue;

            // Sets the music mixer's "masterVolume", independent of the parameter SFXService sets
            // on its own mixer.
            _mixer.SetFloat("masterVolume", finalVolume);
            
        }

        /// <summary>
        /// Pauses the current track without touching the global music switch, whereas SFXService
        /// turns its switch off.
        /// </summary>
        public void OnSuspend() => PauseTrack();

        public void OnResume() => ResumeTrack();
    }
}
