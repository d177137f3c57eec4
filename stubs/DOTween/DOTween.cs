// Stand-in for DOTween's static entry point (DOTween.To, Sequence, global settings) and its update
// manager, driven by the engine stand-in's frame loop (EngineLoop.LateTick).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static float timeScale = 1f;
        public static bool useSmoothDeltaTime;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => TweenManager.Add(new FloatTweener(getter, setter, endValue, duration));
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => TweenManager.Add(new Vector2Tweener(getter, setter, endValue, duration));
        public static Tweener To(DOGetter<string> getter, DOSetter<string> setter, string endValue, float duration)
            => TweenManager.Add(new StringTweener(getter, setter, endValue, duration));

        public static Sequence Sequence() => TweenManager.Add(new Sequence());

        /// <summary>Active root tweens that are playing (delayed ones included).</summary>
        public static int TotalPlayingTweens()
        {
            int n = 0;
            foreach (var t in TweenManager.All) if (t.active && t.parent == null && t.playing && !t.isComplete) n++;
            return n;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>Holds the live tweens and advances them once a frame after Update and the coroutines.</summary>
    static class TweenManager
    {
        static readonly List<Tween> _tweens = new List<Tween>();
        static bool _hooked;

        static TweenManager() { EngineLoop.ResetHooks += Reset; }

        internal static IEnumerable<Tween> All => _tweens;

        internal static T Add<T>(T t) where T : Tween
        {
            if (!_hooked) { EngineLoop.LateTick += Update; _hooked = true; }
            _tweens.Add(t);
            return t;
        }

        static readonly List<(Tween tween, AsyncOperation wait)> _waits = new List<(Tween, AsyncOperation)>();

        /// <summary>Done (seen by waiting coroutines the next frame) once the tween completes or is killed.</summary>
        internal static AsyncOperation WaitFor(Tween t)
        {
            var wait = new AsyncOperation();
            if (t == null || !t.active || t.isComplete) wait.isDone = true;
            else _waits.Add((t, wait));
            return wait;
        }

        static void Reset()
        {
            _waits.Clear();
            _tweens.Clear();
            _hooked = false; // EngineLoop.Reset drops the LateTick subscribers
            DOTween.timeScale = 1f;
            DOTween.useSmoothDeltaTime = false;
        }

        /// <summary>
        /// Tweens advance here, on the engine loop's LateTick after Update and the coroutines,
        /// unlike DOTween, which by default advances them in its own component's Update.
        /// </summary>
        static void Update()
        {
            foreach (var t in _tweens.ToArray())
            {
                if (!t.active || t.parent != null) continue;
                if (t.target is UnityEngine.Object uo && uo == null) { t.active = false; continue; }
                float dt = t.independentUpdate ? Time.unscaledDeltaTime : DOTween.useSmoothDeltaTime ? Time.smoothDeltaTime : Time.deltaTime;
                dt *= DOTween.timeScale * t.timeScale;
                try { t.Step(dt); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.active = false;
                }
            }
            _tweens.RemoveAll(t => !t.active || t.parent != null);
            for (int i = _waits.Count - 1; i >= 0; i--)
                if (!_waits[i].tween.active || _waits[i].tween.isComplete) { _waits[i].wait.isDone = true; _waits.RemoveAt(i); }
        }

        /// <summary>Kills the root tweens whose target is the given object; returns how many.</summary>
        internal static int KillByTarget(object target, bool complete)
        {
            int n = 0;
            foreach (var t in _tweens.ToArray())
            {
                if (!t.active || t.parent != null || !ReferenceEquals(t.target, target)) continue;
                try { t.KillTween(complete); }
                catch (Exception e) { Debug.LogException(e); t.active = false; }
                n++;
            }
            return n;
        }
    }
}
