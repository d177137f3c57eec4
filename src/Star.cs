/*
 * Colours one star image with a discarded or a default colour, either instantly or with a
 * half-second tween, as StarIndicator asks.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Star : MonoBehaviour
{
    [SerializeField] Color _discardedColor;
    [SerializeField] Color _defaultColor;
    [SerializeField] Image _starImage;

    public void SetDiscarded(bool discarded, bool fade)
    {
        Color targetColor = discarded ? _discardedColor : _defaultColor;
        if (fade)
        {
            _starImage.DOColor(targetColor, 0.5f);
        }
        else
        {
            _starImage.color = targetColor;
        }
    }
}
