/*
 * Hand card view that reacts to hover, click and drag, sending card messages up the hierarchy for
 * other code to handle. Layout code sets a target position and rotation, and DOTween moves the
 * card towards them. During a drag, Update instead eases the card towards a pointer point that
 * each drag event recomputes. On release over a player HUD found by raycast, the card sends
 * UseCard and becomes Selected; otherwise it returns to None and tweens back to its targets. Idle
 * pulse and highlight share one tween field, so starting one cancels the other.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Game.Localisation;
using Game.UI.Gameplay;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using Game.CoreLogic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace Game.UI
{
	/// <summary>
	/// Base for the card messages; carries the card the event concerns.
	/// </summary>
	public class CardMessage : IGameMessage
	{
		public readonly Card Card;

		public CardMessage(Card card)
		{
			Card = card;
		}
	}

	/// <summary>
	/// Sent when a dragged card is released over a player HUD; TargetPlayerIdx is that HUD's
	/// PlayerIdx and SourceCard is the view that was dropped.
	/// </summary>
	public class UseCard : CardMessage
	{
		public readonly int TargetPlayerIdx;
		public readonly PlayerCard SourceCard;

		public UseCard(Card card, int targetPlayerIdx, PlayerCard sourceCard) : base(card)
		{
			TargetPlayerIdx = targetPlayerIdx;
			SourceCard = sourceCard;
		}
	}

	public class CardDragStart : CardMessage
	{
		public CardDragStart(Card card) : base(card) { }
	}

	public class CardDragEnd : CardMessage
	{
		public CardDragEnd(Card card) : base(card) { }
	}

	public class CardMouseOver : CardMessage
	{
		public CardMouseOver(Card card) : base(card) { }
	}

	public class CardMouseOverEnd : CardMessage
	{
		public CardMouseOverEnd(Card card) : base(card) { }
	}

	public class PlayerCard : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ILanguageChangedListener
	{
		/// <summary>
		/// None is at rest in the hand and DragFree follows the pointer. Selected is set after a
		/// drop has sent UseCard, unless handling that message reset the state.
		/// </summary>
		private enum State
		{
			None,
			DragFree,
			Selected
		}
		
		[Inject] private FrameRateService _fpsService;
		
		[SerializeField] private RectTransform _cardTransform;
		[SerializeField] private RectTransform _cardFront;
		[SerializeField] private RectTransform _cardBack;
		[SerializeField] private Image _cardImage;
		[SerializeField] private TextMeshProUGUI _cardNameLabel;
		[SerializeField] public StarIndicator Stars;
		[SerializeField] private RectTransform _parentContainer;

		private bool PositionTweenComplete()
		{
			return _positionTween == null || !_positionTween.IsPlaying();
		}
		
		private bool RotationTweenComplete()
		{
			return _rotationTween == null || !_rotationTween.IsPlaying();
		}

		/// <summary>
		/// Restarts both tweens from the current pose towards the stored targets.
		/// </summary>
		public void DoTweenTargets()
		{
			DoTweenTargetRot();
			DoTweenTargetPos();
		}

		public void KillTweenTargets()
		{
			_positionTween.Kill();
			_rotationTween.Kill();
		}

		LLLocalisationService _localisation;
		private bool _tutorialInteractOverride;
		private State _currentState;
		private DG.Tweening.Tween _positionTween;
		private DG.Tweening.Tween _rotationTween;
		private bool _enabled;
		private Vector3 _targetDragPos;
		private Camera _fallbackEventCam;
		private bool _isMouseOver;
		private DG.Tweening.Tween _mouseOverTween;
		
		// target vars
		private Vector3 _targetPosition;
		private Vector3 _targetRotation;
		public bool IsHighlighted { get; private set; }

		public bool IsBeingDragged()
		{
			return _currentState == State.DragFree;
		}

		private void DoTweenTargetRot()
		{
			_rotationTween.Kill();
			_rotationTween =
				transform.DOLocalRotate(GetTargetRotation(), CARD_TWEEN_DURATION).SetEase(Ease.OutSine)
					.SetFrameRatePriority(_fpsService, FrameRatePriority.High);
		}

		private void DoTweenTargetPos()
		{
			_positionTween.Kill();
			// Duration depends on the squared distance still to travel, paired with 500 squared as
			// the matching squared reference, so no square root is taken.
			var duration = UIUtils.CalcScaledDuration((transform.localPosition - GetTargetPosition()).sqrMagnitude, 0.2f, 0.6f, 500f * 500f);
			_positionTween = transform.DOLocalMove(GetTargetPosition(), duration).SetEase(Ease.OutSine)
					.SetFrameRatePriority(_fpsService, FrameRatePriority.High);
		}


		/// <summary>
		/// This only stops tweens and the idle pulse and raises frame-rate priority; the switch to
		/// DragFree waits for the first OnDrag.
		/// </summary>
		public void OnBeginDrag(PointerEventData eventData)
		{
			if (!_enabled || _tutorialInteractOverride) return;

			_currentState = State.None;
			KillTweenTargets();
			
			ToggleIdleHighlight(false);

			// Popped again in OnEndDrag, on both of its paths.
			_fpsService.PushObject(this, FrameRatePriority.High);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (!_enabled || _tutorialInteractOverride)
			{
				// A drag begun before the card was disabled still pops its priority and ends its hover.
				_fpsService.PopObject(this);
				if (_hoveredPlayer != null)
				{
					_hoveredPlayer.EndHoverOver();
					_hoveredPlayer = null;
				}
				return;
			}

			_fpsService.PopObject(this);

			gameObject.SendMsgUp(new CardDragEnd(_card));

			// The drag zoom is undone first; once scale is back at 1, the highlight or idle pulse
			// is restarted.
			transform.DOScale(1f, 0.3f).SetEase(Ease.OutSine).OnComplete(() =>
			{
				if (IsHighlighted)
				{
					HighlightCard();
				}
					  
				if (!PreventIdlePulse)
				{
					ToggleIdleHighlight(true);
				}
			});

			if (_hoveredPlayer != null)
			{
				// UseCard is sent before the state check, so if handling it puts the card back to
				// None, that state is kept.
				gameObject.SendMsgUp(new UseCard(_card, _hoveredPlayer.PlayerIdx, this));
				if (_currentState != State.None)
				{
					// hasn't been sent back to deck
					_currentState = State.Selected;
				}

				_hoveredPlayer.EndHoverOver();
				_hoveredPlayer = null;
			}
			else
			{
				// Dropped over no player, so the card returns to its hand targets.
				_currentState = State.None;
				DoTweenTargets();
			}
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (!_enabled || _tutorialInteractOverride) return;

			switch (_currentState)
			{
				case State.None:
					StartFreeDrag();
					break;
				case State.DragFree:
					DragFree(eventData);
					break;
				default:
					// A Selected state throws here; OnBeginDrag normally resets to None before
					// OnDrag runs.
					throw new ArgumentOutOfRangeException();
			}
		}

		public void SetEnabled(bool enabled)
		{
			_enabled = enabled;
			// Disabling drops any drag state and, if the card is hovered, ends the hover as
			// OnPointerExit would, except that the message carries a null card.
			if (!enabled)
			{
				_currentState = State.None;
				
				if (_isMouseOver)
				{
					gameObject.SendMsgUp(new CardMouseOverEnd(null));
					_isMouseOver = false;

					_mouseOverTween.Kill();
					if (_positionTween != null && !_positionTween.IsPlaying())
					{
						_cardTransform.DOKill();
					}

					transform.DOScale(1f, 0.15f).SetEase(Ease.OutSine).OnComplete(() =>
					{
						if (IsHighlighted)
						{
							HighlightCard();
						}
						
						if (!PreventIdlePulse)
						{
							ToggleIdleHighlight(true);
						}
					});

				}
				
			}
		}
		
		public bool IsCardEnabled()
		{
			return _enabled;
		}

		/// <summary>
		/// Returns the card to rest: it tweens back to its targets and restarts the idle pulse
		/// unless that is suppressed.
		/// </summary>
		public void ResetState()
		{
			_currentState = State.None;
			enabled = true;

			DoTweenTargets();
			
			if (!PreventIdlePulse)
			{
				ToggleIdleHighlight(true);
			}
		}

		private void StartFreeDrag()
		{
			_currentState = State.DragFree;
			// reset rotation
			transform.DORotate(Vector3.zero, .2f);
			
			// Starting from the current position keeps Update from pulling towards a stale point
			// before DragFree computes the first one.
			_targetDragPos = transform.position;
			gameObject.SendMsgUp(new CardDragStart(_card));
		}

		private const float CARD_ZOOM = 0.9f;
		private void DragFree(PointerEventData eventData)
		{
			// When the event has no enter camera, a camera found in the parents is cached and used
			// instead.
			var cam = eventData.enterEventCamera;
			if (cam == null)
			{
				if (_fallbackEventCam == null)
				{
					_fallbackEventCam = GetComponentInParent<Camera>();
				}

				cam = _fallbackEventCam;
			}

			// Rotation is zeroed while projecting, so the pointer maps onto the card's unrotated
			// plane, and is restored afterwards.
			var euler = transform.localEulerAngles;

			transform.localEulerAngles = Vector3.zero;
			
			RectTransformUtility.ScreenPointToWorldPointInRectangle(transform as RectTransform, eventData.position, cam,
						out var point);
			_targetDragPos = point;

			transform.localEulerAngles = euler;
			
			// Draws the dragged card above its sibling cards.
			transform.SetAsLastSibling();
			if (IsHighlighted)
			{
				_cardTransform.DOKill();
			}

			transform.DOScale(CARD_ZOOM, .3f).SetEase(Ease.OutSine);
			
			// Player HUDs are found by raycasting the current mouse position, not the drag event's
			// position.
			var pointer = new PointerEventData(EventSystem.current)
			{
					pointerId = -1,
					position = Input.mousePosition
			};
			
			var results = new List<RaycastResult>();
			EventSystem.current.RaycastAll(pointer, results);
			
			PlayerHUD overPlayer = null;
			// When several hits sit under a PlayerHUD, the last one in the list wins.
			foreach (var result in results)
			{
				var receiver = result.gameObject.GetComponentInParent<PlayerHUD>();
				if (receiver == null) continue;
				overPlayer = receiver;
			}

			// Hover calls fire only when the target changes, and the old HUD ends its hover before
			// the new one starts.
			if (overPlayer == _hoveredPlayer) return;
			
			if (_hoveredPlayer != null)
			{
				_hoveredPlayer.EndHoverOver();
			}

			if (overPlayer != null)
			{
				overPlayer.StartHoverOver(_card);
			}

			_hoveredPlayer = overPlayer;
		}

		private PlayerHUD _hoveredPlayer;

		public void OnPointerClick(PointerEventData eventData)
		{
			// Card info opens only while the card is at rest, not during or after a drag and drop.
			if (_currentState != State.None) return;
			gameObject.SendMsgUp(new ViewCardsInfo(_card, transform as RectTransform, _parentContainer));
		}

		/// <summary>
		/// Zooms the inner card to 1.15 over 0.15 s and brings it to the front; ignored while
		/// disabled or dragging.
		/// </summary>
		public void OnPointerEnter()
		{
			if (!_enabled || _currentState == State.DragFree) return;
			
			_mouseOverTween.Kill();
			_pulseTween.Kill();
			_isMouseOver = true;
			transform.SetAsLastSibling();
			if (IsHighlighted)
			{
				_cardTransform.DOKill();
			}
			
			ToggleIdleHighlight(false);
			_mouseOverTween = _cardTransform.DOScale(1.15f, 0.15f).SetEase(Ease.OutSine);
			gameObject.SendMsgUp(new CardMouseOver(_card));
		}

		public void OnPointerExit()
		{
			if (!_enabled || _currentState == State.DragFree) return;
			
			gameObject.SendMsgUp(new CardMouseOverEnd(_card));
			
			_isMouseOver = false;
			_mouseOverTween.Kill();
			if (_positionTween != null && !_positionTween.IsPlaying())
			{
				_cardTransform.DOKill();
			}

			// Once scale is back at 1, restores whichever of the highlight pulse and idle pulse
			// applies.
			transform.DOScale(1f, 0.15f).SetEase(Ease.OutSine).OnComplete(() =>
			{
				if (IsHighlighted)
				{
					HighlightCard();
				}
				
				if (!PreventIdlePulse)
				{
					ToggleIdleHighlight(true);
				}
			});
		}
		
		/// <summary>
		/// Tweens only when the target changes, so repeated layout calls with the same value leave
		/// a running tween alone.
		/// </summary>
		public void SetTargetPosition(Vector3 targetPosition)
		{
			var doTween = _targetPosition != targetPosition;
			_targetPosition = targetPosition;
			if (doTween)
			{
				DoTweenTargetPos();
			}
		}
		
		public Vector3 GetTargetPosition()
		{
			return _targetPosition;
		}

		/// <summary>
		/// The target is stored in the parent's local space.
		/// </summary>
		public Vector3 GetTargetPositionWorldSpace()
		{
			return transform.parent.TransformPoint(GetTargetPosition());
		}

		public void SetTargetRotation(Vector3 targetRotation)
		{
			var doTween = _targetRotation != targetRotation;
			
			_targetRotation = targetRotation;
			
			if (doTween)
			{
				DoTweenTargetRot();
			}
		}
		
		public Vector3 GetTargetRotation()
		{
			return _targetRotation;
		}

		/// <summary>
		/// Takes the placed position as the layout target; any tween this starts has zero distance
		/// to cover.
		/// </summary>
		private void Start()
		{
			SetTargetPosition(transform.localPosition);
			_enabled = true;
		}

		private void Update()
		{
			if (!IsBeingDragged()) return;
			// Each frame closes deltaTime × 18 of the gap, e.g. about 0.3 of the remaining
			// distance at 60 fps. Local z is then pinned to 0.
			transform.position += ((_targetDragPos - transform.position) * Time.deltaTime) * CARD_DRAG_SPEED;
			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
		}

		/// <summary>
		/// Starts back-up at 180°, turns 90° to edge-on over 40% of the duration, swaps faces, then
		/// turns another 90° to face front over 50%. With a duration of 1, the flip ends after 0.9
		/// s.
		/// </summary>
		public void Flip(float duration)
		{
			_cardFront.gameObject.SetActive(false);
			_cardBack.gameObject.SetActive(true);
			_cardTransform.eulerAngles = new Vector3(_cardTransform.eulerAngles.x, 180f, _cardTransform.eulerAngles.z);
			
			_cardTransform.DOBlendableRotateBy(new Vector3(0, 90f, 0), duration * 0.4f).OnComplete(() =>
			{
				_cardFront.gameObject.SetActive(true);
				_cardBack.gameObject.SetActive(false);
				
				_cardTransform.DOBlendableRotateBy(new Vector3(0, 90f, 0), duration * 0.5f).SetEase(Ease.OutSine);
			});
		}
		
		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}

		/// <summary>
		/// Localisation must be stored before OnLanguageChanged reads it; a dealt card skips its
		/// last star.
		/// </summary>
		public void SetCard(LLLocalisationService localisation, Card card, KnownCardCountsLookup known, bool fromDeal)
		{
			_localisation = localisation;
			_card = card;
			_cardImage.sprite = card.Data.SmallImage;
			
			OnLanguageChanged();
			
			Stars.SetCard(card.Data, known, freshlyDiscarded: false, skipLastStar: fromDeal);
		}

		public bool IsIdleHighlighting { get; private set; }

		/// <summary>
		/// While hovered nothing changes, so the hover zoom is not interrupted. Otherwise any pulse
		/// stops and scale snaps to 1, but a new pulse starts and IsIdleHighlighting updates only
		/// at rest.
		/// </summary>
		public void ToggleIdleHighlight(bool highlight)
		{
			if (_isMouseOver) return;
			
			_pulseTween.Kill();
			_cardTransform.localScale = Vector3.one;
			if (_currentState != State.None) return;
			
			if (highlight && !PreventIdlePulse)
			{
				// SetUpdate(true) keeps the pulse running regardless of time scale.
				_pulseTween = UIUtils.DOTweenPulse(_cardTransform, 1.05f).SetEase(Ease.OutQuad).SetUpdate(true);
			}
			else
			{
				_cardTransform.DOScale(Vector3.one, 0.1f);
			}
			
			IsIdleHighlighting = highlight;
		}
		
		public bool PreventIdlePulse;

		/// <summary>
		/// Loops forever, adding and removing 0.05 scale every 0.5 s. It reuses the idle pulse's
		/// tween field, replacing that pulse.
		/// </summary>
		public void HighlightCard()
		{
			_pulseTween.Kill();
			IsHighlighted = true;
			_pulseTween = _cardTransform.DOBlendableScaleBy(new Vector2(0.05f, 0.05f), 0.5f).SetLoops(-1, LoopType.Yoyo);
		}

		private const float CARD_TWEEN_DURATION = 0.3f;
		private const float CARD_DRAG_SPEED = 18f;
		public void StopHighlightCard()
		{
			IsHighlighted = false;
			_cardTransform.DOKill();
			// After every tween on the inner card is killed, scale blends back to 1 by the
			// remaining difference, e.g. 1.03 gives -0.03 over 0.1 s.
			var scaleBy = Vector3.one - _cardTransform.localScale;
			_cardTransform.DOBlendableScaleBy(scaleBy, 0.1f);
		}

		/// <summary>
		/// While set, the drag handlers ignore input, though a drag already begun still pops its
		/// priority when it ends.
		/// </summary>
		public void ToggleTutorialOverride(bool tutOverride)
		{
			_tutorialInteractOverride = tutOverride;
		}

		public void OnLanguageChanged()
		{
			// Before SetCard there is no card and nothing to translate.
			if (_card == null) return;
			
			_cardNameLabel.text = _localisation.GetText("card_name_" + _card.Data.CardName);
		}
		
		private Tween _pulseTween;
		private Card _card;
		public Card Card=>_card;
	}
}
