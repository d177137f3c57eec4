/*
 * A sample card game. Each card sends a CardTapped message up its hierarchy with its id when
 * pressed. The scene root, which gathers the cards in Go, hides the first card with that id.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Shared.Scripts;
using Game.CoreLogic;

// just a sample game
namespace LoverLetter.Scenes
{
	public class LLSimpleGameRoot : SceneRoot, IGameMessageHandler
	{
    SimpleGameCard[] cards;

		#region SceneRoot
			protected override void Go()
			{
        cards = GetComponentsInChildren<SimpleGameCard>();
			}
		#endregion

		#region IGameMessage
			public bool HandleMessage(IGameMessage msg)
      {
        // Every message is reported as handled, whether or not it is a CardTapped.
        var cardTap = msg as CardTapped;
        while (cardTap != null)
        {
          cards.First(e => e.myId == cardTap.cardID).gameObject.SetActive(false);

          return true;
        }
        return true;
      }
    #endregion
	}
}

public class CardTapped : IGameMessage
{
  public int cardID;
}

public class SimpleGameCard : MonoBehaviour, IPointerDownHandler
{
  public int myId;

  public void OnPointerDown(PointerEventData eventData)
  {
    GameMessage.SendMsgUp(gameObject, new CardTapped{cardID = myId});
  }
}
