namespace LoveLetter.Scenes
{
	using DG.Tweening;
	using UnityEngine;
	using Game.CoreLogic;
	using Game.UI;
	using Scripts.Audio;
	using Zenject;
	using Game.Scenes;
	using UnityEngine.UI;
	using Shared.Scripts.Services;

	/// <summary>
	/// Root for the Guard Select dialog.
	/// </summary>
	public class LLGuardSelectDialogDesktopRoot : LLGuardSelectDialogRoot
	{
		/// <summary>
		/// Executed by the EventTrigger component when the mouse enters the card transform's bounds.
		/// Zooms the card conditionally.
		/// </summary>
		/// <param name="cardRectTransform">The card being moused over.</param>
		public void OnPointerEnter(RectTransform cardRectTransform)
		{
			Button button = cardRectTransform.gameObject.GetComponent<Button>();
			
			// Only interactable cards zoom, so a disabled guess never looks selectable.
			if(button.interactable)
			{
				// Moved last among its siblings so the enlarged card draws over its neighbours.
				cardRectTransform.SetAsLastSibling();		
				cardRectTransform.DOScale(1.2f, 0.2f).SetEase(Ease.OutSine);
			}
		}
		
		/// <summary>
		/// Executed by the EventTrigger component when the mouse exits the card transform's bounds.
		/// Returns the card to its origin scale.
		/// </summary>
		/// <param name="cardRectTransform">The card in question.</param>
		public void OnPointerExit(RectTransform cardRectTransform)
		{
			// Shrinks back even for cards that never zoomed; this is harmless because the target
			// scale is 1.
			cardRectTransform.DOScale(1.0f, 0.2f).SetEase(Ease.OutSine);
		}
	}
}
