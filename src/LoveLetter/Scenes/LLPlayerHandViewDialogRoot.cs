/*
 * Shows one card with a player's name in a modal panel and holds the calling coroutine until the
 * player dismisses it. ShowRoutine fills the labels, shows the panel and polls _dismissed, which
 * OK or the back button sets. Hide pops the back action and raises a TogglePriestViewDialogEvent
 * with false.
 */
using System.Collections;
using Game.CoreLogic;
using Game.Localisation;
using Game.Scenes;
using Game.UI;
using Game.UI.Events;
using Shared.Scripts;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TMPro;

namespace LoveLetter.Scenes {
    public class LLPlayerHandViewDialogRoot : SceneRoot {
        [Inject]
        private BackButtonManager _backButtonManager;
        [Inject]
        private LLLocalisationService _localisation;

        [SerializeField]
        private GameObject _root;
        [SerializeField]
        private TMP_Text _name;
        [SerializeField]
        private TextMeshProUGUI _cardNameLabel;
        [SerializeField]
        private TextMeshProUGUI _cardDescriptionLabel;
        [SerializeField]
        private Image _cardImage;
        [SerializeField]
        private Image _cardNumber;

        private bool _dismissed;

        public void OK() {
            _dismissed = true;
        }

        private void Show() {
            _backButtonManager.Push(BackPressed);
            _dismissed = false;
            _root.SetActive(true);
        }

        private void BackPressed() {
            OK();
            Hide();
        }

        private void Hide() {
            // Back already runs Hide once, so when ShowRoutine hides again the action is gone, and
            // this check avoids a second pop.
            if (_backButtonManager.ContainsAction(BackPressed)) {
                _backButtonManager.Pop(BackPressed, false);
            }
            StartCoroutine(GameEventController.TriggerEvent(new TogglePriestViewDialogEvent(false)));
            _root.SetActive(false);
        }

        protected override void Go() {
            // The panel starts hidden, and this first Hide also raises the toggle event with
            // false.
            Hide();
        }

        public IEnumerator ShowRoutine(Card card, string playerName) {
            // The card's sprites and localised name and description are filled in before the panel
            // is shown.
            _cardImage.sprite = card.Data.FullImage;
            _name.text = playerName;
            _cardNumber.sprite = card.Data.NumberImage;
            _cardNameLabel.text = _localisation.GetText("card_name_" + card.Data.CardName);
            _cardDescriptionLabel.text = _localisation.GetText(card.Data.CardDescription);
            Show();

            while (!_dismissed) {
                yield return null;
            }

            Hide();
        }
    }
}
