/*
 * Shows the dialog where a Guard's guess is chosen and reports the choice through a Result object
 * that the caller shares. ShowRoutine marks the dialog active, animates the panel out from the
 * played card's position and size, then polls every frame until a Select method sets a value or
 * Cancel is pressed. It then animates the panel back onto the card and deactivates it once the
 * fade ends. Public methods let other code restrict which guesses and whether cancel are
 * available.
 */
using System.Collections;
using Assets.Shared.Scripts.UI;
using Game.CoreLogic;
using Game.Data;
using Game.UI.Gameplay;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using DG.Tweening;

namespace LoveLetter.Scenes
{
    public class LLGuardSelectDialogRoot : SceneRoot
    {
        [Inject] protected FrameRateService _fpsService;

        [SerializeField] protected GameObject _root;
        [SerializeField] protected RectTransform _panel;
        [SerializeField] protected CanvasGroup _bgFade;
        [SerializeField] protected CanvasGroup _panelFade;

        [SerializeField]
        protected CalmeFenButton _cancelButton;
        [SerializeField]
        protected CanvasGroup _cancelButtonCanvasGroup;

        /**
         * Depend on the indices of the cards matching up:
         * 0:Priest, 1:Baron, 2:Hand Maiden, 3:Prince, 4:King, 5:Countess, 6:Princess.
         */
        [SerializeField] protected StarIndicator[] _starIndicators;
        [SerializeField] protected CardData[] _cardDatas;
        /// <summary>
        /// _cardButtons and _cardImages are indexed together, so _cardImages needs at least as many
        /// entries as _cardButtons.
        /// </summary>
        [SerializeField] protected Button[] _cardButtons;
        [SerializeField] protected Image[] _cardImages;

        /// <summary>
        /// True only while ShowRoutine is waiting for an answer; Select and Cancel are ignored at
        /// any other time.
        /// </summary>
        private bool _active;

        /// <summary>
        /// Shared with the caller. A Value of -1 means no choice has been made yet.
        /// </summary>
        public class Result
        {
            public int Value;
            public bool Cancel;
        }

        protected RectTransform _playedCardTransform;

        protected Result _result;

        /// <summary>
        /// Each of these hooks passes a fixed number from 1 to 8 to Select.
        /// </summary>
        public void Select1()
        {
            Select(1);
        }

        public void Select2()
        {
            Select(2);
        }

        public void Select3()
        {
            Select(3);
        }

        public void Select4()
        {
            Select(4);
        }

        public void Select5()
        {
            Select(5);
        }

        public void Select6()
        {
            Select(6);
        }

        public void Select7()
        {
            Select(7);
        }

        public void Select8()
        {
            Select(8);
        }

        protected void Select(int number)
        {
            if (_active)
            {
                _result.Value = number;
            }
        }

        public void Cancel()
        {
            if (_active)
            {
                _result.Cancel = true;
            }
        }

        /// <summary>
        /// Both fades start from alpha 0, and the panel fades in twice as fast as the background.
        /// </summary>
        protected void Show(KnownCardCountsLookup knownCards)
        {
            _root.SetActive(true);

            GetComponent<DialogScaler>().DoLayout();

            float ANIM_TIME = 0.45f;
            _bgFade.alpha = 0;
            _panelFade.alpha = 0;
            _bgFade.DOFade(1, ANIM_TIME).EnableFastMode();
            _panelFade.DOFade(1, ANIM_TIME * 0.5f).EnableFastMode();

            // Starts the panel at the played card's size. A 100x140 card over a 500x700 panel
            // gives (0.2, 0.2) × 0.9 = 0.18, and the panel then grows to scale 1 while moving to
            // the center.
            var cardScale = (_playedCardTransform.rect.size / _panel.rect.size) * 0.9f;
            _panel.localScale = cardScale;
            _panel.DOScale(1, ANIM_TIME).EnableFastMode().SetEase(Ease.OutSine);
            _panel.position = _playedCardTransform.position;
            _panel.DOLocalMove(Vector3.zero, ANIM_TIME)
                .SetFrameRatePriority(_fpsService, FrameRatePriority.High).EnableFastMode();

            int i = 0;
            foreach (var indicator in _starIndicators)
            {
                indicator.SetCard(_cardDatas[i], knownCards, false, false);
                i++;
            }
        }

        protected void Hide()
        {
            var ANIM_TIME = 0.3f;
            _bgFade.DOFade(0, ANIM_TIME).EnableFastMode();
            // The root is deactivated only when the panel's fade-out finishes.
            _panelFade.DOFade(0, ANIM_TIME).EnableFastMode().OnComplete(()=>{_root.SetActive(false);});

            var cardScale = (_playedCardTransform.rect.size / _panel.rect.size) * 0.9f;
            _panel.DOScale(cardScale, ANIM_TIME).EnableFastMode();
            _panel.DOMove(_playedCardTransform.position, ANIM_TIME)
                .SetFrameRatePriority(_fpsService, FrameRatePriority.High).EnableFastMode();
        }

        protected override void Go()
        {
            _root.SetActive(false);
        }

        /// <summary>
        /// This routine resets Value but not Cancel, so the caller must pass a Result with Cancel
        /// false; otherwise the loop ends at once.
        /// </summary>
        public IEnumerator ShowRoutine(RectTransform sourceCard, Result result, KnownCardCountsLookup knownCards)
        {
            _result = result;
            _playedCardTransform = sourceCard;
            _active = true;
            Show(knownCards);

            _result.Value = -1;

            while (_result.Value < 0 && !_result.Cancel)
            {
                yield return null;
            }

            _active = false;
            Hide();
        }

        /// <summary>
        /// indexToKeep is a zero-based position in _cardButtons. Every other button is disabled and
        /// its image drops to half alpha; the kept button's state is left as it was.
        /// </summary>
        public void DisableAllSelectionsExceptFor(int indexToKeep)
        {
            int i = 0;
            foreach (var button in _cardButtons)
            {
                if (i != indexToKeep)
                {
                    button.interactable = false;
                    _cardImages[i].color = new Color(_cardImages[i].color.r, _cardImages[i].color.g, _cardImages[i].color.b, 0.5f);
                }

                i++;
            }
        }

        /// <summary>
        /// Restores every button and image to interactable and fully opaque.
        /// </summary>
        public void EnableAllGuardSelections()
        {
            int i = 0;
            foreach (var button in _cardButtons)
            {
                button.interactable = true;
                _cardImages[i].color = new Color(_cardImages[i].color.r, _cardImages[i].color.g, _cardImages[i].color.b, 1);

                i++;
            }
        }

        public void DisableCancelButton()
        {
            _cancelButton.interactable = false;
            _cancelButtonCanvasGroup.alpha = 0.5f;
        }

        public void EnableCancelButton()
        {
            _cancelButton.interactable = true;
            _cancelButtonCanvasGroup.alpha = 1f;
        }
    }
}
