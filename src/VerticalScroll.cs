/*
 * Scroll panel that tweens its height between expanded and contracted values while keeping its
 * width, fading its content and toggling an exit button. Contracting hides the exit button as the
 * shrink starts and fades the content once it ends. Expanding fades the content back in while the
 * panel grows and shows the exit button only when it is fully open.
 */
using DG.Tweening;
using Game.Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VerticalScroll : InfoScrollBase
{
    [SerializeField] private TextMeshProUGUI _scrollText;

    [SerializeField] private Button _exitButton;

    [SerializeField] private CanvasGroup _scrollCanvasGroup;

    [SerializeField] private float _scrollExpandedHeight;
    [SerializeField] private float _scrollContractedHeight;

    /////////////
    /// EVENTS
    /////////////
    private void Start()
    {
        // The scroll starts empty, with invisible text and no exit button, until text is set and
        // it is expanded.
        _scrollText.text = string.Empty;
        _scrollText.alpha = 0f;
        _exitButton.gameObject.SetActive(false);
    }

    public override void SetScrollText(string text)
    {
        _scrollText.text = text;
    }

    public override void ContractScroll(float duration = 0.5f, float delay = 0f)
    {
        var rectTransform = transform as RectTransform;
        var oldWidth = rectTransform.sizeDelta.x;
        // Kills a running expand so its completion cannot show the exit button again after the
        // contract has started.
        rectTransform.DOKill();

        rectTransform.DOSizeDelta(new Vector2(oldWidth, _scrollContractedHeight), duration)
            .SetDelay(delay)
            .SetEase(Ease.OutSine).OnStart(() => _exitButton.gameObject.SetActive(false)).
            OnComplete(() => {
                _scrollCanvasGroup.DOFade(0f, duration).SetEase(Ease.OutSine);
            });
    }

    public override void ExpandScroll(float duration = 0.5f, float delay = 0f)
    {
        var rectTransform = transform as RectTransform;
        var oldWidth = rectTransform.sizeDelta.x;
        // Any running contract is killed so its completion fade cannot fire after the scroll has
        // begun expanding; the group fades back in, over a fade-out already begun.
        rectTransform.DOKill();
        _scrollCanvasGroup.DOKill();
        _scrollCanvasGroup.DOFade(1f, duration).SetEase(Ease.OutSine).SetDelay(delay);

        rectTransform.DOSizeDelta(new Vector2(oldWidth, _scrollExpandedHeight), duration)
            .SetDelay(delay)
            .SetEase(Ease.OutSine).OnComplete(() => _exitButton.gameObject.SetActive(true));

    }
}
