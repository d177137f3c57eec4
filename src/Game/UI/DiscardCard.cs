/*
 * Shows one discarded card: its small image, a localised name, a star indicator, and an optional
 * darkened tint. SetCard must be called before the label can be filled; OnLanguageChanged is
 * called both from SetCard and when the language changes, and does nothing until a card is set.
 * Flip plays a two-stage turn from back to front, and a click reports the card to parent objects
 * unless viewing discards is disabled.
 */
using DG.Tweening;
using Game.CoreLogic;
using Game.Data;
using Game.Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Shared.Scripts;
using Shared.Scripts.UI;
using LoveLetter.Scenes;
using Game.UI.Gameplay;

namespace Game.UI
{
    public class DiscardCard :   MonoBehaviour, IPointerClickHandler, ILanguageChangedListener
    {
        [ SerializeField ]
        private RectTransform _cardTransform;

        [ SerializeField ]
        private RectTransform _cardFront;

        [ SerializeField ]
        private RectTransform _cardBack;

        [ SerializeField ]
        private TextMeshProUGUI _cardNameLabel;

        [ SerializeField ]
        private UnityEngine.UI.Image _cardImage;

        [ SerializeField ]
        public StarIndicator Stars;

        [ SerializeField ]
        public RectTransform _parentContainer;

        [ Inject ]
        private LLLocalisationService _localisation;

        public MoveInfoConfig discardInfoConfig;
        public bool DisableDiscardView;

        public Card card { get; private set; }

        public void Awake()
        {
            // The back face is hidden so the card starts face up; Flip is what reveals it.
            _cardBack.gameObject.SetActive( false );
        }

        public void SetCard( Card card, MoveInfoConfig discardInfoConfig, KnownCardCountsLookup known, bool fromLocalHuman )
        {
            this.card = card;
            this.discardInfoConfig = discardInfoConfig;
            
            _cardImage.sprite = card.Data.SmallImage;
            OnLanguageChanged();
            // Stars get the hide flag set whenever the card did not come from the local human
            // player.
            Stars.SetCard( card.Data, known, !fromLocalHuman );

            if( card.Darken )
            {
                // Multiplies each colour channel by 0.6 (white becomes 0.6 grey); the
                // three-argument Color constructor resets alpha to 1.
                _cardImage.color = new Color(
                    _cardImage.color.r * 0.6f,
                    _cardImage.color.g * 0.6f,
                    _cardImage.color.b * 0.6f
                );
            }
        }

        public void Flip( float duration )
        {
            _cardFront.gameObject.SetActive( false );
            _cardBack.gameObject.SetActive( true );

            // Starting at Y 180 and rotating by 90 makes the card edge-on at 270, where the faces
            // swap unseen; with duration 1 the two stages take 0.4s and 0.5s, 0.9s in total.
            _cardTransform.eulerAngles = new Vector3(
                _cardTransform.eulerAngles.x,
                180f,
                _cardTransform.eulerAngles.z
            );
            _cardTransform.DOBlendableLocalRotateBy( new Vector3( 0f, 90f, 0f ), duration * 0.4f, RotateMode.Fast )
                .OnComplete( () =>
                {
                    _cardFront.gameObject.SetActive( true );
                    _cardBack.gameObject.SetActive( false );
                    _cardTransform.DOLocalRotate( Vector3.zero, duration * 0.5f ).SetEase( Ease.OutSine );
                } );
        }

        public void OnPointerClick( PointerEventData eventData )
        {
            if( !DisableDiscardView )
            {
                // The message travels upward to whichever parent handles DiscardCardPressed.
                GameMessage.SendMsgUp( gameObject, new DiscardCardPressed( card ) );
            }
        }

        public RectTransform GetParentContainer()
        {
            return _parentContainer;
        }

        // Needs to wait till things are initialized
        public void OnLanguageChanged()
        {
            if( card == null )
            {
                return;
            }

            // The localisation key is built as "card_name_" followed by the card's CardName.
            _cardNameLabel.text = _localisation.GetText( "card_name_" + card.Data.CardName );
        }
    }
    
}
