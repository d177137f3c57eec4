/*
 * Lowers the app's target frame rate when nothing needs smooth motion, to save power, and raises
 * it for input and registered work. Objects and tweens are pushed with a priority, and each push
 * adds that priority to a sorted list. Tick picks the highest-ranked priority that is still live
 * and maps it to a frame rate through the chosen performance profile. Every rate change starts a
 * coroutine that holds off smoothed delta time until frame timing settles. Standalone builds skip
 * all of this and run uncapped with vsync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using DG.Tweening;
using Game;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Services
{
    public static class TweenFrameRateExtensions
    {
        /// <summary>
        /// Registers the tweener with the service and returns it, so the call can sit inside a
        /// tween setup chain.
        /// </summary>
        public static Tweener SetFrameRatePriority(this Tweener tweener, FrameRateService frameRateService, FrameRatePriority priority)
        {
            frameRateService.PushTween(tweener, priority);
            return tweener;
        }
    }
    
    public class FrameRateService : IInitializable, ITickable
    {
        [Inject]
        private CoroutineRunner _runner;

        private static readonly Dictionary<FrameRatePriority, int> _highPerformanceProfile =
            new Dictionary<FrameRatePriority, int>()
            {
                {FrameRatePriority.High, 60},
                {FrameRatePriority.Medium, 60},
                {FrameRatePriority.Low, 60},
                {FrameRatePriority.None, 30}
            }; 
        
        private static readonly Dictionary<FrameRatePriority, int> _balancedProfile =
            new Dictionary<FrameRatePriority, int>()
            {
                {FrameRatePriority.High, 60},
                {FrameRatePriority.Medium, 45},
                {FrameRatePriority.Low, 30},
                {FrameRatePriority.None, 15}
            }; 
        
        private static readonly Dictionary<FrameRatePriority, int> _batterySavingProfile =
            new Dictionary<FrameRatePriority, int>()
            {
                {FrameRatePriority.High, 30},
                {FrameRatePriority.Medium, 30},
                {FrameRatePriority.Low, 20},
                {FrameRatePriority.None, 10}
            };   
        
        /// <summary>
        /// The order matters: performanceMode indexes this array, so 0 is battery saving, 1 is
        /// balanced and 2 is high performance. For example, balanced with Medium priority gives 45
        /// fps.
        /// </summary>
        private static readonly Dictionary<FrameRatePriority, int>[] _performanceProfiles = new Dictionary<FrameRatePriority, int>[]
        {
            _batterySavingProfile,
            _balancedProfile,
            _highPerformanceProfile
        };
        
        private NLogger _logger = null;

        private NLogger logger
        {
            get { return _logger = _logger ?? NLogManager.Instance.GetLogger(this); }
        }


        private int _performanceMode = 1;

        public int performanceMode
        {
            get => _performanceMode;
            set
            {
                // Only 0, 1 or 2 pass; for example, 3 throws and the stored mode stays as it was.
                if (value < 0 || value >= _performanceProfiles.Length)
                {
                    throw new ArgumentOutOfRangeException("Performance mode must be between 0 and " + (_performanceProfiles.Length-1) + " inclusive.");
                }

                _performanceMode = value;
                
                logger.Info("FrameRate Service: Setting performance mode: " + _performanceMode);
                // Saved so that Initialize restores the choice next launch, with balanced (1) as
                // the default.
                PlayerPrefs.SetInt("fps_performance_mode", _performanceMode);
            }
        }
        
        private Dictionary<object, FrameRatePriority> _activeObjects = new Dictionary<object, FrameRatePriority>();
        private Dictionary<Tween, FrameRatePriority> _activeTweens = new Dictionary<Tween, FrameRatePriority>();

        /// <summary>
        /// Holds one entry per pushed object or tween, kept in descending order of the enum's
        /// numeric value, so index 0 is always the most demanding live request.
        /// </summary>
        private List<FrameRatePriority> _priorities = new List<FrameRatePriority>();
        private bool _hasActiveObjects => _activeObjects.Count > 0 || _activeTweens.Count > 0;
        
        Coroutine _fixTimeRoutine;
        
        public void Initialize()
        {
            performanceMode = PlayerPrefs.GetInt("fps_performance_mode", 1);
            // Vsync is on only for standalone builds; other platforms rely on targetFrameRate for
            // pacing instead.
            QualitySettings.vSyncCount = (CalmeFenGlobalSettings.platformInfo.isStandalone ? 1 : 0);
            Application.targetFrameRate = GetFrameRate(FrameRatePriority.Low);
            DOTween.useSmoothDeltaTime = true;
            // The screen is kept awake so lowered frame rates during idle periods do not let the
            // device dim and sleep.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        private int GetFrameRate(FrameRatePriority priority)
        {
            if (CalmeFenGlobalSettings.platformInfo.isStandalone)
            {
                // Unity treats -1 as the platform's default rate, which with vsync on means
                // following the display.
                return -1;
            }
            else
            {
                return _performanceProfiles[performanceMode][priority];
            }
        }

        public void Tick()
        {
            if (CalmeFenGlobalSettings.platformInfo.isStandalone)
            {
                return; // nothing to do on standalone... we are in uncapped but vsync mode
            }
            
            // Touch or a held left mouse button always wins, so input is never drawn at a reduced
            // rate.
            if (Input.touchCount > 0 || Input.GetMouseButton(0))
            {
                SetFrameRate(FrameRatePriority.High);
            }
            else if (_hasActiveObjects)
            {
                // Snapshots the keys first because the loop removes entries from the dictionary it
                // walks. A finished tween gives up one copy of its priority in the list.
                var tweens = _activeTweens.Keys.ToArray();

                foreach (var key in tweens)
                {
                    if (!key.IsActive())
                    {
                        _priorities.Remove(_activeTweens[key]);
                        _activeTweens.Remove(key);
                    }
                }
                
                // Falls to None when only pushed objects remained and their priorities were
                // popped, or all tweens just ended. Example: balanced profile with nothing left
                // gives 15 fps.
                SetFrameRate(_priorities.Count > 0 ? _priorities[0] : FrameRatePriority.None);
            }
            else
            {
                var totalPlayingTweens = DOTween.TotalPlayingTweens();
                // Tweens that were never registered still get Medium, so plain DOTween animation
                // is not left at the idle rate.
                SetFrameRate(totalPlayingTweens > 0 ? FrameRatePriority.Medium : FrameRatePriority.Low);
            }
        }

        private void SetFrameRate(FrameRatePriority priority)
        {
            var newFrameRate = GetFrameRate(priority);
            // Returns early when the rate is unchanged, so the settling coroutine is not restarted
            // every frame.
            if (Application.targetFrameRate == newFrameRate)
            {
                // no need - already at correct setting
                return;
            }

            Application.targetFrameRate = newFrameRate;

            // Any earlier settling run is stopped first, so two runs never fight over the time
            // settings.
            if (_fixTimeRoutine != null)
            {
                _runner.Stop(_fixTimeRoutine);
            }
            
            _fixTimeRoutine = _runner.Run(FixSmoothTime());
        }

        private IEnumerator FixSmoothTime()
        {
            DOTween.useSmoothDeltaTime = false;
            // Caps one frame's delta at 1.5 frame lengths of the new rate; at 30 fps that is 1/30
            // × 1.5 = 0.05 s, which limits the jump the rate change can cause.
            Time.maximumDeltaTime = 1.0f / Application.targetFrameRate * 1.5f;

            yield return new WaitForFrames(2);

            int stableFrames = 0;
            int targetStableFrames = 2;
            // Waits until smoothed delta and raw delta agree within 5 ms on two frames in a row;
            // any mismatch resets the count and sampling starts again.
            while (stableFrames < targetStableFrames)
            {
                yield return null;

                stableFrames = 0;
                for (int i = 0; i < targetStableFrames; i++)
                {
                    if (Time.smoothDeltaTime <= Time.deltaTime + 0.005f &&
                        Time.smoothDeltaTime >= Time.deltaTime - 0.005f)
                    {
                        stableFrames++;
                    }
                    else
                    {
                        break;
                    }

                    yield return null;
                }
            }

            // Restores the normal delta cap and DOTween smoothing once timing has settled.
            Time.maximumDeltaTime = 0.3f;
            DOTween.useSmoothDeltaTime = true;
        }

        private void AddPriority(FrameRatePriority priority)
        {
            _priorities.Add(priority);
            // Re-sorts after each add so index 0 stays the largest enum value; Tick then runs at
            // once so the new request takes effect this frame.
            _priorities = _priorities.OrderByDescending(prio => (int) prio).ToList();
            Tick();
        }
        
        public void PushObject(object target, FrameRatePriority priority)
        {
            // A second push of the same object is ignored and keeps its first priority.
            if (_activeObjects.ContainsKey(target))
            {
                return;
            }

            _activeObjects.Add(target, priority);
            AddPriority(priority);
        }

        public void PopObject(object target)
        {
            if (!_activeObjects.ContainsKey(target))
            {
                return;
            }

            // List.Remove drops only the first matching priority, which matches the single copy
            // this object added.
            _priorities.Remove(_activeObjects[target]);
            _activeObjects.Remove(target);
        }

        public void PushTween(Tween tween, FrameRatePriority priority)
        {
            // A tween may be pushed only once while it is live, because Dictionary.Add throws on a
            // key that is already present.
            _activeTweens.Add(tween, priority);
            AddPriority(priority);
        }
    }
}
