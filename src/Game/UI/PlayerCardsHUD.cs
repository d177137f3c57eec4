/*
 * Shows up to two card slots for a player and hands out slot transforms for other UI to use.
 */
using System;
using Game.CoreLogic;
using Shared.Scripts;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.UI
{
	public class PlayerCardsHUD : MonoBehaviour
	{
		[SerializeField] private RectTransform _parentContainer;
		[SerializeField] private RectTransform[] _cards = new RectTransform[2];
		
		public void UpdateDisplay(int numCards)
		{
			// With one card, the slot already showing stays visible: from both shown, slot 0 hides
			// and slot 1 remains, since slot 1's check sees slot 0's new state.
			_cards[0].gameObject.SetActive(numCards > 1 || (numCards == 1 && !_cards[1].gameObject.activeInHierarchy));
			_cards[1].gameObject.SetActive(numCards > 1 || (numCards == 1 && !_cards[0].gameObject.activeInHierarchy));
		}
		
		private RectTransform GetCard(int cardIdx)
		{
			cardIdx = Mathf.Clamp(cardIdx, 0, 1);
			return _cards[cardIdx];
		}

		public RectTransform GetRandomCard()
		{
			// The random value rounds to slot 0 or 1.
			int cardIdx = Mathf.RoundToInt(UnityEngine.Random.value);
			return GetCard(cardIdx);
		}

		public RectTransform GetFirstEmptyCard()
		{
			for (int i = 0; i < _cards.Length; ++i)
			{
				if (_cards[i].gameObject.activeInHierarchy) continue;
				return _cards[i];
			}
			// When no slot is empty, the last one is returned; GetLastCard falls back to the
			// first.
			return _cards[_cards.Length - 1];
		}
		
		public RectTransform GetLastCard()
		{
			for (int i = _cards.Length - 1; i >= 0; --i)
			{
				if (!_cards[i].gameObject.activeInHierarchy) continue;
				return _cards[i];
			}
			return _cards[0];
		}

		public RectTransform GetParentContainer()
		{
			return _parentContainer;
		}
	}
	
	public class DiscardCardPressed : IGameMessage
	{
		public readonly Card pressedCard;

		public DiscardCardPressed(Card card)
		{
			this.pressedCard = card;
		}
	}
}
