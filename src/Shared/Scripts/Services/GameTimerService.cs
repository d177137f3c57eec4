/*
 * Counts app time and gameplay time in seconds, each as a lifetime total, a session total and a
 * current-game total. Lifetime totals load from PlayerPrefs in Initialize and are saved on a fixed
 * real-time interval and on quit. The app counter stops while suspended, and the gameplay counter
 * stops while any blocker is held. Initialize, then StartTimers, then StartGameplayTimer per game
 * is the expected order.
 */
using System.Collections;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Services
{
    public class GameTimerService : IInitializable, ISuspendHandler, IResumeHandler
    {
        [Inject]
        CoroutineRunner _runner;
        
        public float TotalTimeLifetime { get; private set; }
        public float TotalGameplayTimeLifetime { get; private set; }
        
        public float CurrentSessionTime { get; private set; }
        public float CurrentSessionGameplayTime { get; private set; }
        
        public float CurrentGameTime { get; private set; }

        private int _timerBlocker = 0;
        private bool _isActive = false;
        
        private NLogger _logger = null;

        private NLogger logger
        {
            get { return _logger = _logger ?? NLogManager.Instance.GetLogger(this); }
        }
        
        public void Initialize()
        {
            // Prefs hold whole seconds, so any fraction not yet rounded into a save is lost on
            // reload.
            TotalTimeLifetime = PlayerPrefs.GetInt("time_ltd", 0);
            TotalGameplayTimeLifetime = PlayerPrefs.GetInt("time_ltd_gameplay", 0);

            CurrentSessionTime = 0;
            CurrentSessionGameplayTime = 0;

            CurrentGameTime = 0;

            _isActive = true;
        }
        
        public void OnSuspend()
        {
            _isActive = false;
        }

        public void OnResume()
        {
            _isActive = true;
        }

        public void OnSessionRegenerate()
        {
            // The gameplay total, which only a running game timer saves, and a running game's time
            // are kept, not read back from older prefs or zeroed.
            var gameplayTimeLifetime = TotalGameplayTimeLifetime;
            var gameTime = CurrentGameTime;
            PlayerQuitApplication();
            Initialize();
            TotalGameplayTimeLifetime = gameplayTimeLifetime;
            CurrentGameTime = gameTime;
            StartTimers();
        }

        public void StartTimers()
        {
            _totalTimeTimer = _runner.Run(TotalTimeLifetimeCounter());
            _saveTimesRoutine = _runner.Run(SaveTimesRoutine());
        }
        
        private IEnumerator TotalTimeLifetimeCounter()
        {
            while (true)
            {
                // Suspension pauses only this counter; the gameplay counter is gated by blockers
                // instead.
                if (!_isActive)
                {
                    yield return null;
                    continue;
                }

                CurrentSessionTime += Time.unscaledDeltaTime;
                TotalTimeLifetime += Time.unscaledDeltaTime;
                yield return null;
            }
        }

        private IEnumerator TotalGameplayTimeLifetimeCounter()
        {
            while (true)
            {
                // Blockers are counted, so two AddTimerBlocker calls need two removals before time
                // flows again.
                if (_timerBlocker > 0)
                {
                    yield return null;
                    continue;
                }
                
                
                CurrentGameTime += Time.unscaledDeltaTime;
                CurrentSessionGameplayTime += Time.unscaledDeltaTime;
                TotalGameplayTimeLifetime += Time.unscaledDeltaTime;
                
                yield return null;
            }
        }

        Coroutine _totalTimeTimer;
        Coroutine _saveTimesRoutine;
        Coroutine _gameplayTimer;
        private IEnumerator SaveTimesRoutine()
        {
            while (true)
            {
                PlayerPrefs.SetInt("time_ltd", Mathf.RoundToInt(TotalTimeLifetime));
                PlayerPrefs.SetInt("time_session", Mathf.RoundToInt(CurrentSessionTime));
                
                // Gameplay keys are written only while a game timer runs, so values from an
                // earlier game stay as they were saved at its end.
                if (_gameplayTimer != null)
                {
                    PlayerPrefs.SetInt("time_ltd_gameplay", Mathf.RoundToInt(TotalGameplayTimeLifetime));
                    PlayerPrefs.SetInt("time_session_gameplay", Mathf.RoundToInt(CurrentSessionGameplayTime));
                }

                PlayerPrefs.Save();
                // Waits in unscaled real time, so changing Time.timeScale does not shift the save
                // interval.
                yield return new WaitForSecondsRealtime(LoveLetterGlobalSettings.SessionTimeSaveFrequency);
            }
        }

        public void PlayerQuitGame()
        {
            if (_gameplayTimer != null)
            {
                _runner.Stop(_gameplayTimer);
            }

            // Cleared so the periodic save stops writing gameplay keys.
            _gameplayTimer = null;
            
            PlayerPrefs.SetInt("time_session_gameplay", Mathf.RoundToInt(CurrentSessionGameplayTime));
            PlayerPrefs.SetInt("time_ltd_gameplay", Mathf.RoundToInt(TotalGameplayTimeLifetime));
            PlayerPrefs.Save();
            
            CurrentGameTime = 0;
            // Quitting a game also drops any blockers still held, so the next game starts
            // unblocked.
            _timerBlocker = 0;
        }
        
        public void PlayerQuitApplication()
        {
            if (_totalTimeTimer != null)
            {
                _runner.Stop(_totalTimeTimer);
            }

            // Stops both routines that StartTimers launched, then writes a final save.
            if (_saveTimesRoutine != null)
            {
                _runner.Stop(_saveTimesRoutine);
            }
            
            PlayerPrefs.SetInt("time_session", Mathf.RoundToInt(CurrentSessionTime));
            PlayerPrefs.SetInt("time_ltd", Mathf.RoundToInt(TotalTimeLifetime));
            PlayerPrefs.Save();
        }

        public void AddTimerBlocker()
        {
            _timerBlocker += 1;
        }

        public void RemoveTimerBlocker()
        {
            // Extra removals are ignored, so the count never goes below zero.
            if (_timerBlocker > 0)
            {
                _timerBlocker -= 1;
            }
        }

        public void StartGameplayTimer()
        {
            _gameplayTimer = _runner.Run(TotalGameplayTimeLifetimeCounter());
        }

        public void ResetCurrentSessionTime()
        {
            CurrentSessionTime = 0;
        }
    }
}
