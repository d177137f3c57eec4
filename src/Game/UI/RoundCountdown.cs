using System.Collections;
using LoveLetter.Scripts.Audio;
using Sirenix.OdinInspector;
using DG.Tweening;
using Shared.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.UI
{
    /// <summary>
    /// Round timer with a numeric label and a fill bar; stays hidden until a countdown is running.
    /// </summary>
    public class RoundCountdown : MonoBehaviour
    {
        [SerializeField, Required] private TextMeshProUGUI _label;
        [SerializeField, Required] private Image _progressImage;
        [SerializeField, Required] private CanvasGroup _containerFade;

        [Inject] private LLSFXService _sfx;

        private bool _counting;
        private float _totalTime;
        private float _currentTime;
        private float _visibleTime;

        public void Awake()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Start a local countdown, using seconds as the time limit.
        /// </summary>
        public IEnumerator DoCountdown(int seconds)
        {
            gameObject.SetActive(true);
            FadeIn();
            // For a local countdown the bar spans the whole time, from full down to empty.
            _counting = true;
            _totalTime = seconds;
            _currentTime = _totalTime;
            _visibleTime = _totalTime;

            for (int i = seconds; i > 0; i--)
            {
                _label.text = i.ToString();

                _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.ClockTick);

                yield return new WaitForSeconds(1f);
            }

            _counting = false;
            gameObject.SetActive(false);
        }

        public void Update()
        {
            if (_counting)
            {
                _currentTime -= Time.deltaTime;
                // fillAmount is the remaining fraction of the visible window, so the bar only
                // starts draining once shown.
                _progressImage.fillAmount = _currentTime / _visibleTime;
            }
        }

        /// <summary>
        /// Start a countdown that is synchronised across the network
        /// </summary>
        /// <param name="seconds">Total number of seconds to count</param>
        public IEnumerator DoNetCountdown(int seconds)
        {
            _counting = true;
            _totalTime = seconds;
            _currentTime = _totalTime;
            // Example: with 30 seconds the visible window is 20, so the timer appears from second
            // 19 onward.
            _visibleTime = 0.6666667f * _totalTime; // show for last 2/3rds of waiting time
            int i = seconds;

            // AbortNetCountdown ends this loop at the next tick, after up to a second's wait.
            while (_counting && i > 0)
            {
                if (i < _visibleTime && !this.gameObject.GetActive())
                {
                    gameObject.SetActive(true);
                    FadeIn();
                    // Resetting the time here makes the bar start full at the moment the timer
                    // shows.
                    _currentTime = i; // Start the countdown from where it received the network message
                }

                _label.text = i.ToString();

                if (i < _visibleTime)
                {
                    _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.ClockTick);
                }

                // Prompts sound at about 70% and 30% of the visible window; for a window of 20
                // that is seconds 14 and 6.
                if (i == Mathf.RoundToInt(_visibleTime * 0.7f) || i == Mathf.RoundToInt(_visibleTime * 0.3f))
                {
                    _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.TimerPrompt);
                }

                yield return new WaitForSeconds(1f);
                i--;
            }

            _counting = false;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Forces a countdown to end/skip
        /// </summary>
        public void AbortNetCountdown()
        {
            _counting = false;
        }

        /// <summary>
        /// Returns true if the countdown has run to completion.
        /// </summary>
        public bool CountdownExpired()
        {
            return _currentTime <= 0;
        }

        /// <summary>
        /// The time since this count down started
        /// </summary>
        public float GetElapsedTime()
        {
            return _totalTime - _currentTime;
        }

        private void FadeIn()
        {
            _containerFade.alpha = 0.0f;
            _containerFade.DOFade(1f, 0.5f).SetEase(Ease.OutSine);
        }
    }
}
