// Stand-in for DOTween's value plugins: how each kind of value (float, vectors, colour, text,
// rotation, punch, blendable additions) moves from its start to its end.
using System;
using System.Text;
using UnityEngine;

namespace DG.Tweening.Core
{
    /// <summary>A tween of a value read and written through a getter and a setter.</summary>
    abstract class ValueTweener<T> : Tweener
    {
        protected readonly DOGetter<T> getter;
        protected readonly DOSetter<T> setter;
        internal T startValue, endValue;
        bool _startSet;

        protected ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration)
        {
            this.getter = getter; this.setter = setter; this.endValue = endValue;
            this.duration = Math.Max(0f, duration);
        }

        internal override void Startup() { if (!_startSet) startValue = getter(); }
        internal override void Apply(float v) => setter(Evaluate(v));
        protected abstract T Evaluate(float v);

        protected virtual bool Convert(object o, out T value)
        {
            if (o is T v) { value = v; return true; }
            value = default;
            return false;
        }

        public override Tweener ChangeStartValue(object newStartValue, float newDuration = -1f)
        {
            if (!Convert(newStartValue, out var v)) { Debug.LogWarning($"DOTween: ChangeStartValue: wrong value type {newStartValue?.GetType()}"); return this; }
            startValue = v; _startSet = true;
            AfterChange(newDuration);
            return this;
        }

        public override Tweener ChangeEndValue(object newEndValue, float newDuration = -1f, bool snapStartValue = false)
        {
            if (!Convert(newEndValue, out var v)) { Debug.LogWarning($"DOTween: ChangeEndValue: wrong value type {newEndValue?.GetType()}"); return this; }
            endValue = v;
            if (snapStartValue) { startValue = getter(); _startSet = true; }
            AfterChange(newDuration);
            return this;
        }

        public override Tweener ChangeEndValue(object newEndValue, bool snapStartValue) => ChangeEndValue(newEndValue, -1f, snapStartValue);

