/*
 * Animates a text scroll that opens and closes by tweening its width while keeping its height.
 * ExpandScroll fades in the panel and text and widens to the expanded width; ContractScroll fades
 * out the text, narrows the panel, and then fades out the panel. IsOpen turns true only when the
 * widening tween completes and false only when the narrowing one completes, so it reads false
 * while either animation is still running. InfoScrollBase defines the expand, contract and
 * set-text methods that callers use.
 */
using DG.Tweening;
using LoveLetter.Scripts.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class HorizontalScroll : InfoScrollBase
{
    [ SerializeField ]
    private TextMeshProUGUI _scrollText;

    [ SerializeField ]
    private Button _exitButton;

    [ SerializeField ]
    private CanvasGroup _scrollCanvasGroup;

    [ SerializeField ]
    private float _scrollExpandedWidth;

    [ SerializeField ]
    private float _scrollContractedWidth;

    [ Inject ]
    private LLSFXService _sfx;

    private bool _isOpen;

    private void Awake()
    {
        _scrollText.text = string.Empty;
        _scrollText.alpha = 0f;

        // The exit button is optional; if one is assigned it starts hidden.
        if( _exitButton != null )
        {
            _exitButton.gameObject.SetActive( false );
        }
    }

    public void MoveToPosition( Vector2 position, float duration = 0f )
    {
        RectTransform tr = transform as RectTransform;
        tr.DOMove( position, duration ).SetEase( Ease.OutSine );
    }

    public override void SetScrollText( string text )
    {
        _scrollText.text = text;
    }

    public void DisplayExitButton( bool display )
    {
        // Hiding with no exit button assigned does nothing.
        if( !display && _exitButton == null )
        {
            return;
        }

        _exitButton.gameObject.SetActive( display );
    }

    public override void ContractScroll( float duration = 0.5f, float delay = 0f )
    {
        RectTransform tr = transform as RectTransform;
        float y = tr.sizeDelta.y;

        // Killing the running size tween, without completing it, stops an unfinished expand from
        // later setting _isOpen back to true.
        tr.DOKill();

        tr
            .DOSizeDelta( new Vector2( _scrollContractedWidth, y ), duration ).SetEase( Ease.OutSine ).SetDelay( delay )
            .OnStart( () =>
             {
                 // The text fades out when the width tween starts, after any delay; the panel
                 // fades only after the width reaches its target, so a full close takes about
                 // delay plus twice the duration.
                 _scrollText.DOFade( 0f, duration ).SetEase( Ease.InSine );
             } )
            .OnComplete( () =>
            {
                _scrollCanvasGroup.DOFade( 0f, duration ).SetEase( Ease.OutSine );
                _isOpen = false;
            } );

        // The sound plays right away, even when a delay is given.
        _sfx.PlayEffect( LLSFXRepo.EventSoundEffect.MenuClose );
    }

    public override void ExpandScroll( float duration = 0.5f, float delay = 0f )
    {
        RectTransform tr = transform as RectTransform;
        float y = tr.sizeDelta.y;

        // Fades in at the same time as the width change and use the same delay.
        _scrollCanvasGroup.DOFade( 1f, duration ).SetEase( Ease.OutSine ).SetDelay( delay );
        _scrollText.DOFade( 1f, duration ).SetEase( Ease.OutSine ).SetDelay( delay );

        tr.DOKill();
        tr
            .DOSizeDelta( new Vector2( _scrollExpandedWidth, y ), duration ).SetEase( Ease.InSine ).SetDelay( delay )
            .OnComplete( () =>
            {
                _isOpen = true;
            } );

        _sfx.PlayEffect( LLSFXRepo.EventSoundEffect.ScrollOpen );
    }

    public bool IsOpen()
    {
        return _isOpen;
    }
}

public abstract class InfoScrollBase : MonoBehaviour
{
    public abstract void ExpandScroll( float duration = 0.5f, float delay = 0f );
    public abstract void ContractScroll( float duration = 0.5f, float delay = 0f );
    public abstract void SetScrollText( string text );
}
