/*
 * Opens and closes a panel by tweening one axis of its size, together with fade, scale and a
 * sound, and swaps content inside it while refitting the height. Show collapses the chosen axis to
 * zero and grows it back to the size captured on first Init, and Hide shrinks that axis to zero.
 * ChangeContent runs a coroutine that opens the panel if it is closed, or otherwise fades out the
 * current content and deactivates its children. It then activates the new content and, on vertical
 * panels, retargets the height to the content plus padding. Show and that coroutine share
 * verticalSizeTween, so the refit replaces the opening tween and keeps its delay.
 */
using System.Collections;
using DG.Tweening;
using LoveLetter.Scripts.Audio;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.UI.Dialogs
{
    public class LLScrollPanel : MonoBehaviour
    {
        [SerializeField, Required] private RectTransform _panel;
        [SerializeField, Required] private CanvasGroup _panelFade;
        [SerializeField] private float _padding = 35;
        [SerializeField] private RectTransform.Axis _axis;
        
        [Header("Auto-size (optional)")][SerializeField] private CanvasGroup _content;

        [Inject] private FrameRateService _fpsService;
        [Inject] private LLSFXService _sfx;
        
        private float _openSize;
        private Tweener verticalSizeTween;
        public bool isHorizontal => _axis == RectTransform.Axis.Horizontal;
        public bool isVertical => _axis == RectTransform.Axis.Vertical;
        public bool isOpen { get; private set; }

        public void Start()
        {
            Init();
        }

        private bool _initRun;
        private void Init()
        {
            if (_initRun) return;
            
            _initRun = true;
            // The size at first Init becomes the open size that Show grows back to. The _initRun
            // guard stops a later Show from re-reading the size after the panel has been
            // collapsed.
            _openSize = isHorizontal ? _panel.rect.width : _panel.rect.height;
            _panelFade.alpha = 0;
        }
        
        public void Show(float duration = .45f)
        {
            Init();
            isOpen = true;
            
            // Tweens still running from Hide would close the reopened panel again.
            _panel.DOKill();
            _panelFade.DOKill();
            _panelFade.DOFade(1, duration * .6f);
            
            // Scale and size restart from zero so every Show begins fully closed, whatever state
            // Hide left behind.
            _panel.localScale = Vector3.zero;
            _panel.DOScale(1f, duration * .6f);
            
            _panel.sizeDelta = new Vector2(
                isHorizontal ? 0 : _panel.sizeDelta.x,
                isHorizontal ? _panel.sizeDelta.y : 0
            );
            
            // Only one vertical size tween may run at a time, or two tweens would drive the height
            // against each other.
            if (verticalSizeTween != null) verticalSizeTween.Kill();
            
            var newSizeTween = (isHorizontal ?
                _panel.DOSizeDeltaX(_openSize, duration*.8f) :
                _panel.DOSizeDeltaY(_openSize, duration * .8f));

            // Only the vertical tween is kept, because ChangeContentRoutine refits only the
            // height.
            if (isVertical) verticalSizeTween = newSizeTween;
            
            // With the default 0.45 s, fade and scale take 0.27 s, and the size tween starts at
            // 0.135 s and lasts 0.36 s.
            newSizeTween.SetEase(Ease.OutSine).SetDelay(duration*.3f)
                .SetFrameRatePriority(_fpsService, FrameRatePriority.High);
            
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.ScrollOpen);
        }
        
        public void Hide(float duration = .3f)
        {
            isOpen = false;
            
            (isHorizontal ?
                _panel.DOSizeDeltaX(0, duration) :
                _panel.DOSizeDeltaY(0, duration))
                .SetEase(Ease.OutSine)
                .SetFrameRatePriority(_fpsService, FrameRatePriority.High);

            // With the default 0.3 s, the scale reaches 0.5 between 0.18 s and 0.48 s, and the
            // fade runs from 0.15 s to 0.3 s. Show resets the scale to zero anyway.
            _panel.DOScale(0.5f, duration).SetDelay(duration * .6f);
            
            _panelFade.DOFade(0, duration* .5f).SetDelay(duration*.5f);
            
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClose);
        }

        public void ChangeContent(RectTransform newContent)
        {
            StartCoroutine(ChangeContentRoutine(newContent));
        }

        IEnumerator ChangeContentRoutine(RectTransform newContent)
        {
            // High frame-rate priority is held for the whole swap and popped at the end.
            _fpsService.PushObject(this, FrameRatePriority.High);
            if (!isOpen)
            {
                // A closed panel is opened instead, and its content is not faded out first.
                Show();
            }
            else
            {
                yield return _content.DOFade(0, .5f).WaitForCompletion();

                // Every child is hidden, and newContent is reactivated just below.
                foreach (Transform child in _content.transform)
                {
                    child.gameObject.SetActive(false);
                }
            }

            newContent.gameObject.SetActive(true);

            if (isVertical)
            {
                float controlDelay = 0;
                var controlDuration = .6f;
                if (verticalSizeTween != null)
                {
                    // The refit inherits the pending delay so it does not cut into Show's opening
                    // delay. Its duration is the longer of 0.6 s and the replaced tween's; after a
                    // default Show that is a 0.135 s delay and 0.6 s.
                    controlDelay = verticalSizeTween.Delay();
                    var prevDuration = verticalSizeTween.Duration();
                    if (prevDuration > controlDuration) controlDuration = prevDuration;
                        
                    verticalSizeTween.Kill();
                }
                // The rebuild makes newContent.rect reflect its layout now rather than on a later
                // frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_content.transform as RectTransform);
                
                // Padding is applied at top and bottom: content 400 high with padding 35 gives a
                // height of 470.
                verticalSizeTween = _panel.DOSizeDeltaY(newContent.rect.size.y + _padding * 2, controlDuration)
                    .SetEase(Ease.OutSine).SetDelay(controlDelay);
            }

            yield return _content.DOFade(1, .6f).WaitForCompletion();
            
            _fpsService.PopObject(this);
        }
    }
}
