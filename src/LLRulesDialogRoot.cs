/*
 * Shows a rules card that flies out from a given UI element and back again. A caller yields on
 * ShowRoutine: it registers Close with the back-button manager, animates the card from the
 * element's position to the card's own resting position, polls each frame until Close sets
 * _complete, then animates it back to the element and unregisters. Start records the resting
 * position and hides everything, so it must run before the first show. Flip turns the card
 * edge-on, swaps front and back content at that moment, finishes the turn, and then re-localises
 * and rebuilds the visible side's layout a few frames later.
 */
using System.Collections;
using DG.Tweening;
using LoveLetter.Scripts.Audio;
using Shared.Scripts;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class LLRulesDialogRoot : SceneRoot
{
    [SerializeField, Required]
    private RectTransform _cardTransform;

    [SerializeField, Required]
    private CanvasGroup _cardFade;

    [SerializeField, Required]
    private GameObject _frontContent;

    [SerializeField, Required]
    private GameObject _backContent;

    [SerializeField, Required]
    private CanvasGroup _bgFade;

    [SerializeField, Required]
    private CanvasGroup _closeButton;
    
    private RectTransform _startAnimTarget;

    [Inject]
    private LLSFXService _sfx;
    
    private Vector3 _originPos;
    
    /// <summary>
    /// Set by Close; ShowRoutine waits on it.
    /// </summary>
    private bool _complete;
    /// <summary>
    /// Keeps Hide from starting its tweens twice; Show clears it.
    /// </summary>
    private bool _hiding;

    [Inject]
    private BackButtonManager _backButton;
    
    public void Start()
    {
        _bgFade.alpha = 0;
        _cardFade.alpha = 0;
        _closeButton.alpha = 0;
        _frontContent.gameObject.SetActive(true);
        _backContent.gameObject.SetActive(false);
        // Recorded before the object is deactivated; Show moves the card back here each time.
        _originPos = _cardTransform.localPosition;
        this.gameObject.SetActive(false);
    }
    
    public IEnumerator ShowRoutine(RectTransform startAnimTarget)
    {
        _complete = false;
        _backButton.Push(this.Close);
        
        Show(startAnimTarget);
        
        while (!_complete)
            yield return null;
        
        Hide();
        _backButton.Pop(this.Close, false);
    }

    private void Show(RectTransform startAnimTarget)
    {
        _hiding = false;
        gameObject.SetActive(true);
        _startAnimTarget = startAnimTarget;
        float time = 0.3f;
        
        _cardTransform.localScale = Vector3.zero;
        // The card starts at the element's world position and moves to its stored local position.
        _cardTransform.position = _startAnimTarget.position;
        _cardTransform.DOLocalMove(_originPos, time).SetUpdate(true).SetEase( Ease.OutSine);
        _cardTransform.DOScale(1, time).SetUpdate(true).SetEase( Ease.OutSine);
        // The card is fully opaque after 0.15 s, half of the 0.3 s move and grow.
        _cardFade.DOFade(1, time*0.5f).SetUpdate(true).SetEase(Ease.OutSine);
        _bgFade.DOFade(1, time).SetUpdate(true).SetEase(Ease.OutSine);
        _closeButton.DOFade(1, time).SetUpdate(true);
        
        _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CardDeal, 0);
    }
    
    private void Hide()
    {
        if (_hiding) return;
        _hiding = true;
        float time = 0.2f;
        
        // The object is deactivated only when this 0.2 s move back to the start element ends.
        _cardTransform.DOMove(_startAnimTarget.position, time).OnComplete( () => {gameObject.SetActive(false); });
        _cardTransform.DOScale(0, time).SetEase(Ease.OutSine);
        // Starts at 0.1 s and lasts 0.1 s, so the card is gone just as the move ends.
        _cardFade.DOFade(0, time*0.5f).SetDelay(time*0.5f);
        _bgFade.DOFade(0, time * 0.8f).SetEase(Ease.OutSine);
        _closeButton.DOFade(0, time * 0.8f);
        
        _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CardDeal, 0);
    }

    public void Close() => _complete = true;

    public void Flip()
    {
        float fullDur = 0.3f;
        // Inactive children are included, since the back side may still be hidden here.
        var backStylers = _backContent.GetComponentsInChildren<Game.Localisation.LLFontStyler>(true);
        foreach (var styler in backStylers)
        {
            styler.UpdateStyle();
        }

        _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CardFlip, 0);
        // Y is set to 180 before each turn. With the front showing, dir is 1: 180 goes to 270
        // (edge-on), the sides swap, then on to 360; with the back showing, 180 goes to 90, then
        // 0.
        _cardTransform.eulerAngles = new Vector3(_cardTransform.eulerAngles.x, 180, _cardTransform.eulerAngles.z);
        int dir = _frontContent.activeInHierarchy ? 1 : -1;
        _cardTransform.DOBlendableRotateBy(new Vector3(0, 90 * dir, 0), fullDur * 0.4f).SetUpdate(true).OnComplete(() =>
        {
            // Toggles both sides, so exactly one stays active as long as exactly one was active
            // before.
            _frontContent.gameObject.SetActive(!_frontContent.gameObject.activeInHierarchy);
            _backContent.gameObject.SetActive(!_backContent.gameObject.activeInHierarchy);

            _cardTransform.DOBlendableRotateBy(new Vector3(0, 90 * dir, 0), fullDur * 0.5f).SetUpdate(true)
                .SetEase(Ease.OutSine);
            StartCoroutine(LayoutContent());
        });
    }

    private IEnumerator LayoutContent()
    {
        yield return new WaitForFrames(2);
        //first, localise:
        GameObject targetContent = _frontContent.gameObject.activeInHierarchy ? _frontContent : _backContent;
        var localisers = targetContent.GetComponentsInChildren<TextLocalizer>(true);
        foreach (TextLocalizer t in localisers)
        {
            t.UpdateText();
        }

        yield return new WaitForFrames(2);
        // Forces the layout to match the updated text at once.
        LayoutRebuilder.ForceRebuildLayoutImmediate(targetContent.transform as RectTransform);
    }
}