        protected static float Snap(float f, bool snapping) => snapping ? (float)Math.Round(f) : f;
    }

    sealed class FloatTweener : ValueTweener<float>
    {
        internal bool snapping;
        public FloatTweener(DOGetter<float> g, DOSetter<float> s, float end, float duration, bool snapping = false) : base(g, s, end, duration) { this.snapping = snapping; }
        protected override float Evaluate(float v) => Snap(startValue + (endValue - startValue) * v, snapping);
        internal override float Distance() => Math.Abs(endValue - startValue);
        protected override bool Convert(object o, out float value)
        {
            switch (o)
            {
                case float f: value = f; return true;
                case double d: value = (float)d; return true;
                case int i: value = i; return true;
                default: value = 0; return false;
            }
        }
    }

    sealed class Vector2Tweener : ValueTweener<Vector2>
    {
        internal AxisConstraint axis;
        internal bool snapping;
        public Vector2Tweener(DOGetter<Vector2> g, DOSetter<Vector2> s, Vector2 end, float duration, bool snapping = false) : base(g, s, end, duration) { this.snapping = snapping; }
        protected override Vector2 Evaluate(float v)
        {
            var r = startValue + (endValue - startValue) * v;
            if (axis != AxisConstraint.None)
            {
                var cur = getter();
                if (axis == AxisConstraint.X) r.y = cur.y;
                else if (axis == AxisConstraint.Y) r.x = cur.x;
            }
            return new Vector2(Snap(r.x, snapping), Snap(r.y, snapping));
        }
        internal override float Distance()
        {
            var d = endValue - startValue;
            return axis == AxisConstraint.X ? Math.Abs(d.x) : axis == AxisConstraint.Y ? Math.Abs(d.y) : d.magnitude;
        }
        protected override bool Convert(object o, out Vector2 value)
        {
            switch (o)
            {
                case Vector2 v2: value = v2; return true;
                case Vector3 v3: value = v3; return true;
                default: value = default; return false;
            }
        }
    }

    sealed class Vector3Tweener : ValueTweener<Vector3>
    {
        internal bool snapping;
        public Vector3Tweener(DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 end, float duration, bool snapping = false) : base(g, s, end, duration) { this.snapping = snapping; }
        protected override Vector3 Evaluate(float v)
        {
            var r = startValue + (endValue - startValue) * v;
            return new Vector3(Snap(r.x, snapping), Snap(r.y, snapping), Snap(r.z, snapping));
        }
        internal override float Distance() => (endValue - startValue).magnitude;
        protected override bool Convert(object o, out Vector3 value)
        {
            switch (o)
            {
                case Vector3 v3: value = v3; return true;
                case Vector2 v2: value = v2; return true;
                default: value = default; return false;
            }
        }
    }

    sealed class ColorTweener : ValueTweener<Color>
    {
        public ColorTweener(DOGetter<Color> g, DOSetter<Color> s, Color end, float duration) : base(g, s, end, duration) { }
        protected override Color Evaluate(float v) => startValue + (endValue - startValue) * v;
        internal override float Distance()
        {
            var d = endValue - startValue;
            return (float)Math.Sqrt(d.r * d.r + d.g * d.g + d.b * d.b + d.a * d.a);
        }
    }

    /// <summary>Text written out character by character over the start text.</summary>
    sealed class StringTweener : ValueTweener<string>
    {
        internal bool richText;
        public StringTweener(DOGetter<string> g, DOSetter<string> s, string end, float duration) : base(g, s, end ?? "", duration) { }

        internal override void Startup() { base.Startup(); startValue = startValue ?? ""; }

        int VisibleLength(string s)
        {
            int n = 0;
            for (int i = 0; i < s.Length; i++)
            {
                int close = richText && s[i] == '<' ? s.IndexOf('>', i) : -1;
                if (close > 0) { i = close; continue; }
                n++;
            }
            return n;
        }

        protected override string Evaluate(float v)
        {
            v = Math.Max(0f, Math.Min(1f, v));
            int total = VisibleLength(endValue);
            int count = (int)Math.Round(total * v);
            if (count >= total) return endValue;
            var sb = new StringBuilder();
            int shown = 0;
            for (int i = 0; i < endValue.Length && shown < count; i++)
            {
                int close = richText && endValue[i] == '<' ? endValue.IndexOf('>', i) : -1;
                if (close > 0) { sb.Append(endValue, i, close - i + 1); i = close; continue; }
                sb.Append(endValue[i]);
                shown++;
            }
            if (count < total && startValue.Length > sb.Length) sb.Append(startValue, sb.Length, startValue.Length - sb.Length);
            return sb.ToString();
        }

        internal override float Distance() => VisibleLength(endValue);
    }

    /// <summary>An oscillation by the punch vector that returns to the start value.</summary>
    sealed class PunchTweener : ValueTweener<Vector3>
    {
        readonly int _vibrato;
        readonly float _elasticity;
        public PunchTweener(DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 punch, float duration, int vibrato, float elasticity) : base(g, s, punch, duration)
        {
            _vibrato = Math.Max(1, vibrato);
            _elasticity = Math.Max(0f, Math.Min(1f, elasticity));
        }
        protected override Vector3 Evaluate(float v)
        {
            v = Math.Max(0f, Math.Min(1f, v));
            if (v <= 0f || v >= 1f) return startValue;
            float s = (float)Math.Sin(v * _vibrato * Math.PI);
            if (s < 0) s *= _elasticity;
            if (_vibrato > 1) s *= 1f - v;
            return startValue + endValue * s;
        }
        internal override float Distance() => endValue.magnitude;
    }

    /// <summary>A rotation to Euler angles, by the path the RotateMode names.</summary>
    sealed class RotationTweener : Tweener
    {
        readonly DOGetter<Quaternion> _getter;
        readonly DOSetter<Quaternion> _setter;
        readonly RotateMode _mode;
        Quaternion _start;
        Vector3 _startEuler, _end;
        bool _startSet;

        public RotationTweener(DOGetter<Quaternion> g, DOSetter<Quaternion> s, Vector3 endEuler, float duration, RotateMode mode)
        {
            _getter = g; _setter = s; _end = endEuler; _mode = mode;
            this.duration = Math.Max(0f, duration);
        }

        internal override void Startup() { if (!_startSet) SetStart(_getter()); }
        void SetStart(Quaternion q) { _start = q; _startEuler = q.eulerAngles; }

        internal override void Apply(float v)
        {
            Quaternion r;
            switch (_mode)
            {
                case RotateMode.FastBeyond360: r = Quaternion.Euler(_startEuler + (_end - _startEuler) * v); break;
                case RotateMode.LocalAxisAdd: r = _start * Quaternion.Euler(_end * v); break;
                case RotateMode.WorldAxisAdd: r = Quaternion.Euler(_end * v) * _start; break;
                default: r = Rotations.SlerpUnclamped(_start, Quaternion.Euler(_end), v); break;
            }
            _setter(r);
        }

        internal override float Distance()
        {
            switch (_mode)
            {
                case RotateMode.FastBeyond360: return (_end - _startEuler).magnitude;
                case RotateMode.LocalAxisAdd:
                case RotateMode.WorldAxisAdd: return _end.magnitude;
                default: return Rotations.Angle(_start, Quaternion.Euler(_end));
            }
        }

        static bool Convert(object o, out Vector3 euler)
        {
            switch (o)
            {
                case Vector3 v: euler = v; return true;
                case Quaternion q: euler = q.eulerAngles; return true;
                default: euler = default; return false;
            }
        }

        public override Tweener ChangeStartValue(object newStartValue, float newDuration = -1f)
        {
            if (!Convert(newStartValue, out var e)) { Debug.LogWarning("DOTween: ChangeStartValue: wrong value type"); return this; }
            SetStart(newStartValue is Quaternion q ? q : Quaternion.Euler(e)); _startSet = true;
            AfterChange(newDuration);
            return this;
        }

        public override Tweener ChangeEndValue(object newEndValue, float newDuration = -1f, bool snapStartValue = false)
        {
            if (!Convert(newEndValue, out var e)) { Debug.LogWarning("DOTween: ChangeEndValue: wrong value type"); return this; }
            _end = e;
            if (snapStartValue) { SetStart(_getter()); _startSet = true; }
            AfterChange(newDuration);
            return this;
        }

        public override Tweener ChangeEndValue(object newEndValue, bool snapStartValue) => ChangeEndValue(newEndValue, -1f, snapStartValue);
    }

    /// <summary>Adds its change to the current value step by step, so several run together.</summary>
    sealed class BlendTweener : Tweener
    {
        readonly Action<Vector3> _applyDelta;
        Vector3 _by, _applied;

        public BlendTweener(Vector3 by, float duration, Action<Vector3> applyDelta)
        {
            _by = by; _applyDelta = applyDelta;
            this.duration = Math.Max(0f, duration);
        }

        internal override void Startup() { _applied = Vector3.zero; }
        internal override void Apply(float v)
        {
            var d = _by * v;
            _applyDelta(d - _applied);
            _applied = d;
        }
        internal override float Distance() => _by.magnitude;

        public override Tweener ChangeStartValue(object newStartValue, float newDuration = -1f)
        {
            Debug.LogWarning("DOTween: ChangeStartValue is not available on blendable tweens");
            return this;
        }

        public override Tweener ChangeEndValue(object newEndValue, float newDuration = -1f, bool snapStartValue = false)
        {
            if (newEndValue is Vector3 v) _by = v;
            else if (newEndValue is Vector2 v2) _by = v2;
            else { Debug.LogWarning("DOTween: ChangeEndValue: wrong value type"); return this; }
            _applied = Vector3.zero;
            AfterChange(newDuration);
            return this;
        }

        public override Tweener ChangeEndValue(object newEndValue, bool snapStartValue) => ChangeEndValue(newEndValue, -1f, snapStartValue);
    }

    static class Rotations
    {
        static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        internal static float Angle(Quaternion a, Quaternion b)
        {
            float d = Math.Min(1f, Math.Abs(Dot(a, b)));
            return (float)(2.0 * Math.Acos(d) * 180.0 / Math.PI);
        }

        internal static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float dot = Dot(a, b);
            if (dot < 0) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); dot = -dot; }
            float wa, wb;
            if (dot > 0.9995f) { wa = 1f - t; wb = t; }
            else
            {
                double theta = Math.Acos(dot), s = Math.Sin(theta);
                wa = (float)(Math.Sin((1 - t) * theta) / s);
                wb = (float)(Math.Sin(t * theta) / s);
            }
            var r = new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
            float m = (float)Math.Sqrt(Dot(r, r));
            return m > 1e-6f ? new Quaternion(r.x / m, r.y / m, r.z / m, r.w / m) : b;
        }
    }
}
