/*
 * Unity popup that shows a title and message, optionally over a blocker, and keeps a callback that
 * ActionOnClick runs. Each Show overload builds on the simpler one, which activates the blocker
 * and object and clears the old callback. Only then are the text and new callback set. Hide
 * deactivates both.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.Common.Plugin.UI
{
    public class Popup : MonoBehaviour
    {
        [Header("User Interface (\"Popup\")")]
        public UI ui;
        
        private Action _actionOnClick;
        
        [Serializable]
        public class UI
        {
            public Text Title;
            public Text Message;
            public Button[] Buttons;
            public Button CloseButton;
            public Transform Blocker;
        }

        public virtual void Show()
        {
            // Cleared first, so a popup reopened without a callback does not rerun the previous
            // one.
            _actionOnClick = null;
            
            if (ui.Blocker != null)
                ui.Blocker.gameObject.SetActive(true);

            if (gameObject != null)
                gameObject.SetActive(true);
        }

        public virtual void Show(string title, string message)
        {
            Show();
            
            ui.Title.text = title;
            ui.Message.text = message;
        }

        public virtual void Show(string title, string message, Action actionOnClick)
        {
            Show(title, message);

            // Set after the call above, because the base Show clears it.
            _actionOnClick = actionOnClick;
        }

        public virtual void Hide()
        {
            if (ui.Blocker != null)
                ui.Blocker.gameObject.SetActive(false);
            
            gameObject.SetActive(false);
        }

        public void ActionOnClick()
        {
            // Does nothing when no callback was given. The callback is not cleared after it runs,
            // so repeated clicks invoke it again.
            _actionOnClick?.Invoke();
        }
    }
}
