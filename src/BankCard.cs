/*
 * Fills in a clickable card widget for a player's banked cards and offers the transforms other
 * animation code needs to fly cards into it. SetBankCard switches between a single-card and a
 * multi-card layout based on how many cards are banked, fades the hidden-card overlay in, and
 * copies bank sprites into the image slots. The Get methods choose between the single and multi
 * versions by checking which hidden-card object is active, so they should be called after
 * SetBankCard.
 */
using Game.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Shared.Scripts;
using DG.Tweening;
using Game.UI;

public class BankCard : MonoBehaviour, IPointerClickHandler
{
    [ SerializeField ]
    private GameObject _singleCardDisplayObj;

    [ SerializeField ]
    private GameObject _multiCardDisplayObj;

    [ SerializeField ]
    private GameObject _singleCardHiddenCardObj;

    [ SerializeField ]
    private GameObject _multiCardHiddenCardObj;

    [ SerializeField ]
    private Transform _singleHiddenCardTemplate;

    [ SerializeField ]
    private Transform _multiHiddenCardTemplate;

    [ SerializeField ]
    private Image[] _cardImages;

    public void SetBankCard( List<CardData> bankedCards )
    {
        // Zero or one card uses the single layout; hidden-card slots are included only for two or
        // three cards.
        bool isMultiCard = bankedCards.Count > 1;
        bool includesHiddenCard = isMultiCard && bankedCards.Count < 4;

        _singleCardDisplayObj.SetActive( !isMultiCard );
        _multiCardDisplayObj.SetActive( isMultiCard );

        _singleCardHiddenCardObj.SetActive( !isMultiCard );
        _singleCardHiddenCardObj.GetComponent<CanvasGroup>().DOFade( 1f, 0.3f );

        _multiCardHiddenCardObj.SetActive( isMultiCard );
        _multiCardHiddenCardObj.GetComponent<CanvasGroup>().DOFade( 1f, 0.3f );

        if( isMultiCard )
        {
            // With four or more cards the first card is skipped: for 4 cards, list entries 1..3
            // fill images 0..2, while for 2 cards entries 0..1 fill images 0..1.
            int srcCardArrayIdx = includesHiddenCard ? 0 : 1;
            for( int i = 0 ; srcCardArrayIdx < bankedCards.Count ; i++ )
            {
                _cardImages[ i ].sprite = bankedCards[ srcCardArrayIdx ].BankImage;
                srcCardArrayIdx++;
            }
        }
    }

    public Transform GetCardImageTransform( int index )
    {
        return _cardImages[ index ].transform;
    }

    public void OnPointerClick( PointerEventData eventData )
    {
        GameMessage.SendMsgUp( gameObject, new ViewBank() );
    }

    public Transform GetTemplateHiddenCardTransform()
    {
        // activeInHierarchy also depends on parents, so if the whole widget is inactive this
        // returns the multi template.
        return _singleCardHiddenCardObj.activeInHierarchy ? _singleHiddenCardTemplate : _multiHiddenCardTemplate;
    }

    public RectTransform GetHiddenCardRectTransform()
    {
        return _singleCardHiddenCardObj.activeInHierarchy
            ? _singleCardHiddenCardObj.transform as RectTransform
            : _multiCardHiddenCardObj.transform as RectTransform;
    }
}
