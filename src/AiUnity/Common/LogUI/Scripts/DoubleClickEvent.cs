/*
 * Component that handles pointer clicks on its object and carries a UnityEvent that can be wired
 * in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace AiUnity.Common.LogUI.Scripts
{
	public class DoubleClickEvent : MonoBehaviour, IPointerClickHandler
	{
		public UnityEvent doubleClickEvent;
		
		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.clickCount > 1)
			{
			}
		}
	}
}
