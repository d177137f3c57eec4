/*
 * Toggles a pressed flag on each click of the Button on the same object and shows pressedSprite as
 * the Image override while pressed. It sends Pressed or Released up the hierarchy to
 * IButtonStateChange handlers. Start caches both components, then forces the pressed state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace AiUnity.Common.LogUI.Scripts
{
	public class ButtonStateManager : MonoBehaviour
	{
		public bool pressed;
		public Sprite pressedSprite;

		public Button Button { get; set; }
		
		private Image buttonImage;
	
		public void ToggleButtonState()
		{
			ToggleButtonState(!pressed);
		}
		
		public void ToggleButtonState(bool pressed)
		{
			this.pressed = pressed;
			buttonImage.overrideSprite = this.pressed ? pressedSprite : null;
			var state = this.pressed ? ButtonState.Pressed : ButtonState.Released;
			ExecuteEvents.ExecuteHierarchy<IButtonStateChange>(gameObject, null, (x,y) => x.ButtonStateChange(state));
		}

		void Start()
		{
			Button = GetComponent<Button>();
			Button.onClick.AddListener(ToggleButtonState);
			buttonImage = GetComponent<Image>();
			ToggleButtonState(true);
		}
	}
}
