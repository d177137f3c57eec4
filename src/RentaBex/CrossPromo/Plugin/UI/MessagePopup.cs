using RentaBex.Common.Plugin.UI;
using RentaBex.Common.Plugin.Utils;
using RentaBex.CrossPromo.Plugin.View;

namespace RentaBex.CrossPromo.Plugin.UI
{
    /// <summary>
    /// A message over the cross-promo popups, e.g. when the catalogue can't be reached. Its OK
    /// button closes it through the view, which also fades the background out.
    /// </summary>
    public class MessagePopup : Popup
    {
        public string TitleText = "Oops!";

        private CrossPromoView _crossPromoView;

        private void Awake()
        {
            _crossPromoView = GetComponentInParent<CrossPromoView>();
        }

        public void Show(string message)
        {
            Show(TitleText, message);
        }

        /// <summary>
        /// The action name is only logged: the message is not a screen of its own for analytics.
        /// </summary>
        public void Close(string navigationActionName)
        {
            if (!string.IsNullOrEmpty(navigationActionName)) {
                AsmoLogger.Info("crosspromo.message", "Closed by " + navigationActionName);
            }
            Hide();
        }

        public void OnOkButtonClicked()
        {
            _crossPromoView.HideMessagePopup();
        }
    }
}
