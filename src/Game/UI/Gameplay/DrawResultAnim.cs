/*
 * Plays a short pop-in for a draw result: the object is activated and scaled from 0 to 1 in 0.1s,
 * then its image gets a punch tween, and the coroutine ends when the punch finishes.
 */
using Shared.Scripts.UI;
using System.Collections;
using UnityEngine;
using DG.Tweening;

namespace Game.UI.Gameplay
{
    public class DrawResultAnim : MonoBehaviour
    {
        [ SerializeField ]
        private RectTransform _drawImage;

        public IEnumerator Show()
        {
            this.gameObject.SetActive( true );
            this.transform.localScale = Vector3.zero;
            this.transform.DOScale( 1f, 0.1f );
            yield return UIUtils.DOTweenPunch( _drawImage, 0.4f, 1.2f ).SetDelay( 0.1f ).WaitForCompletion();
        }

        public void Hide()
        {
            this.gameObject.SetActive( false );
            this.transform.DOScale( 0f, 0.1f );
        }
    }
}
