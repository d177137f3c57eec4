/*
 * Shows a card's details as pages the player cycles through: an optional move-info page made of
 * pooled entry widgets, its description text, and the localised card description. Init must run
 * first. It stores the card and move config, fills the description, builds the entries, then
 * collects the pages into _dataItems and shows the first. AnimateMoveInfo later pops the entries
 * in and plays any result animations. The highlight methods pulse single entries, the container or
 * the description until their matching stop call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game.CoreLogic;
using Game.CoreLogic.Cards;
using Game.UI.Events;
using Game.Localisation;
using LoveLetter.Scenes;
using LoveLetter.Scripts.Audio;
using Shared.Scripts.UI;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.UI
{
    public class LLCardInfoPanel : MonoBehaviour, ILanguageChangedListener
    {
        [Inject] private DiContainer _diContainer;
        [Inject] private LLLocalisationService _localisation;
        [Inject] private LLSFXService _sfx;

        [Header("Core Elements")]
        [SerializeField, Required] private RectTransform _moveInfoContainer;
        [SerializeField, Required] private TextMeshProUGUI _moveInfoDescription;
        [SerializeField, Required] private PipDisplay _pipDisplay;

        [Header("Optional")]
        [SerializeField] private TextMeshProUGUI _cardDescription;


        /// <summary>
        /// Null when the card has no move info; AnimateMoveInfo then does nothing and the move-info
        /// pages are left out of _dataItems.
        /// </summary>
        private MoveInfoConfig _moveInfoConfig;
        private Card _currentCard;

        /// <summary>
        /// Index into _dataItems of the page now shown; ShowDataItem reads it as the outgoing page
        /// before overwriting it.
        /// </summary>
        private int _currDataIdx;
        /// <summary>
        /// Pages in display order: the move-info container and its description when a config is
        /// given, then the card description, so it holds either one or three items.
        /// </summary>
        private readonly List<CanvasGroup> _dataItems = new List<CanvasGroup>();
        /// <summary>
        /// Filled by InitMoveInfo; Init replaces the list so GetMoveInfoEffectConfig never searches
        /// entries left from an earlier card.
        /// </summary>
        private List<MoveInfoEntry> _moveInfoEntries = new List<MoveInfoEntry>();

        /// <summary>
        /// Order matters: InitMoveInfo activates the container, and SetupDataItems then hides it
        /// again so that only page 0 ends up visible.
        /// </summary>
        public void Init(Card card, MoveInfoConfig moveConfig, int currentPlayerIdx, bool startHidden = true)
        {
            _moveInfoConfig = moveConfig;
            _currentCard = card;
            _moveInfoEntries = new List<MoveInfoEntry>();
            OnLanguageChanged();
            InitMoveInfo(moveConfig, startHidden, currentPlayerIdx);
            SetupDataItems(moveConfig, card);
        }

        /// <summary>
        /// Takes one pooled MoveInfoEntry per config entry from the container's children, reusing
        /// existing ones. When startHidden is set the entries start transparent so AnimateMoveInfo
        /// can reveal them later.
        /// </summary>
        private void InitMoveInfo(MoveInfoConfig moveInfoConfig, bool startHidden, int currentPlayerIdx)
        {
            if (moveInfoConfig == null)
            {
                _moveInfoContainer.gameObject.SetActive(false);
                return;
            }

            _moveInfoContainer.gameObject.SetActive(true);

            for (int i = 0; i < moveInfoConfig.entries.Length; i++)
            {
                var entry = UIUtils.GetPooledListEntry<MoveInfoEntry>(_moveInfoContainer, i, _diContainer);
                entry.Init(moveInfoConfig.entries[i], startHidden, currentPlayerIdx);
                entry.GetComponent<CanvasGroup>().alpha = startHidden ? 0 : 1;
                _moveInfoEntries.Add(entry);
            }

            //disable unused entry GOs
            for (int idx = 3; idx > moveInfoConfig.entries.Length; idx--)
            {
                if (_moveInfoContainer.childCount < idx)
                    continue;

                UIUtils.GetPooledListEntry<MoveInfoEntry>(_moveInfoContainer, idx - 1, _diContainer).gameObject.SetActive(false);
            }

            _moveInfoDescription.text = moveInfoConfig.moveDescription;
        }

        /// <summary>
        /// Reveals entries one at a time by scaling them up from zero. With skipAnims the tweens
        /// still play, but the coroutine does not wait on them, so every entry starts growing in
        /// the same frame.
        /// </summary>
        public IEnumerator AnimateMoveInfo(bool skipAnims)
        {
            if(_moveInfoConfig == null){
                yield break;
            }
            
            var activeEntries = new MoveInfoEntry[_moveInfoConfig.entries.Length];
            for (int i = 0; i < _moveInfoConfig.entries.Length; i++)
            {
                var entryObj = UIUtils.GetPooledListEntry<MoveInfoEntry>(_moveInfoContainer, i, _diContainer);
                activeEntries[i] = entryObj;
                entryObj.GetComponent<CanvasGroup>().alpha = 1;
                entryObj.transform.localScale = Vector3.zero;
                var tween = entryObj.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).OnStart(() => entryObj.gameObject.SetActive(true));
                // The sound is picked by offsetting from MoveInfoEntryShown1, so entry 1 plays the
                // next enum value; this relies on those sound values being consecutive.
                _sfx.PlayEffect((LLSFXRepo.EventSoundEffect)((int)LLSFXRepo.EventSoundEffect.MoveInfoEntryShown1 + i));

                if (!skipAnims)
                {
                    yield return tween.WaitForCompletion();
                    yield return new WaitForSeconds(0.2f);
                }
            }

            // Result animations start only after every entry has appeared, and the one-second hold
            // is added only if at least one entry had a result to show.
            var hasResult = false;
            foreach (var entry in activeEntries)
            {
                if (entry.Config.result == eEffectResult.None)
                    continue;

                hasResult = true;
                entry.AnimateResult();
            }

            if (hasResult && !skipAnims)
            {
                yield return new WaitForSeconds(1.0f);
            }

        }

        /// <summary>
        /// Both move-info elements are hidden here and ShowDataItem re-enables the chosen page, so
        /// page 0 is the move-info container when a config exists and the card description
        /// otherwise.
        /// </summary>
        private void SetupDataItems(MoveInfoConfig moveInfoConfig, Card card)
        {
            _moveInfoContainer.gameObject.SetActive(false);
            _moveInfoDescription.gameObject.SetActive(false);

            _dataItems.Clear();

            if (moveInfoConfig != null)
            {
                _dataItems.Add(_moveInfoContainer.GetComponent<CanvasGroup>());
                _dataItems.Add(_moveInfoDescription.GetComponent<CanvasGroup>());
            }

            _dataItems.Add(_cardDescription.GetComponent<CanvasGroup>());

            // Pips are shown only when there is more than one page to cycle through.
            if (_dataItems.Count > 1)
            {
                _pipDisplay.Init(_dataItems.Count);
                _pipDisplay.gameObject.SetActive(true);
            }
            else
            {
                _pipDisplay.gameObject.SetActive(false);
            }

            _currDataIdx = 0;
            ShowDataItem(0, false);
        }

        /// <summary>
        /// The cycle event is raised even when there is no other page to switch to.
        /// </summary>
        public void CycleDataItems()
        {
            StartCoroutine(GameEventController.TriggerEvent(new MoveDescriptionCycledEvent()));

            // Wraps back to the first page: with three pages, page 2 goes to 0. With a single page
            // the new index equals the current one and nothing changes.
            var newIdx = _currDataIdx + 1;
            if (newIdx >= _dataItems.Count)
            {
                newIdx = 0;
            }

            if (newIdx == _currDataIdx)
                return;

            ShowDataItem(newIdx);
        }

        /// <summary>
        /// Crossfades from the page at _currDataIdx to idx. The old page is kept active while it
        /// fades out, and the new page waits the same duration before fading in, so the two fades
        /// run back to back.
        /// </summary>
        private void ShowDataItem(int idx, bool animate = true)
        {
            var duration = 0.2f;
            // Every page except idx is deactivated first; the outgoing page is reactivated just
            // below when it needs to fade out.
            for (int i = 0; i < _dataItems.Count; i++)
            {
                _dataItems[i].gameObject.SetActive(i == idx);
            }

            var entry = _dataItems[idx];
            var currItem = _dataItems[_currDataIdx];

            if (animate)
            {
                currItem.gameObject.SetActive(true);
                currItem.DOFade(0, duration).OnComplete(() =>
                {
                    currItem.gameObject.SetActive(false);
                });

                entry.alpha = 0;
                entry.DOFade(1, duration).SetDelay(duration);
            }
            else
            {
                entry.alpha = 1;
            }

            _currDataIdx = idx;
            if (_dataItems.Count > 1)
            {
                _pipDisplay.SetPage(_currDataIdx);
            }
        }

        /// <summary>
        /// Pulses the entry at index with an endless yoyo scale until StopHighlightMoveInfoSegment
        /// is called. GetComponentsInChildren without arguments returns only active entries, so
        /// index counts visible entries; indices past the end are ignored.
        /// </summary>
        public void HighlightMoveInfoSegment(int index)
        {
            var moveInfoEntries = _moveInfoContainer.GetComponentsInChildren<MoveInfoEntry>();
            if (index > moveInfoEntries.Length -1)
                return;
            
            moveInfoEntries[index].transform.DOScale(1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
        }

        public void StopHighlightMoveInfoSegment(int index)
        {            
            var moveInfoEntries = _moveInfoContainer.GetComponentsInChildren<MoveInfoEntry>();
            if (index > moveInfoEntries.Length -1)
                return;

            // DOKill stops the endless pulse on this transform before the scale eases back to 1.
            moveInfoEntries[index].transform.DOKill();
            moveInfoEntries[index].transform.DOScale(1, 0.1f);
        }

        public void HighlightMoveInfoContainer(){
            _moveInfoContainer.transform.DOScale(1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
        }
        public void StopHighlightMoveInfoContainer(){
            _moveInfoContainer.transform.DOKill();
            _moveInfoContainer.transform.DOScale(1, 0.1f);
        }

        public void HighlightDescription()
        {
            _cardDescription.transform.DOScale(1.05f, 0.5f).SetLoops(-1, LoopType.Yoyo);
        }

        public void StopDescriptionHighlight(){
            _cardDescription.transform.DOKill();
            _cardDescription.transform.DOScale(1, 0.1f);
        }

        public void OnLanguageChanged()
        {
            // Skipped before Init has supplied a card, or when the panel has no description text.
            if (_cardDescription == null || _currentCard == null)
                return;

            _cardDescription.text = _localisation.GetText(_currentCard.Data.CardDescription);
        }

        /// <summary>
        /// Returns the effect config of the first entry, in entry order, that has one, or null if
        /// none do.
        /// </summary>
        public MoveInfoEffectEntryConfig GetMoveInfoEffectConfig()
        {
            MoveInfoEffectEntryConfig targetConfig = null;
            foreach (var entry in _moveInfoEntries)
            {
                if (entry.GetEffectConfig() != null)
                {
                    targetConfig = entry.GetEffectConfig();
                    break;
                }
            }
            return targetConfig;
        }
    }
}
