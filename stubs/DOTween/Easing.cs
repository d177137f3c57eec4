// Stand-in for DOTween's easing functions (DG.Tweening.Core.Easing): the standard ease curves.
using System;

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        /// <summary>
        /// The overshoot is fixed in this stub; DOTween's Evaluate takes the overshoot and the
        /// elastic period per tween, and 1.70158 is only its default overshoot.
        /// </summary>
        const float Overshoot = 1.70158f;
        const float HalfPi = (float)(Math.PI / 2);

        /// <summary>Eased position for the linear position p (0..1).</summary>
        internal static float Evaluate(Ease ease, float p)
        {
            switch (ease)
            {
                case Ease.InSine: return 1f - (float)Math.Cos(p * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(p * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * p) - 1f);
                case Ease.InQuad: return p * p;
                case Ease.OutQuad: return -p * (p - 2f);
                case Ease.OutCubic: { float q = p - 1f; return q * q * q + 1f; }
                case Ease.OutCirc: { float q = p - 1f; return (float)Math.Sqrt(Math.Max(0f, 1f - q * q)); }
                case Ease.OutBack: { float q = p - 1f; return q * q * ((Overshoot + 1f) * q + Overshoot) + 1f; }
                case Ease.OutElastic:
                {
                    if (p <= 0f) return 0f;
                    if (p >= 1f) return 1f;
                    const float period = 0.3f;
                    const float s = period / 4f;
                    return (float)(Math.Pow(2, -10 * p) * Math.Sin((p - s) * (2 * Math.PI) / period) + 1);
                }
                case Ease.InOutFlash:
                {
                    // Eases in and out while flashing back and forth twice on the way.
                    float baseCurve = -0.5f * ((float)Math.Cos(Math.PI * p) - 1f);
                    return baseCurve + 0.25f * (float)Math.Sin(p * 4 * Math.PI) * (1f - Math.Abs(2f * p - 1f));
                }
                default: return p;
            }
        }
    }
}
