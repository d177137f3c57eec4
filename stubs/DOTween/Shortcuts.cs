// Stand-in for DOTween's shortcut extension methods (ShortcutExtensions and the UI module):
// DO* tweens on Transform, RectTransform, CanvasGroup, Graphic, ScrollRect and AudioSource, and DOKill.
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static Tweener Start(Tweener t, object target) => TweenManager.Add(t.SetTarget(target));

        /// <summary>
        /// DOTween clamps an AudioSource fade's end value to 0..1 first; this stub passes endValue
        /// on as given.
        /// </summary>
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
            => Start(new FloatTweener(() => target.volume, x => target.volume = x, endValue, duration), target);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Start(new Vector3Tweener(() => target.position, x => target.position = x, endValue, duration, snapping), target);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Start(new Vector3Tweener(() => target.localPosition, x => target.localPosition = x, endValue, duration, snapping), target);

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
            => Start(new FloatTweener(() => target.localPosition.z,
                x => { var p = target.localPosition; p.z = x; target.localPosition = p; }, endValue, duration, snapping), target);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Start(new RotationTweener(() => target.rotation, x => target.rotation = x, endValue, duration, mode), target);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Start(new RotationTweener(() => target.localRotation, x => target.localRotation = x, endValue, duration, mode), target);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Start(new Vector3Tweener(() => target.localScale, x => target.localScale = x, endValue, duration), target);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
            => Start(new FloatTweener(() => target.localScale.x,
                x => { var s = target.localScale; s.x = x; target.localScale = s; }, endValue, duration), target);

        /// <summary>Scales out by punch and back to the start scale, oscillating vibrato times.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Start(new PunchTweener(() => target.localScale, x => target.localScale = x, punch, duration, vibrato, elasticity), target);

        /// <summary>
        /// snapping is accepted but ignored in this stub; in DOTween it rounds the moved values to
        /// whole numbers.
        /// </summary>
        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
            => Start(new BlendTweener(byValue, duration, d => target.localPosition += d), target);

        public static Tweener DOBlendableScaleBy(this Transform target, Vector3 byValue, float duration)
            => Start(new BlendTweener(byValue, duration, d => target.localScale += d), target);

        public static Tweener DOBlendableRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
            => Start(new BlendTweener(byValue, duration, d =>
            {
                var q = Quaternion.Euler(d);
                target.rotation = mode == RotateMode.WorldAxisAdd ? q * target.rotation : target.rotation * q;
            }), target);

        public static Tweener DOBlendableLocalRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
            => Start(new BlendTweener(byValue, duration, d =>
            {
                var q = Quaternion.Euler(d);
                target.localRotation = mode == RotateMode.WorldAxisAdd ? q * target.localRotation : target.localRotation * q;
            }), target);

        /// <summary>Kills the tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) => TweenManager.KillByTarget(target, complete);
    }

    public static class DOTweenModuleUI
    {
        static Tweener Start(Tweener t, object target) => ShortcutExtensions.Start(t, target);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => Start(new FloatTweener(() => target.alpha, x => target.alpha = x, endValue, duration), target);

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => Start(new FloatTweener(() => target.color.a,
                x => { var c = target.color; c.a = x; target.color = c; }, endValue, duration), target);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => Start(new ColorTweener(() => target.color, x => target.color = x, endValue, duration), target);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Start(new Vector2Tweener(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, snapping), target);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
            => Start(new FloatTweener(() => target.anchoredPosition.x,
                x => { var p = target.anchoredPosition; p.x = x; target.anchoredPosition = p; }, endValue, duration, snapping), target);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => Start(new FloatTweener(() => target.anchoredPosition.y,
                x => { var p = target.anchoredPosition; p.y = x; target.anchoredPosition = p; }, endValue, duration, snapping), target);

        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Start(new Vector2Tweener(() => target.anchorMax, x => target.anchorMax = x, endValue, duration, snapping), target);

        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Start(new Vector2Tweener(() => target.anchorMin, x => target.anchorMin = x, endValue, duration, snapping), target);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Start(new Vector2Tweener(() => target.sizeDelta, x => target.sizeDelta = x, endValue, duration, snapping), target);

        public static Tweener DOPivot(this RectTransform target, Vector2 endValue, float duration)
            => Start(new Vector2Tweener(() => target.pivot, x => target.pivot = x, endValue, duration), target);

        public static Tweener DOPivotY(this RectTransform target, float endValue, float duration)
            => Start(new FloatTweener(() => target.pivot.y,
                x => { var p = target.pivot; p.y = x; target.pivot = p; }, endValue, duration), target);

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
            => Start(new FloatTweener(() => target.horizontalNormalizedPosition, x => target.horizontalNormalizedPosition = x, endValue, duration, snapping), target);

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
            => Start(new FloatTweener(() => target.verticalNormalizedPosition, x => target.verticalNormalizedPosition = x, endValue, duration, snapping), target);
    }
}
