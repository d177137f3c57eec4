/*
 * Shows a short help message in a horizontal scroll that pops in next to an optional anchor. Show
 * replaces whatever message is playing: if the scroll is open, it contracts first and the new
 * message starts 0.2s later. ShowRoutine keeps the text on screen for 3 seconds, or until Dismiss
 * is called when untilClick is set, then contracts it and runs the callback.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using Game.Data;
using System.Collections.Generic;
using Game.Localisation;
using Shared.Scripts;

namespace Game.UI.Gameplay
{
    public class HelpBar : MonoBehaviour
    {
        [ SerializeField ]
        private HorizontalScroll _infoScroll;

        [ SerializeField ]
        private CanvasGroup _helpBarCanvasGroup;

        public bool bIsPlaying { get; private set; }

        private Coroutine _lastCoroutine;
        private bool bKeepAlive;

        public void Awake()
        {
            gameObject.SetActive( false );
            _lastCoroutine = null;
        }

        public void Show( string message, RectTransform anchor = null, System.Action onComplete = null,
            bool untilClick = false )
        {
            bIsPlaying = true;
            bKeepAlive = untilClick;
            // Raycasts are blocked only in click-to-dismiss mode, so clicks go through a timed
            // bar.
            _helpBarCanvasGroup.blocksRaycasts = untilClick;
            gameObject.SetActive( true );

            RectTransform tr = transform as RectTransform;

            if( _lastCoroutine != null )
            {
                // Stopping the earlier routine means that message's onComplete never runs.
                StopCoroutine( _lastCoroutine );

                if( _infoScroll.IsOpen() )
                {
                    Hide( 0.2f );

                    // Without an anchor the bar stays where it is; the new message still follows.
                    tr.DOMove( anchor != null ? anchor.position : tr.position, 0f )
                        .SetEase( Ease.OutSine )
                        .SetDelay( 0.2f )
                        .OnComplete( () =>
                        {
                            _lastCoroutine = StartCoroutine( ShowRoutine( message, onComplete ) );
                        } );

                    return;
                }
            }

            if( anchor != null )
            {
                // A zero-length tween snaps the bar straight to the anchor.
                tr.DOMove( anchor.position, 0f );
            }

            _lastCoroutine = StartCoroutine( ShowRoutine( message, onComplete ) );
        }

        private IEnumerator ShowRoutine( string message, System.Action onComplete )
        {
            bIsPlaying = true;

            // The exit button is shown only in click-to-dismiss mode.
            _infoScroll.DisplayExitButton( bKeepAlive );

            _infoScroll.SetScrollText( message );
            _infoScroll.ExpandScroll( 0.4f );

            if( !bKeepAlive )
            {
                yield return new WaitForSeconds( 3f );
            }
            else
            {
                // Checked once per frame until Dismiss clears the flag.
                while( bKeepAlive )
                {
                    yield return null;
                }
            }

            bIsPlaying = false;

            Hide( 0.4f );

            onComplete?.Invoke();
        }

        public void Hide( float duration = 0.4f )
        {
            _infoScroll.ContractScroll( duration );
        }

        public void Dismiss()
        {
            bKeepAlive = false;
        }
    }
}
