// Stand-in for DOTween's tween types (Tween, Tweener, Sequence), its enums and its fluent settings.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear = 1, InSine = 2, OutSine = 3, InOutSine = 4, InQuad = 5, OutQuad = 6, OutCubic = 9,
        OutCirc = 21, OutElastic = 24, OutBack = 27, InOutFlash = 35,
    }

    public enum LoopType { Restart = 0, Yoyo = 1, Incremental = 2 }
    public enum RotateMode { Fast = 0, FastBeyond360 = 1, WorldAxisAdd = 2, LocalAxisAdd = 3 }
    /// <summary>
    /// DOTween's AxisConstraint also has Z (8) and W (16); only None, X and Y exist in this stub.
    /// </summary>
    public enum AxisConstraint { None = 0, X = 2, Y = 4 }
    public enum ScrambleMode { None = 0 }

    /// <summary>A tween or sequence: timing, loops and callbacks; subclasses apply the value.</summary>
    public abstract class Tween
    {
        public float timeScale = 1f;
        public object target;

        internal float duration, delay, elapsed, delayElapsed, speed, nestedLast = float.NegativeInfinity;
        internal int loops = 1, completedLoops;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal UnityEngine.AnimationCurve easeCurve;
        internal bool independentUpdate, speedBased;
        internal bool active = true, playing = true, started, isComplete, restarted;
        internal Sequence parent;
        internal TweenCallback onStart, onStepComplete, onComplete;

        /// <summary>Captures the start value (called once, when the tween starts after its delay).</summary>
        internal virtual void Startup() { }
        /// <summary>Sets the value for the eased position v (0 = start, 1 = end; beyond for overshoot/increments).</summary>
        internal abstract void Apply(float v);
        /// <summary>Distance for speed-based tweens (negative when not meaningful).</summary>
        internal virtual float Distance() => -1f;

        /// <summary>Frame steps summed in floats fall a hair short of round durations.</summary>
        const float TimeEpsilon = 1e-5f;

        internal int LoopCount => loops < 0 ? -1 : Math.Max(1, loops);

        internal void Fire(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal void DoStartup()
        {
            started = true;
            Startup();
            if (speedBased && parent == null)
            {
                speed = duration;
                float d = Distance();
                if (d >= 0) duration = speed > 0 ? d / speed : 0f;
            }
            Fire(onStart);
        }

        /// <summary>Sets a tween inside a sequence to the local time (its delay already taken off).</summary>
        internal void NestedGoto(float local)
        {
            if (!active) return;
            if (local < 0)
            {
                if (started && nestedLast >= 0) ApplyCycle(0, 0f);
                nestedLast = local;
                return;
            }
            if (!started) { DoStartup(); if (!active) return; }
            int n = Math.Max(1, loops);
            float full = duration * n;
            float c = Math.Min(local, full);
            int cycle = duration <= 0 ? n - 1 : Math.Min((int)(c / duration), n - 1);
            float frac = duration <= 0 ? 1f : (c - cycle * duration) / duration;
            ApplyCycle(cycle, frac);
            if (nestedLast < full && local >= full)
            {
                completedLoops = n;
                isComplete = true;
                Fire(onStepComplete);
                Fire(onComplete);
            }
            nestedLast = local;
        }

        internal void ApplyCycle(int cycle, float frac)
        {
            float p = loopType == LoopType.Yoyo && cycle % 2 == 1 ? 1f - frac : frac;
            // This stub reads an AnimationCurve straight at p from 0 to 1, whereas DOTween
            // stretches p over the time of the curve's last key, so the two differ for curves that
            // do not end at time 1.
            float v = easeCurve != null ? easeCurve.Evaluate(p) : EaseManager.Evaluate(ease, p);
            if (loopType == LoopType.Incremental) v += cycle;
            Apply(v);
        }

        /// <summary>Advances a playing root tween by dt seconds.</summary>
        internal void Step(float dt)
        {
            if (!active || !playing || isComplete) return;
            if (!started)
            {
                if (delayElapsed < delay)
                {
                    delayElapsed += dt;
                    if (delayElapsed < delay - TimeEpsilon) return;
                    dt = Math.Max(0f, delayElapsed - delay);
                }
                DoStartup();
                if (!active) return;
            }
            elapsed += dt;
            for (int guard = 0; active && guard < 10000; guard++)
            {
                if (duration > 0 && elapsed < duration - TimeEpsilon) { ApplyCycle(completedLoops, elapsed / duration); return; }
                float extra = duration > 0 ? Math.Max(0f, elapsed - duration) : 0f;
                ApplyCycle(completedLoops, 1f);
                completedLoops++;
                restarted = false;
                Fire(onStepComplete);
                if (!active) return;
                if (LoopCount > 0 && completedLoops >= LoopCount)
                {
                    isComplete = true;
                    Fire(onComplete);
                    KillNow();
                    return;
                }
                elapsed = restarted ? 0f : extra;
                if (duration <= 0 && LoopCount < 0) return;
            }
        }

        /// <summary>Ends the tween, first sending it to its end (with OnComplete) when complete is true.</summary>
        internal void KillTween(bool complete)
        {
            if (!active) return;
            if (complete && !isComplete && LoopCount > 0)
            {
                if (!started) { DoStartup(); if (!active) return; }
                int last = LoopCount - 1;
                ApplyCycle(last, 1f);
                completedLoops = LoopCount;
                isComplete = true;
                Fire(onComplete);
            }
            KillNow();
        }

        internal virtual void KillNow() { active = false; }

        internal float FullDuration(bool includeLoops)
        {
            if (!includeLoops) return duration;
            if (LoopCount < 0) return float.PositiveInfinity;
            return duration * LoopCount;
        }
    }

    /// <summary>A tween of one value from its start to its end.</summary>
    public abstract class Tweener : Tween
    {
        public abstract Tweener ChangeStartValue(object newStartValue, float newDuration = -1f);
        public abstract Tweener ChangeEndValue(object newEndValue, float newDuration = -1f, bool snapStartValue = false);
        public abstract Tweener ChangeEndValue(object newEndValue, bool snapStartValue);

        /// <summary>After a value change: new duration (or speed) and the current loop restarts.</summary>
        internal void AfterChange(float newDuration)
        {
            if (newDuration > 0) duration = newDuration;
            else if (speedBased && started && speed > 0)
            {
                float d = Distance();
                if (d >= 0) duration = d / speed;
            }
            if (started) { elapsed = 0f; restarted = true; }
        }
    }

    /// <summary>Tweens played one after another on one timeline.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<(Tween tween, float at)> _children = new List<(Tween, float)>();
        float _lastPos = -1f;

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t)
        {
            if (t == null || t.parent != null) return this;
            t.parent = this;
            t.playing = true;
            _children.Add((t, duration));
            duration += t.delay + t.duration * Math.Max(1, t.loops);
            return this;
        }

        internal override void Apply(float v)
        {
            float pos = Math.Max(0f, Math.Min(duration, v * duration));
            if (pos >= _lastPos)
                foreach (var (t, at) in _children) t.NestedGoto(pos - at - t.delay);
            else
                for (int i = _children.Count - 1; i >= 0; i--) _children[i].tween.NestedGoto(pos - _children[i].at - _children[i].tween.delay);
            _lastPos = pos;
        }

        internal override void KillNow()
        {
            base.KillNow();
            foreach (var (t, _) in _children) t.active = false;
        }
    }

    /// <summary>The fluent settings (each returns the same tween).</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) { t.ease = ease; t.easeCurve = null; } return t; }
        public static T SetEase<T>(this T t, UnityEngine.AnimationCurve curve) where T : Tween { if (t != null) t.easeCurve = curve; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null && !t.started) t.delay = Math.Max(0f, delay); return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { if (t != null && !t.started) t.loops = loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && !t.started) { t.loops = loops; t.loopType = loopType; }
            return t;
        }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.independentUpdate = isIndependentUpdate; return t; }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
        {
            if (t != null && !t.started && !(t is Sequence)) t.speedBased = isSpeedBased;
            return t;
        }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }

        /// <summary>Vector2 tweens: only the given axis moves.</summary>
        public static Tweener SetOptions(this Tweener t, AxisConstraint axisConstraint, bool snapping = false)
        {
            if (t is Vector2Tweener v) { v.axis = axisConstraint; v.snapping = snapping; }
            return t;
        }

        /// <summary>String tweens: rich-text tags are written whole.</summary>
        public static Tweener SetOptions(this Tweener t, bool richTextEnabled, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            if (t is StringTweener s) s.richText = richTextEnabled;
            return t;
        }
    }

    /// <summary>Control and queries; a null tween is tolerated as in DOTween.</summary>
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (t.parent != null) return;
            t.KillTween(complete);
        }
        public static T Play<T>(this T t) where T : Tween { if (t != null && t.active) t.playing = true; return t; }
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing && !t.isComplete;
        public static float Duration(this Tween t, bool includeLoops = true) => t == null ? 0f : t.FullDuration(includeLoops);
        public static float Delay(this Tween t) => t == null ? 0f : t.delay;

        /// <summary>A yield instruction that waits until the tween completes or is killed: as DOTween's, a
        /// YieldInstruction and not an enumerator, so code stepping a routine at once passes over it.</summary>
        public static YieldInstruction WaitForCompletion(this Tween t) => TweenManager.WaitFor(t);
    }
}
