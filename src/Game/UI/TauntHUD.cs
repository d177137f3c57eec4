/*
 * Drives a taunt menu that pops out of a small point and collapses back into it. Awake records the
 * entry container's authored size, position and anchors as the expanded state, then shrinks it to
 * a 30 by 30 box at _hiddenAnchor and hides the dial, close button and fade. Init switches on one
 * entry per configured taunt and leaves the HUD inactive. Show and Hide use DOTween to animate
 * between the recorded expanded state and the hidden state, guarded by _shown, and Hide
 * deactivates the object when its size tween completes. Awake has to run before any Show, because
 * Show animates towards the values Awake captured.
 */
using DG.Tweening;
using Game.Localisation;
using Shared.Scripts.Services;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace Game.UI
{
    public class TauntHUD : MonoBehaviour
    {        
        /// <summary>
        /// Not serialized, so the collapsed size is always 30 by 30 whatever the inspector holds.
        /// </summary>
        private Vector2 _hiddenSize = new Vector2(30f, 30f);
        [SerializeField]
        private Vector2 _hiddenAnchor;

        [SerializeField] private float _hudEnterTime = 0.3f;
        [SerializeField] private float _hudExitTime = 0.5f;

        [SerializeField, Required] private RectTransform _entryContainer;
        [SerializeField, Required] private CanvasGroup _closeButton;
        [SerializeField, Required] private CanvasGroup _fade;
        [SerializeField, Required] private CanvasGroup _bgDial;
        [SerializeField, Required] public TauntRepo TauntRepo;
        [SerializeField, Required] private TauntEntry[] _tauntEntries;

        private bool _shown;
        private Vector2 _expandedSize;
        private Vector2 _expandedPos;
        private Vector2 _expandedAnchorMin;
        private Vector2 _expandedAnchorMax;

        private void Awake()
        {
            // These captured values are the target of every Show, so layout changes made to the
            // container after Awake are never picked up.
            _expandedSize = _entryContainer.sizeDelta;
            _expandedPos = _entryContainer.anchoredPosition;
            _expandedAnchorMin = _entryContainer.anchorMin;
            _expandedAnchorMax = _entryContainer.anchorMax;

            _entryContainer.sizeDelta = _hiddenSize;
            _entryContainer.anchorMax = _hiddenAnchor;
            _entryContainer.anchorMin = _hiddenAnchor;

            // The dial starts at zero scale and turned 180 degrees, so Show both grows it and
            // spins it back; Show rotates to zero, not to any authored angle.
            _bgDial.transform.localScale = Vector3.zero;
            _bgDial.transform.Rotate(Vector3.forward, 180f);
            _bgDial.alpha = 0f;

            _closeButton.alpha = 0f;
            _fade.alpha = 0f;
            _closeButton.transform.localScale = Vector2.zero;
            _closeButton.transform.Rotate(Vector3.forward, 180f);
        }

        /// <summary>
        /// An entry at index i is used only when a taunt exists at i. For example, with 8 entries
        /// and 5 taunts, entries 0 to 4 get their taunt index and 5 to 7 are deactivated; taunts
        /// beyond the entry count are never shown.
        /// </summary>
        public void Init(int localPlayerIdx)
        {
            for (int i = 0; i < _tauntEntries.Length; i++)
            {
                if (TauntRepo.taunts.Length > i)
                {
                    _tauntEntries[i].gameObject.SetActive(true);
                    _tauntEntries[i].Init(TauntRepo, i, localPlayerIdx);
                }
                else
                {
                    _tauntEntries[i].gameObject.SetActive(false);
                }
            }
            // _shown is still false here, so the first Toggle calls Show.
            gameObject.SetActive(false);
        }

        public void Toggle()
        {
            if (_shown) Hide();
            else Show();
        }
        public void Show()
        {
            if (_shown) return;
            _shown = true;
            // Kill running tweens first so a Hide still in flight, including its deactivate
            // callback and its scale and turn of the close button and dial, cannot fight the enter
            // animation.
            _entryContainer.DOKill();

            _fade.DOKill();
            _closeButton.DOKill();
            _closeButton.transform.DOKill();
            _bgDial.DOKill();
            _bgDial.transform.DOKill();
            for (var i = 0; i < _tauntEntries.Length; i++)
            {
                // Each entry runs its own enter animation over the same duration.
                _tauntEntries[i].Show(_hudEnterTime);
            }

            // The size tween takes 1.2 times the enter time with an OutBack overshoot, for example
            // 0.36 s at the default 0.3 s, so it settles after the position and anchor tweens.
            _entryContainer.DOSizeDelta(_expandedSize, _hudEnterTime * 1.2f).SetEase(Ease.OutBack);

            _entryContainer.DOAnchorPos(_expandedPos, _hudEnterTime).SetEase(Ease.OutCubic);
            _entryContainer.DOAnchorMax(_expandedAnchorMax, _hudEnterTime).SetEase(Ease.OutCubic);
            _entryContainer.DOAnchorMin(_expandedAnchorMin, _hudEnterTime).SetEase(Ease.OutCubic);
            _fade.DOFade(1f, _hudEnterTime);
            _closeButton.DOFade(1f, _hudEnterTime).SetEase(Ease.OutCubic);
            _closeButton.transform.DOScale(1f, _hudEnterTime).SetEase(Ease.OutBack);
            _closeButton.transform.DORotate(Vector3.zero, _hudEnterTime).SetEase(Ease.OutCubic);
            _bgDial.DOFade(1f, _hudEnterTime * .8f);
            _bgDial.transform.DOScale(1f, _hudEnterTime).SetEase(Ease.OutBack);
            _bgDial.transform.DORotate(Vector3.zero, _hudEnterTime).SetEase(Ease.OutCubic);
            // Reactivates the object that Init or a finished Hide left inactive.
            gameObject.SetActive(true);
        }
        public void Hide()
        {
            if (!_shown) return;
            _shown = false;
            _entryContainer.DOKill();
            _fade.DOKill();

            _closeButton.DOKill();

            for (var i = 0; i < _tauntEntries.Length; i++)
            {
                // Entries take 1.2 times the exit time, 0.6 s at the default 0.5 s, so they finish
                // after the container has collapsed.
                _tauntEntries[i].Hide(_hudExitTime * 1.2f);
            }
            // Fades run at 0.8 times the exit time, 0.4 s by default, so they are invisible before
            // the scale and size tweens end.
            _fade.DOFade(0f, _hudExitTime * .8f);
            _closeButton.DOFade(0f, _hudExitTime *.8f);
            _closeButton.transform.DOScale(0f, _hudExitTime);
            _closeButton.transform.DORotate(new Vector3(0f, 0f, 180f), _hudExitTime).SetEase(Ease.OutCubic);

            _bgDial.DOFade(0f, _hudExitTime * .8f);
            _bgDial.transform.DOScale(0f, _hudExitTime * .8f).SetEase(Ease.OutBack);
            _bgDial.transform.DORotate(new Vector3(0f, 0f, 180f), _hudExitTime).SetEase(Ease.OutCubic);

            _entryContainer.DOAnchorMax(_hiddenAnchor, _hudExitTime);
            _entryContainer.DOAnchorMin(_hiddenAnchor, _hudExitTime);
            // Deactivation hangs only on this size tween. Show kills the container's tweens, so a
            // Show during the exit stops this callback and keeps the HUD active.
            _entryContainer.DOSizeDelta(_hiddenSize, _hudExitTime).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        }
    }
}
