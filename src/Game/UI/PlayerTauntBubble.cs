/*
 * Shows a taunt in a speech bubble that fades out by itself. ShowTaunt stops any running show,
 * moves the bubble under its anchor and starts a routine. The routine fades out the old icon and
 * label, swaps in the new ones after 0.2 seconds, fades the bubble in and starts the auto-hide
 * timer. Update advances that timer until Hide fades the bubble out and deactivates it. The stored
 * taunt config lets a language change re-translate the label in place.
 */
using DG.Tweening;
using Game.Localisation;
using Sirenix.OdinInspector;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.UI
{

    public class PlayerTauntBubble : MonoBehaviour, ILanguageChangedListener
    {
        [Inject] private LLLocalisationService _localisation;

        [SerializeField, Required] private RectTransform _anchorParent;
        [SerializeField, Required] private CanvasGroup _fade;
        [SerializeField, Required] private TextMeshProUGUI _label;
        [SerializeField, Required] private Image _icon;

        private TauntConfig _tauntConfig;

        private Coroutine _activeShowRoutine;

        private bool _autoHide;
        /// <summary>
        /// The timer adds Time.deltaTime, so time scale affects it. StartAutoHide resets it to
        /// zero.
        /// </summary>
        private float _autoHideTimer;
        private float _autoHideTime = 3f;

        /// <summary>
        /// The bubble starts invisible and inactive; ShowTaunt reactivates it.
        /// </summary>
        public void Awake()
        {
            _fade.alpha = 0;
            gameObject.SetActive(false);
        }

        public void ShowTaunt(TauntConfig tauntConfig)
        {
            // Stopping the old routine means a newer taunt takes over mid-swap instead of two
            // routines writing the same icon and label.
            if (_activeShowRoutine != null)
            {
                StopCoroutine(_activeShowRoutine);
            }

            _tauntConfig = tauntConfig;
            gameObject.SetActive(true);
            // worldPositionStays is true, so the bubble keeps its world position while changing
            // parent.
            transform.SetParent(_anchorParent, true);

            _activeShowRoutine = StartCoroutine(ShowTauntRoutine(tauntConfig));
        }

        private IEnumerator ShowTauntRoutine(TauntConfig tauntConfig)
        {
            // Killing these tweens without completing them also drops a pending Hide's OnComplete.
            // Without this, a fade-out in progress could deactivate the bubble during the new
            // show.
            _fade.DOKill();
            _icon.DOKill();
            _label.DOKill();

            _icon.DOFade(0, 0.2f);
            _label.DOFade(0, 0.2f);

            // The timer is stopped during the 0.2s wait so Update cannot trigger Hide halfway
            // through the swap.
            StopAutoHide();
            yield return new WaitForSeconds(0.2f);

            _icon.gameObject.SetActive(tauntConfig.icon != null);
            _label.gameObject.SetActive(!string.IsNullOrEmpty(tauntConfig.textID));

            if (tauntConfig.icon != null)
            {
                _icon.sprite = tauntConfig.icon;
                _icon.DOFade(1, 0.2f);
            }

            if (!string.IsNullOrEmpty(tauntConfig.textID))
            {
                // This reuses the language callback to fill the label from _tauntConfig, which
                // ShowTaunt has just set.
                OnLanguageChanged();
                _label.DOFade(1, 0.2f);
            }

            Show();

            StartAutoHide();
        }

        private void Show()
        {
            gameObject.SetActive(true);
            _fade.DOFade(1, 0.5f).SetEase(Ease.OutSine);
        }

        public void Hide()
        {
            StopAutoHide();
            // The bubble is deactivated only when the fade finishes. A later ShowTaunt that kills
            // this tween keeps it active.
            _fade.DOFade(0, 0.5f).SetEase(Ease.OutSine).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        }

        private void Update()
        {
            if (_autoHide)
            {
                _autoHideTimer += Time.deltaTime;
                // Hide clears _autoHide, so it fires once per show rather than every frame after
                // three seconds.
                if (_autoHideTimer >= _autoHideTime)
                {
                    Hide();
                }
            }
        }

        public void StopAutoHide()
        {
            _autoHide = false;
        }

        public void StartAutoHide()
        {
            _autoHide = true;
            _autoHideTimer = 0;
        }

        public void OnLanguageChanged()
        {
            // Nothing is translated before the first taunt has been shown.
            if (_tauntConfig == null)
            {
                return;
            }

            _label.text = _localisation.GetText(_tauntConfig.textID);
        }
    }
}
