/*
 * Shows a played card as a full-screen dialog, then returns it to a discard pile. ShowRoutine
 * drives the whole sequence. It fills the card visuals and flies the card from a start rectangle
 * to the centre, flipping it when the source is not local. It then plays the info panel animation
 * and polls _complete, which Close, BackPressed or the auto-close timer in Update set. Finally
 * AnimateOut shrinks the card onto the discard slot and deactivates the object. The auto-close and
 * tutorial flags are shared across these methods, so tutorial and focus hooks can hold the dialog
 * open or force it shut.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game.CoreLogic;
using Game.Localisation;
using Game.UI;
using Game.UI.Gameplay;
using Game.Scenes;
using Game.UI.Events;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using LoveLetter.Scripts.Audio;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TMPro;
using Assets.Game.CoreLogic;
using System;
using Sirenix.OdinInspector;
using Game.Data;

namespace LoveLetter.Scenes {
    public class LLMoveViewDialogRoot : SceneRoot, ILanguageChangedListener {
        [Inject]
        private BackButtonManager _backButtonManager;
        [Inject]
        private FrameRateService _fpsService;
        [Inject]
        private LLSFXService _sfx;

        /// <summary>
        /// Not injected: ShowRoutine sets it before calling Init, which reads it through
        /// OnLanguageChanged.
        /// </summary>
        private LLLocalisationService _localisation;

        [SerializeField]
        private RectTransform _cardTransform;
        [SerializeField]
        private RectTransform _cardBack;
        [SerializeField]
        private RectTransform _cardFront;
        [SerializeField, Header("Elements")]
        private Image _cardImage;
        [SerializeField]
        private Image _cardSmallImage;
        [SerializeField]
        private Image _cardNumber;
        [SerializeField]
        private CanvasGroup _cardFullContainer;
        [SerializeField]
        private TextMeshProUGUI _cardNameLabel;
        [SerializeField]
        private CanvasGroup _fadeBG;
        [SerializeField]
        private StarIndicator _starIndicator;
        [SerializeField]
        private CanvasGroup _closeBtn;
        [SerializeField]
        [Required]
        private LLCardInfoPanel _infoPanel;

        /// <summary>
        /// Indexed by the card type's integer value, so the list needs one entry per type in enum
        /// order.
        /// </summary>
        [SerializeField]
        private List<GameObject> _animations;

        private CardTilter _cardTilter;
        /// <summary>
        /// Cleared by StopAutoClose and reset to true on each ShowRoutine; while false, the timer
        /// is not started after the info animation.
        /// </summary>
        private bool _autoCloseEnabled = true;
        /// <summary>
        /// Holds the info panel routine only while ShowRoutine is waiting on it; Close reads null
        /// as meaning the text animation has finished.
        /// </summary>
        private IEnumerator animRoutine;
        private Card _currentCard;
        private bool _preventClosing = false;
        private GameConfig.eGameType _currentGameType;
        private bool _skipAnims;
        private bool _complete;
        private bool _autoClose;
        /// <summary>
        /// Set by the tutorial hook. It stops auto-close from starting, makes BackPressed ignore
        /// input and lets Close finish even mid-animation; Close clears it when it completes.
        /// </summary>
        private bool _tutorialAutoClose;
        private float _autoCloseTimer;
        /// <summary>
        /// Seconds before auto-close fires: 1 normally, 1.8 in fast mode.
        /// </summary>
        private float _autoCloseTime;


        public void Awake() {
            _cardTilter = GetComponentInChildren<CardTilter>(true);
        }

        public void Start() {
            // The dialog starts hidden and ShowRoutine activates it; passing true also reaches
            // inactive children, so every font styler is updated.
            gameObject.SetActive(false);
            List<LLFontStyler> fontStylers = new List<LLFontStyler>();
            GetComponentsInChildren(true, fontStylers);

            foreach (LLFontStyler styler in fontStylers) {
                styler.UpdateStyle();
            }
        }

        private void Init(Card card, MoveInfoConfig layout, KnownCardCountsLookup knownCards, int sourcePlayerIdx) {
            _currentCard = card;

            foreach (var anim in _animations) {
                anim.SetActive(false);
            }

            // For example, a type whose value is 3 enables _animations[3] and leaves every other
            // entry off.
            var animId = (int) _currentCard.Data.Type;

            _animations[animId].SetActive(true);

            _cardImage.sprite = _currentCard.Data.BigCardBackground;
            _cardSmallImage.sprite = card.Data.SmallImage;
            _cardNumber.sprite = card.Data.NumberImage;
            OnLanguageChanged();

            _infoPanel.Init(card, layout, sourcePlayerIdx, true);
            _starIndicator.SetCard(card.Data, knownCards, false);
        }


        public IEnumerator ShowRoutine(LLLocalisationService localisation, GameState gameState, GameController gameController, int sourcePlayerIdx, Card card, MoveInfoConfig layout, RectTransform startTarget, PlayerDiscardHUD playerDiscardHUD, KnownCardCountsLookup knownCards, int currentPlayerIdx, bool skipAnims) {
            _localisation = localisation;
            _backButtonManager.Push(BackPressed);
            _currentGameType = gameState.Config.GameType;
            _skipAnims = skipAnims;
            // The info panel is given currentPlayerIdx, while sourcePlayerIdx is used below for
            // the local-player check and the discard pile.
            Init(card, layout, knownCards, currentPlayerIdx);

            _complete = false;
            gameObject.SetActive(true);

            _cardTransform.position = startTarget.position;
            _cardTransform.eulerAngles = startTarget.eulerAngles;

            // Makes the card start at the start target's size: a 100×140 target and a 400×560 card
            // give 0.25 on both axes, with z forced to 1.
            Vector3 scale = startTarget.rect.size / _cardTransform.rect.size;
            scale = new Vector3(scale.x, scale.y, 1f);
            _cardTransform.localScale = scale;

            _fadeBG.alpha = 0f;
            _cardFullContainer.alpha = 0f;
            _closeBtn.alpha = 0f;

            animRoutine = null;

            _autoCloseEnabled = true;

            bool isLocalPlayer = gameController.IsLocalHuman(sourcePlayerIdx);
            // When the layout hides moves by the local human, nothing is shown and _complete is
            // set at once, so the routine goes straight to AnimateOut.
            if (!layout.showForLocalPlayer && isLocalPlayer) {
                _complete = true;
            } else {
                yield return AnimateIn(isLocalPlayer);
                // Fast mode adds a 0.3 s pause after the fly-in and lengthens the auto-close delay
                // to 1.8 s.
                if (LoveLetterGlobalSettings.FastModeInEffect) {
                    yield return new WaitForSeconds(0.3f);
                    _autoCloseTime = 1.8f;
                } else {
                    _autoCloseTime = 1f;
                }
                // AnimateMoveInfo receives true when animations are skipped or fast mode is on.
                animRoutine = _infoPanel.AnimateMoveInfo(skipAnims || LoveLetterGlobalSettings.FastModeInEffect);
                yield return animRoutine;
                animRoutine = null;

                // A tutorial hold, or any StopAutoClose during the panel animation, leaves the
                // dialog open until Close or back is pressed.
                if (!_tutorialAutoClose && _autoCloseEnabled) {
                    StartAutoClose();
                }
            }

            // Polls each frame until Close or BackPressed sets _complete.
            while (!_complete) {
                yield return null;
            }

            StopAutoClose();

            // The source player's current discard count is passed as the slot index the card flies
            // to.
            yield return AnimateOut(playerDiscardHUD, gameState.Players[sourcePlayerIdx].DiscardPile.Count, layout.instantDiscard);
        }

        public void StopCloseAndCycleItems() {
            // Auto-close is stopped only while still enabled, so the close-button fade is not
            // started again.
            if (_autoCloseEnabled) StopAutoClose();

            _infoPanel.CycleDataItems();
        }

        void Update() {
            if (_autoClose) {
                _autoCloseTimer += Time.deltaTime;
                // If _preventClosing is set, Close does nothing and this fires again every frame
                // until closing is allowed; otherwise Close clears _autoClose through
                // StopAutoClose.
                if (_autoCloseTimer >= _autoCloseTime) {
                    Close();
                }
            }
        }

        public void TutorialStopAutoClose() {
            // Unity cannot start a coroutine on an inactive object, so the event is raised only
            // while the dialog is visible.
            if(gameObject.activeInHierarchy) {
                StartCoroutine(GameEventController.TriggerEvent(new ToggleCardEvent(_currentCard.CardId, true)));
            }
            _tutorialAutoClose = true;
            StopAutoClose();
        }

        public void TutorialCloseDialog() {
            Close();
        }

        public void StopAutoClose() {
            _autoClose = false;
            _autoCloseEnabled = false;
            // Stopping auto-close always reveals the close button with a 0.2 s fade.
            _closeBtn.DOFade(1f, 0.2f);
        }

        public void StartAutoClose() {
            _autoClose = true;
            _autoCloseTimer = 0f;
            // Skipping animations starts the timer at 80% of the delay: for example, a 1 s delay
            // leaves 0.2 s.
            if(_skipAnims) {
                _autoCloseTimer = _autoCloseTime * 0.8f;
            }
        }

        private void BackPressed() {
            // Back is ignored while a tutorial holds the dialog; otherwise it completes without
            // raising the ToggleCardEvent that Close sends.
            if (_tutorialAutoClose) {
                return;
            }

            StopAutoClose();

            animRoutine.RunRoutineImmediate();
            _complete = true;
        }

        public void Close() {
            if (!_preventClosing) {
                StopAutoClose();

                animRoutine.RunRoutineImmediate();

                StartCoroutine(GameEventController.TriggerEvent(new ToggleCardEvent(_currentCard.CardId, false)));

                // The field still holds the routine until ShowRoutine resumes and clears it, so a
                // Close during the panel animation completes only under a tutorial hold.
                bool textAnimComplete = animRoutine == null;

                // Ugly but need to check if we're autoclosing after a tutorial message's text wrapped up.
                if (textAnimComplete || _tutorialAutoClose) {
                    _complete = true;
                    _tutorialAutoClose = false;
                }
            }
        }

        private IEnumerator AnimateIn(bool localPlayer) {
            _fadeBG.alpha = 0f;

            // Tilt is off while the card flies in and is turned back on in AnimateOut.
            _cardTilter.enabled = false;
            // Durations are 0.3 s for a local player and 0.9 s otherwise, cut to 0.06 s or 0.18 s
            // when skipping animations.
            float duration = localPlayer ? 0.3f : 0.9f;
            if(_skipAnims) {
                duration *= 0.2f;
            }
            Tweener moveTween = _cardTransform.DOLocalMove(Vector3.zero, duration)
                    .EnableFastMode()
                    .SetEase(Ease.OutSine)
                .SetFrameRatePriority(_fpsService, FrameRatePriority.High);

            _cardTransform.DOScale(Vector3.one, duration)
                .EnableFastMode()
                .SetEase(Ease.OutSine);

            _fadeBG.DOFade(1f, duration);

            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CardFlip, 0);

            if (!localPlayer) {
                _cardFront.gameObject.SetActive(false);
                _cardBack.gameObject.SetActive(true);

                _cardFullContainer.alpha = 1f;

                // A non-local card starts turned 180° on Y, showing its back. The first 40% turn
                // brings it edge-on at 270°, where the faces swap, and it then rotates to zero
                // over half the duration.
                _cardTransform.eulerAngles = new Vector3(0f, 180f, 0f);

                _cardTransform.DOBlendableLocalRotateBy(new Vector3(0f, 90f, 0f), duration * 0.4f, RotateMode.Fast)
                    .EnableFastMode()
                    .OnComplete(() => {
                        _sfx.PlayEffect(LLSFXRepo.GetCharSound(_currentCard.Data.Type), 0);
                        _cardFront.gameObject.SetActive(true);
                        _cardBack.gameObject.SetActive(false);

                        _cardTransform.DOLocalRotate(Vector3.zero, duration * 0.5f)
                            .EnableFastMode()
                            .SetEase(Ease.OutSine);

                        var animId = (int) _currentCard.Data.Type;

                        _animations[animId].GetComponent<AutoPlayBones>().StartAnimation();
                    });
            } else {
                // The local player's own card shows its front at once, and its content fades in
                // over 60% of the duration.
                _cardFront.gameObject.SetActive(true);
                _cardBack.gameObject.SetActive(false);

                _cardFullContainer.DOFade(1f, duration * 0.6f);

                _cardTransform.DORotate(Vector3.zero, duration)
                    .EnableFastMode()
                    .SetEase(Ease.OutSine);

                var animId = (int) _currentCard.Data.Type;

                _animations[animId].GetComponent<AutoPlayBones>().StartAnimation();
            }

            // Only the move tween is awaited; the scale, fade and rotation tweens run alongside
            // it.
            yield return moveTween.WaitForCompletion();
        }


        private IEnumerator AnimateOut(PlayerDiscardHUD playerDiscardHUD, int targetCardIdx, bool instantDiscard = false) {
            // Removes the BackPressed pushed in ShowRoutine, so back no longer targets this
            // dialog.
            _backButtonManager.Pop(BackPressed, false);

            var animId = (int) _currentCard.Data.Type;
            _animations[animId].GetComponent<AutoPlayBones>().StopAnimation();

            _cardTilter.enabled = true;
            // 0.3 s for an instant discard and 0.4 s otherwise, each cut to a fifth when skipping
            // animations.
            float duration = instantDiscard ? 0.3f : 0.4f;
            if(_skipAnims) {
                duration *= 0.2f;
            }
            RectTransform parentContainerTransform = playerDiscardHUD.GetCardParentContainer();
            // The end scale is the discard card size times its container's scale, divided by this
            // card's size; the target position keeps the card's own z.
            Vector2 scaledTargetSize = playerDiscardHUD.GetCardSize() * parentContainerTransform.localScale;
            Vector3 targetScale = scaledTargetSize / _cardTransform.rect.size;
            targetScale = new Vector3(targetScale.x, targetScale.y, 1f);
            Vector3 targetPos = playerDiscardHUD.GetCardWorldPosition(targetCardIdx);
            targetPos = new Vector3(targetPos.x, targetPos.y, _cardTransform.position.z);

            if (instantDiscard) {
                // An instant discard shrinks the card to nothing over a fixed 0.3 s and jumps it
                // to the slot; the scale tween below then grows it to the slot size.
                yield return _cardTransform.DOScale(Vector3.zero, 0.3f)
                    .EnableFastMode()
                    .WaitForCompletion();
                _cardTransform.position = targetPos;
            } else {
                _cardTransform.DOMove(targetPos, duration)
                    .EnableFastMode()
                    .SetEase(Ease.OutSine)
                    .SetFrameRatePriority(_fpsService, FrameRatePriority.High);
            }


            _cardTransform.DOScale(targetScale, duration)
                .EnableFastMode()
                .SetEase(Ease.OutSine);

            _fadeBG.DOFade(0f, duration)
                .EnableFastMode();

            _cardFullContainer.DOFade(0f, duration * 0.7f)
                .EnableFastMode();

            // Dust and the placement sound fire 70% of the way through, and the remaining 30% is
            // waited out before the card's own effect.
            yield return new WaitForSeconds(duration * 0.7f);

            UIUtils.PlayParticle(playerDiscardHUD.dustParticle, playerDiscardHUD.transform, targetPos, true);

            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CardPlaced, 0);
            yield return new WaitForSeconds(duration * 0.3f);

            if (_currentCard.Data.PlayedEffect != null && !_currentCard.Darken) {
                MoveInfoEffectEntryConfig effectConfig = _infoPanel.GetMoveInfoEffectConfig();
                // A King whose move effect is Discard gets no played effect; any other card plays
                // its effect when it has one and is not darkened.
                if (_currentCard.Data.Type != CardData.eType.King || effectConfig == null || effectConfig.effect != Game.CoreLogic.Cards.eEffect.Discard) {
                    ParticleSystem particleSystem = UIUtils.PlayParticle(_currentCard.Data.PlayedEffect, playerDiscardHUD.transform, targetPos, true);
                    // Standalone and tablet builds enlarge the effect by the card's desktop
                    // scalar.
                    if (LoveLetterGlobalSettings.Platform.isStandalone || LoveLetterGlobalSettings.Platform.isTablet) {
                        particleSystem.transform.localScale *= _currentCard.Data.PlayedEffectDesktopScalar;
                    }

                    if (_currentCard.Data.PlayEffectSound) {
                        _sfx.PlayEffect(_currentCard.Data.EffectSFX, 0);
                    }
                }
            }

            yield return new WaitForFrames(3);
            // Deactivating the object ends the dialog, and ShowRoutine returns once this routine
            // does.
            gameObject.SetActive(false);
        }

        public void PreventCardClosing(bool prevent) {
            // While true, Close does nothing, including when the auto-close timer calls it.
            _preventClosing = prevent;
        }

        public void HighlightMoveInfoContainer() {
            _infoPanel.HighlightMoveInfoContainer();
        }

        public void StopHighlightMoveInfoContainer() {
            _infoPanel.StopHighlightMoveInfoContainer();
        }

        public void HighlightMoveInfoSegment(int index) {
            _infoPanel.HighlightMoveInfoSegment(index);
        }

        public void StopHighlightMoveInfoSegment(int index) {
            _infoPanel.StopHighlightMoveInfoSegment(index);
        }

        private void OnApplicationFocus(bool hasFocus) {
            if (hasFocus == false) {
                // In the tutorial, losing focus stops auto-close so the card waits for the player;
                // standalone builds skip this when the pause_when_out_of_focus preference is
                // stored as 0.
                if (_autoCloseEnabled && _currentGameType == GameConfig.eGameType.Tutorial) {
                    if (CalmeFenGlobalSettings.platformInfo.isStandalone &&
                        PlayerPrefs.HasKey("pause_when_out_of_focus") &&
                        PlayerPrefs.GetInt("pause_when_out_of_focus") == 0) {
                        return;
                    }
                    StopAutoClose();
                }
            }
        }

        public void OnLanguageChanged() {
            // There is nothing to relabel before the first card is set.
            if (_currentCard == null)
                return;

            _cardNameLabel.text = _localisation.GetText("card_name_" + _currentCard.Data.CardName);
        }
    }
}
