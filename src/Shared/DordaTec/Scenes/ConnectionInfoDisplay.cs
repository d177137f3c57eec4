/*
 * Shows a sliding status panel for the online connection. Each status change restarts a single
 * coroutine that sets the localised label and the spinner, then slides the panel in or out with
 * DOTween. The panel hides again after a delay unless the status is Connecting.
 */
using System.Collections;
using DG.Tweening;
using Game.CoreLogic;
using Game.UI;
using Game.Localisation;
using Shared.Scripts.UI;
using UnityEngine;
using TMPro;
using Zenject;

namespace Shared.DordaTec.Scenes
{
    public class ConnectionInfoDisplay : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _panel;
        [SerializeField]
        private TextMeshProUGUI _statusLabel;
        [SerializeField]
        private UISpinner _connectingSpinner;
        [Inject]
        private LLLocalisationService _localisation;

        bool _isShown;
        Coroutine _currentRoutine;
        float _shownXPos = -15f;

        /// <summary>
        /// Stops any running routine first, so only one status sequence drives the panel at a time.
        /// </summary>
        public void UpdateStatus(OnlineStatus newStatus)
        {
            if (_currentRoutine != null)
            {
                StopCoroutine(_currentRoutine);
            }
            _currentRoutine = StartCoroutine(UpdateStatusRoutine(newStatus));
        }

        IEnumerator UpdateStatusRoutine(OnlineStatus newStatus)
        {
            // The spinner is visible only while connecting.
            _connectingSpinner.gameObject.SetActive(newStatus == OnlineStatus.Connecting);

            switch (newStatus)
            {
                case OnlineStatus.Offline:
                    _statusLabel.text = _localisation.GetText("ui_multiplayer_status_offline");
                    break;
                case OnlineStatus.Connecting:
                    _statusLabel.text = _localisation.GetText("ui_multiplayer_status_connecting");
                    break;
                case OnlineStatus.Online:
                    _statusLabel.text = _localisation.GetText("ui_multiplayer_status_connected");
                    break;
            }

            // Online waits two seconds of real time, unaffected by Time.timeScale, before hiding.
            if (newStatus == OnlineStatus.Online)
            {
                yield return new WaitForSecondsRealtime(2f);
                yield return Hide();
            }
            else
            {
                yield return Show();
                // Any status other than Online and Connecting shows the panel, stops the spinner
                // and hides after two seconds of scaled game time; Connecting keeps the panel
                // shown with the spinner running.
                if (newStatus != OnlineStatus.Connecting)
                {
                    _connectingSpinner.Stop();
                    yield return new WaitForSeconds(2f);
                    yield return Hide();
                }
                else
                {
                    _connectingSpinner.Start();
                }
            }
        }
            
        
        IEnumerator Show()
        {
            // _isShown flips before the tween runs, so a routine stopped mid-slide still records
            // the new state, and DOKill clears the leftover tween when the next Show or Hide
            // starts.
            if (_isShown) { yield break; }
            _isShown = true;
            _panel.DOKill();
            yield return _panel.DOAnchorPosX(_shownXPos, 0.2f).SetEase(Ease.OutSine).WaitForCompletion();
        }

        IEnumerator Hide()
        {
            if (!_isShown) { yield break; }
            _isShown = false;
            _panel.DOKill();
            // Moves the panel one and a half widths to the left of its anchor, off screen.
            yield return _panel.DOAnchorPosX(-_panel.rect.size.x * 1.5f, 0.3f).SetEase(Ease.InSine).WaitForCompletion();
        }
    }
}
