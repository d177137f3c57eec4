/*
 * Plays sound effects from a repository prefab through a growing pool of AudioSources that share
 * one persistent GameObject and route into the SFX mixer. LoadRoutine must finish first: it loads
 * the mixer, applies the saved volume, creates the container with one source, then loads the
 * repository. PlayEffect starts a coroutine that waits, looks up a compound effect and plays each
 * raw layer; a raw play may first fade out or be blocked by matching clips already sounding, then
 * takes an idle source, a random clip and a combined pitch. Suspend and resume toggle the global
 * SFX switch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Shared.Scripts.Services;
using UnityEngine;
using UnityEngine.Audio;
using Zenject;
using DG.Tweening;

namespace Shared.Scripts.Audio
{
    public class SFXService<TCompoundSFXEnum, TRawSFXEnum> : AsyncService, IDisposable, ISuspendHandler, IResumeHandler 
        where TRawSFXEnum : struct, IComparable, IFormattable, IConvertible 
        where TCompoundSFXEnum : struct, IComparable, IConvertible, IFormattable
    {
        [Inject] protected AssetBundleService _assetBundle;
        [Inject] protected CoroutineRunner _coroutineRunner;

        private bool SFXEnabled => CalmeFenGlobalSettings.EnableSFX;

        private AudioMixer _mixer;
        private GameObject _audioSourceContainer;

        private readonly List<AudioSource> _audioSources = new List<AudioSource>();
        /// <summary>
        /// First group matching "Master"; each source gets it only when created.
        /// </summary>
        private AudioMixerGroup _sfxGroup => _mixer.FindMatchingGroups("Master")[0];

        private SFXRepo<TCompoundSFXEnum, TRawSFXEnum> _repo;

        public void Dispose()
        {
            // Every source sits on the one container, so destroying the first source's GameObject
            // removes them all.
            if (_audioSources.Count > 0)
                UnityEngine.Object.DestroyImmediate(_audioSources[0].gameObject);
        }

        protected override IEnumerator LoadRoutine()
        {
            var mixerLoad = _assetBundle.LoadAssetAsync<AudioMixer>("audio", "SFXMixer");
            yield return mixerLoad;
            _mixer = mixerLoad.Asset;

            // Runs after the mixer is assigned because SetNormalVolume writes to it.
            SetNormalVolume(CurrentVolume);

            _audioSourceContainer = new GameObject("SFXAudioSources");
            UnityEngine.Object.DontDestroyOnLoad(_audioSourceContainer);

            // Needs the container just created, and leaves the pool with one source after loading.
            GetFreeAudioSource();

            var repoLoad = _assetBundle.LoadAssetAsync<GameObject>("audio", "SFXRepo");
            yield return repoLoad;

            // Finds any component on the prefab deriving from SFXRepo with these type arguments.
            _repo = repoLoad.Asset.GetComponent<SFXRepo<TCompoundSFXEnum, TRawSFXEnum>>();
        }

        public void PlayEffect(TCompoundSFXEnum effect, float delay = 0)
        {
            _coroutineRunner.Run(PlayEffectRoutine(effect, delay));
        }

        private IEnumerator PlayEffectRoutine(TCompoundSFXEnum effect, float delay)
        {
            // The switch is checked before the delay, so turning SFX off during the wait does not
            // cancel a queued effect.
            if (!SFXEnabled) yield break;

            yield return new WaitForSeconds(delay);

            var sfx = _repo.GetEffect(effect);
            if (sfx == null) yield break;

            foreach (var child in sfx.layeredEffects)
            {
                PlayRawEffect(child, sfx.modifier);
            }
        }

        private void PlayRawEffect(TRawSFXEnum rawSoundEffect, SFXModifier baseModifier)
        {
            var rawSfx = _repo.GetRawEffect(rawSoundEffect);
            if (rawSfx == null) return;
            bool hasExclusiveEffects = rawSfx.exclusiveEffects != null && rawSfx.exclusiveEffects.Length > 0;
            bool isSelfExclusive = rawSfx.selfExclusiveMode != ExclusiveMode.None;

            // Effects with neither a self mode nor an exclusive list skip the scan of playing
            // sources.
            if (hasExclusiveEffects || isSelfExclusive)
            {
                List<AudioClip> exclusiveClips = null;
                if (hasExclusiveEffects)
                {
                    exclusiveClips = new List<AudioClip>();
                    foreach (var singleExclusiveEnum in rawSfx.exclusiveEffects)
                    {
                        var exclusiveEffect = _repo.GetRawEffect(singleExclusiveEnum);
                        if (exclusiveEffect == null)
                            continue;
                        exclusiveClips.AddRange(exclusiveEffect.clips);
                    }
                }

                foreach (var audioSource in _audioSources)
                {
                    if (!audioSource.isPlaying)
                        continue;

                    var exclusiveMode = ExclusiveMode.None;

                    // Clips are matched by name, not reference; when a playing clip matches both
                    // checks, exclusiveMode wins because it is assigned second.
                    if (isSelfExclusive && rawSfx.clips.Count(selfClip => selfClip.name == audioSource.clip.name) > 0)
                    {
                        exclusiveMode = rawSfx.selfExclusiveMode;
                    }

                    if (hasExclusiveEffects && exclusiveClips.Count(exclusiveClip => exclusiveClip.name == audioSource.clip.name) > 0)
                    {
                        exclusiveMode = rawSfx.exclusiveMode;
                    }

                    if (exclusiveMode == ExclusiveMode.None)
                        continue;

                    switch (exclusiveMode)
                    {
                        case ExclusiveMode.PreventSelf:
                            // Abandons this play outright, even if earlier sources in the loop
                            // were already set fading.
                            return;
                        case ExclusiveMode.StopOthers:
                            // Fades the source over 0.3 s, then stops it and restores volume 1 for
                            // reuse; while fading it still counts as playing, so
                            // GetFreeAudioSource skips it.
                            audioSource.DOFade(0, 0.3f).OnComplete(() =>
                            {
                                audioSource.Stop();
                                audioSource.volume = 1;
                            });
                            break;
                    }
                }
            }

            // The int Range upper bound is exclusive, giving indices 0 to Length - 1, so clips
            // must hold at least one entry.
            AudioClip clip = rawSfx.clips[UnityEngine.Random.Range(0, rawSfx.clips.Length)];

            AudioSource source = GetFreeAudioSource();
            source.clip = clip;

            source.Play();

            // Pitches multiply: a raw pitch of 1.2 with a compound pitch of 0.5 plays at 0.6.
            float pitch = rawSfx.modifier.Pitch * baseModifier.Pitch;
            
            // Only a changed pitch starts the coroutine that waits for the source to stop and sets
            // it back to 1.
            if (pitch != source.pitch)
            {
                source.pitch = pitch;
                _coroutineRunner.Run(ResetAudioSource(source));
            }
        }

        /// <summary>
        /// Returns the first idle source or adds one, so the pool grows to the peak number of
        /// overlapping sounds and never shrinks.
        /// </summary>
        private AudioSource GetFreeAudioSource()
        {
            AudioSource source = null;

            foreach (AudioSource audioSource in _audioSources)
            {
                if (audioSource.isPlaying)
                    continue;

                source = audioSource;
                break;
            }

            if (source == null)
            {
                source = _audioSourceContainer.AddComponent<AudioSource>();
                source.outputAudioMixerGroup = _sfxGroup;
                _audioSources.Add(source);
            }

            return source;
        }

        private IEnumerator ResetAudioSource(AudioSource audioSource)
        {
            while (audioSource.isPlaying)
                yield return null;

            audioSource.pitch = 1;
        }

        public float CurrentVolume
        {
            // Read from PlayerPrefs each time, defaulting to 0.5 when unset.
            get => PlayerPrefs.GetFloat("sfx_volume", 0.5f);
            private set => PlayerPrefs.SetFloat("sfx_volume", value);
        }

        public void SetNormalVolume(float value)
        {
            // Saved before the enabled check, so the preference persists even while the mixer is
            // left untouched.
            CurrentVolume = value;

            if (!SFXEnabled) return;

            const float maxValue = -2f;
            const float minValue = -80f;
            const float volumeDifference = maxValue - minValue;
            // Clamped to 1 so that values above 0.9 stay at the ceiling.
            float AudioMixerValue = Mathf.Clamp01(Mathf.Log10(1 + value * 10f));

            // The span is 78 dB; 0.5 gives log10(6) ≈ 0.778, so 0.778 * 78 - 80 ≈ -19.3 dB, and 0
            // gives -80 dB.
            float finalVolume = AudioMixerValue * volumeDifference + minValue;
            
            // Writes the mixer's exposed "masterVolume" parameter, so the mixer must be loaded
            // first.
            _mixer.SetFloat("masterVolume", finalVolume);
            
            
        }

        public void OnSuspend()
        {
            // New effects and volume changes are ignored until resume; sounds already playing are
            // not stopped here.
            CalmeFenGlobalSettings.EnableSFX = false;
        }
        
        public void OnResume()
        {
            CalmeFenGlobalSettings.EnableSFX = true;
        }
    }
}
