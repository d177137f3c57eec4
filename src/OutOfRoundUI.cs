/*
 * Plays a knock-out overlay: a copy of a player's avatar is placed and scaled over the hidden real
 * one, then flies to the centre as the backdrop fades in. After a pause it switches to the broken
 * seal, punches and plays the knock-out sound, then flies back and restores the real avatar.
 */
using System.Collections;
using DG.Tweening;
using LoveLetter.Scripts.Audio;
using Shared.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class OutOfRoundUI : MonoBehaviour
{
    [SerializeField] Image _playerAvatar;
    [SerializeField] CanvasGroup _fade;
    [Inject] LLSFXService _sfx;

    void Awake()
    {
        _fade.alpha = 0;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// With the default 0.4 s, the coroutine lasts about 0.4 + 0.3 + 1 + 0.32 = 2.02 s.
    /// </summary>
    public IEnumerator OutOfRoundAnim(RectTransform playerAvatarTransform, Sprite playerAvatar, Sprite playerBrokenSeal, float duration = 0.4f)
    {
        _playerAvatar.sprite = playerAvatar;

        var rectTransform = _playerAvatar.transform as RectTransform;

        // This scale makes the overlay match the source, e.g. a 100-wide source over a 200-wide
        // image gives 0.5.
        var targetScale = playerAvatarTransform.rect.size / rectTransform.rect.size;
        var targetPosition = playerAvatarTransform.transform.position;

        rectTransform.position = targetPosition;
        rectTransform.localScale = targetScale;

        gameObject.SetActive(true);
        playerAvatarTransform.gameObject.SetActive(false);

        var moveTween = rectTransform.DOLocalMove(Vector3.zero, duration).SetEase(Ease.OutSine);
        rectTransform.DOScale(Vector3.one, duration).SetEase(Ease.OutSine);
        _fade.DOFade(1f, duration).SetEase(Ease.OutSine);

        yield return moveTween.WaitForCompletion();
        yield return new WaitForSeconds(.3f);

        _playerAvatar.sprite = playerBrokenSeal;
        
        rectTransform.DOTweenPunch(duration * .5f, 1.2f);
        
        _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.PlayerKnockedOut);

        yield return new WaitForSeconds(1f);

        var moveBackTween = rectTransform.DOMove(targetPosition, duration * .8f).SetEase(Ease.OutSine).OnComplete(() =>
        {
            gameObject.SetActive(false);
            playerAvatarTransform.gameObject.SetActive(true);
        });

        rectTransform.DOScale(targetScale, duration * .8f).SetEase(Ease.OutSine);
        _fade.DOFade(0f, duration * .8f).SetEase(Ease.OutSine);
        
        
        yield return moveBackTween.WaitForCompletion();
    }
}
