/*
 * Full-screen overlay that shows enlarged info entries for one or more cards and closes by button,
 * back key, message or drag. ShowCard starts ShowCardsRoutine, which fills a pooled list of
 * LLCardInfoEntry, sizes and scrolls the view to the focussed card, and fires a card-toggle event.
 * It then fades in and waits until Close sets _complete while _preventClose is off. Close fires
 * the matching toggle-off event. The routine then fades and hides the entries, instantly if the
 * close came from a drag. Tutorial-style hooks can block closing or dragging and highlight parts
 * of the first active entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game.CoreLogic;
using Game.Localisation;
using Game.UI;
using Game.UI.Events;
using NLog;
using Shared.Scripts;
using Shared.Scripts.UI;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using LoveLetter.Scripts.Audio;

namespace LoveLetter.Scenes {
	/// <summary>
	/// Empty marker message; HandleMessage closes the overlay when it receives one.
	/// </summary>
	public class CloseCardInfo : IGameMessage {

	}

	public class CardInfoDragStart : IGameMessage {
		public GameObject Source;
		public PointerEventData Data;

		public CardInfoDragStart ( GameObject source, PointerEventData data ) {
			Source = source;
			Data = data;
		}
	}
	public class LLCardInfoDialogRoot : SceneRoot, IGameMessageHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {
		[Inject] private BackButtonManager _backButtonManager;
		[Inject] private DiContainer _diContainer;
		[Inject] private LLSFXService _sfx;

		[Header("Elements")]
		[SerializeField] private CanvasGroup _fadeBG;
		[SerializeField] private ScrollRect _cardScrollView;

		/// <summary>
		/// Set by PreventCardClosing; while true, Close does nothing and the show routine keeps
		/// waiting.
		/// </summary>
		private bool _preventClose = false;
		private bool _preventDrag = false;
		/// <summary>
		/// Set only when a drag hands the card back to the board, making the entries hide with zero
		/// duration.
		/// </summary>
		private bool _instantClose = false;

		public bool isShown { get; private set; }
		private Card _focussedCard;
		private LLCardInfoEntry[] _cardEntries;
		private bool _complete;

		/// <summary>
		/// Recomputed at each drag start as fewer than two active entries. If the content has no
		/// children it is not recomputed and keeps its last value.
		/// </summary>
		private bool _allowDrag;

		public void Start () {
			_fadeBG.alpha = 0;
			gameObject.SetActive(false);

			var fontStylers = new List<LLFontStyler>();
			// Passing true includes inactive children, so every styler under the overlay is
			// updated even though the object was just deactivated.
			GetComponentsInChildren(true, fontStylers);
			foreach (LLFontStyler styler in fontStylers) {
				styler.UpdateStyle();
			}
		}

		public void ShowCard (List<CardInfoConfig> cardConfigs, Card focussedCard, KnownCardCountsLookup knownCards, int currentPlayerIdx) {
			gameObject.SetActive(true);
			StartCoroutine(ShowCardsRoutine(cardConfigs, focussedCard, knownCards, currentPlayerIdx));
		}

		public IEnumerator ShowCardsRoutine(List<CardInfoConfig> cardConfigs, Card focussedCard, KnownCardCountsLookup knownCards, int currentPlayerIdx) {
			_fadeBG.blocksRaycasts = true;
			_focussedCard = focussedCard;

			_backButtonManager.Push(Close);

			gameObject.SetActive(true);
			_instantClose = false;
			isShown = true;
			_complete = false;
			gameObject.SetActive(true);


			// Builds one pooled entry per config under the scroll content, reactivates each
			// entry's parent and initialises it with the card, the known card counts and the
			// current player.
			_cardEntries = _cardScrollView.content.InitPooledList<LLCardInfoEntry>(cardConfigs.Count, _diContainer, (cardEntry, idx) => {
				cardEntry.transform.parent.gameObject.SetActive(true);
				cardEntry.Init(cardConfigs[idx], knownCards, currentPlayerIdx);
			});

			LayoutRebuilder.ForceRebuildLayoutImmediate(_cardScrollView.transform as RectTransform);
			// One frame passes after the forced rebuild before the content width is read.
			// Scrolling is enabled only when the content is wider than the canvas-scaled screen.
			yield return null;
			_cardScrollView.enabled = _cardScrollView.content.sizeDelta.x > UIUtils.GetScaledScreenWidth(GetComponentInChildren<Canvas>());

			if (cardConfigs.Count > 1) {

				// The index is a float so the division below is fractional. With 3 cards and focus
				// on index 2, the position is 2 / 2 = 1 (far right); focus on index 1 gives 0.5.
				float focussedCardIdx = cardConfigs.FindIndex(cardConfig => cardConfig.card == _focussedCard);
				_cardScrollView.horizontalNormalizedPosition = focussedCardIdx / (cardConfigs.Count - 1);
			} else {
				_cardScrollView.horizontalNormalizedPosition = 0;
			}
			yield return null;
			// The viewport image takes raycasts only when there are several cards to scroll
			// between.
			_cardScrollView.viewport.GetComponent<Image>().raycastTarget = (cardConfigs.Count > 1);

			StartCoroutine(GameEventController.TriggerEvent(new ToggleCardEvent(_focussedCard.CardId, true)));

			foreach (LLCardInfoEntry entry in _cardEntries) {
				entry.Show();
			}

			float inDuration = .4f;
			_fadeBG.DOFade(1, inDuration);
			_sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CardDeal);
			// Waits 0.32 s, 80% of the fade-in, before a close can be acted on.
			yield return new WaitForSeconds(inDuration * .8f);

			// If a close was requested and prevention is switched on before this loop sees it, the
			// request is dropped, and another Close is needed once prevention is lifted.
			while (!_complete || _preventClose) {
				if (_complete) {
					_complete = false;
				}
				yield return null;
			}
			_cardScrollView.enabled = false;

			float outDuration = .3f;
			_fadeBG.DOFade(0, outDuration);

			foreach (LLCardInfoEntry entry in _cardEntries) {
				if (_instantClose) {
					entry.Hide(0f, true);
				} else {
					entry.Hide(outDuration, false);
				}
			}

			// The 0.3 s outro is split into 0.24 s, then the placed sound, then 0.06 s.
			yield return new WaitForSeconds(outDuration * .8f);
			_sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CardPlaced);
			yield return new WaitForSeconds(outDuration * .2f);

			// We need to wait a few frames so that the local player's cards are highlighted and un-highlighted.
			yield return new WaitForFrames(3);

			gameObject.SetActive(false);
			isShown = false;
		}

		public void Close () {
			// Ignores repeat calls once closing has started and any call while closing is
			// prevented, so the back button pop and the toggle-off event happen once per showing.
			if (_complete || _preventClose) return;

			_backButtonManager.Pop(Close, false);
			StartCoroutine(GameEventController.TriggerEvent(new ToggleCardEvent(_focussedCard.CardId, false)));
			_complete = true;
		}

		/// <summary>
		/// Returns true only for CloseCardInfo, marking it handled; every other message is left for
		/// other handlers.
		/// </summary>
		public bool HandleMessage ( IGameMessage msg ) {
			if (msg is CloseCardInfo) {
				Close();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Dragging is allowed only when fewer than two entries are active, that is, a single card
		/// is shown. The drag is then handed to that card's own on-board transform.
		/// </summary>
		public void OnBeginDrag(PointerEventData eventData) {
			if (_cardScrollView.content.childCount >= 1) {
				int activeChildCount = 0;
				for (int i = 0; i < _cardScrollView.content.childCount; i++) {
					if (_cardScrollView.content.GetChild(i).gameObject.activeInHierarchy) {
						activeChildCount++;
					}
				}
				_allowDrag = activeChildCount < 2;
			}

			if (!_allowDrag || _preventDrag) return;

			PlayerCard playerCard = _cardEntries[0].GetConfig().targetCardTransform.gameObject.GetComponent<PlayerCard>();
			if (playerCard == null) return;
			if (!playerCard.IsCardEnabled()) return;

			// Stops the background from catching raycasts so targets behind the overlay can
			// receive them during the drag.
			_fadeBG.blocksRaycasts = false;

			Vector3 worldPoint;
			RectTransformUtility.ScreenPointToWorldPointInRectangle (_cardEntries[0].GetConfig().targetCardTransform, eventData.position, eventData.enterEventCamera, out worldPoint);
			_cardEntries[0].GetConfig().targetCardTransform.position = worldPoint;
			_cardEntries[0].GetConfig().targetCardTransform.SetAsLastSibling();

			// Redirecting pointerDrag makes later drag and end-drag events go to the card, not to
			// this overlay, which is why OnDrag and OnEndDrag here stay empty.
			eventData.pointerDrag = _cardEntries[0].GetConfig().targetCardTransform.gameObject;
			ExecuteEvents.Execute (_cardEntries[0].GetConfig().targetCardTransform.gameObject, eventData, ExecuteEvents.beginDragHandler);  

			// Must be set before Close so the show routine hides the entries at once instead of
			// animating them over the card being dragged.
			_instantClose = true;
			Close();
		}

		public void OnDrag(PointerEventData eventData) {
			
		}

		public void OnEndDrag(PointerEventData eventData) {
			
		}

		/// <summary>
		/// Each highlight method acts on the first active entry under the content and does nothing
		/// when there is none.
		/// </summary>
		public void HighlightCardNumber () {
			if (_cardScrollView.content.GetComponentsInChildren<LLCardInfoEntry>().Length == 0) return;
			LLCardInfoEntry entry = _cardScrollView.content.GetComponentsInChildren<LLCardInfoEntry>()[0];
			entry.HighlightCardNumber();
		}

		public void StopHighlightCardNumber () {
			if (_cardScrollView.content.GetComponentsInChildren<LLCardInfoEntry>().Length == 0) return;
			LLCardInfoEntry entry = _cardScrollView.content.GetComponentsInChildren<LLCardInfoEntry>()[0];
			entry.StopHighlightCardNumber();
		}

		public void HighlightCardDescription () {
			if (_cardScrollView.content.GetComponentsInChildren<LLCardInfoEntry>().Length == 0) return;
			LLCardInfoEntry entry = _cardScrollView.content.GetComponentsInChildren<LLCardInfoEntry>()[0];
			entry.HighlightDescription();
		}

		public void StopHighlightCardDescription () {
			if (_cardScrollView.content.GetComponentsInChildren<LLCardInfoEntry>().Length == 0) return;
			LLCardInfoEntry entry = _cardScrollView.content.GetComponentsInChildren<LLCardInfoEntry>()[0];
			entry.StopHighlightDescription();
		}

		public void HighlightStars() {
			if (_cardScrollView.content.GetComponentsInChildren<LLCardInfoEntry>().Length == 0) return;
			LLCardInfoEntry entry = _cardScrollView.content.GetComponentsInChildren<LLCardInfoEntry>()[0];
			entry.HighlightStars();
		}

		public void StopHighlightStars () {
			if (_cardScrollView.content.GetComponentsInChildren<LLCardInfoEntry>().Length == 0) return;
			LLCardInfoEntry entry = _cardScrollView.content.GetComponentsInChildren<LLCardInfoEntry>()[0];
			entry.StopHighlightStars();
		}

		public void PreventCardClosing (bool prevent) {
			_preventClose = prevent;
		}

		public void TogglePreventCardDragging (bool toggle) {
			_preventDrag = toggle;
		}
	}

	public class CardInfoConfig {
		public Card card;
		public RectTransform targetCardTransform;

		public RectTransform ParentContainer;

		public MoveInfoConfig moveInfoConfig;

		public CardInfoConfig ( Card card, RectTransform targetCardTransform, RectTransform parentContainer, MoveInfoConfig moveInfoConfig = null ) {
			this.card = card;
			this.targetCardTransform = targetCardTransform;
			ParentContainer = parentContainer;
			this.moveInfoConfig = moveInfoConfig;
		}
	}
}
