/*
 * Lifts a container when the on-screen keyboard would cover the focused input field, and moves it
 * back once no input is focused. Each frame, Update finds the focused input among those collected
 * in Awake. RepositionContainer then compares the keyboard's top with the input's bottom in screen
 * pixels and tweens the container up by the gap plus padding. On standalone platforms the
 * component disables itself in Awake.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Shared.Scripts.UI {
    public class KeyboardViewAligner : MonoBehaviour {
        [SerializeField]
        private RectTransform _container;
		
        /// <summary>
        /// Taken from this object's own transform in Awake, not from the container's. It is where
        /// the container rests and the point every lift is measured from.
        /// </summary>
        private Vector3 _originPos;

        private InputField[] _inputs;
        
        private InputField _selectedInput;
		private const float KbdPadding = 250f;
		/// <summary>
		/// The last lift applied, in screen pixels. A value of 0 means the container is at rest,
		/// and a new lift equal to this one skips the tween.
		/// </summary>
		private float _targetDiff = 0;

        public void Awake() {
            if (CalmeFenGlobalSettings.platformInfo.isStandalone) {
                enabled = false;
                return;
            }
            _originPos = transform.position;
            _inputs = GetComponentsInChildren<InputField>(true);
        }

        void Update() {
            if (_inputs == null) {
                return;
            }
            _selectedInput = _inputs.FirstOrDefault(input => input.isFocused);
            RepositionContainer();
        }

		void RepositionContainer() {

			var keyboardTop = GetKeyboardPosY();

			if (_selectedInput == null) {
				// Nothing focused: return once to the position stored in Awake; the next focus
				// lifts again from there.
				if (_container.position != _originPos && _targetDiff != 0) {
					_targetDiff = 0;
					_container.DOKill();
					_container.DOMove(_originPos, 0.2f);
				}
				return;
			}
			
			Vector3[] corners = new Vector3[4];
			((RectTransform)_selectedInput.transform).GetWorldCorners(corners);
			// The input's bottom as it sits with the container at its origin, which the lift is
			// added to.
			float inputMinY = Camera.main.WorldToScreenPoint(corners[0] - _container.position + _originPos).y;
			
			var diff = keyboardTop - inputMinY;
			
			// Only a gap of more than 10 pixels lifts the container, and a smaller gap never
			// lowers it. For example, a keyboard top at 600 and an input bottom at 400 give 200,
			// plus 250 padding, so the container rises 450 pixels above its origin.
			if (diff > 10f) {
				diff += KbdPadding;
				if (Mathf.Approximately(diff, _targetDiff)) {
					return;
				}
				_targetDiff = diff;
				var targetPos = Camera.main.WorldToScreenPoint(_originPos) + new Vector3(0, _targetDiff);
                var worldPos = Camera.main.ScreenToWorldPoint(targetPos);
                _container.DOKill();
                _container.DOMove(worldPos, 0.2f);
            }
        }

        float GetKeyboardPosY() {
			if (Application.platform == RuntimePlatform.Android) {
				using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				using (AndroidJavaObject player = activity.Get<AndroidJavaObject>("mUnityPlayer"))
				using (AndroidJavaObject view = player.Call<AndroidJavaObject>("getView")) {
					using (AndroidJavaObject r = new AndroidJavaObject("android.graphics.Rect")) {
						view.Call("getWindowVisibleDisplayFrame", r);
						// On Android the keyboard's height is taken as the screen height minus the
						// height of the visible window frame.
						return Screen.height - r.Call<int>("height");
					}
				}
			}
			return TouchScreenKeyboard.area.height;
		}
    }
}
