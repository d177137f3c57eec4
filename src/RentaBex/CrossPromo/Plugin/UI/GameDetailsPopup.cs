/*
 * Fills a details popup from one ShowcaseProduct and handles its buttons. Show must run before any
 * button handler, since the handlers read the product it stores, and showing another product
 * rebuilds the award icons. Back hands the product to the previous popup through the cross-promo
 * view when there is one; otherwise it closes with the reason passed to Close.
 */
using System;
using System.Collections.Generic;
using RentaBex.CrossPromo.Plugin.Manager;
using TMPro;
using TorsaNix.RestApi;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.CrossPromo.Plugin.UI
{
    /// <summary>
    /// One product: its picture, name, description and awards, and a button to its store page.
    /// Back returns to the list it was opened from; opened from the banner, back closes it.
    /// </summary>
    public class GameDetailsPopup : CrossPromoPopup
    {
        [Serializable]
        public class UIGameDetailsPopup
        {
            public RawImage Picture;
            public TextMeshProUGUI Name;
            public TextMeshProUGUI Description;
            public RectTransform Awards;
            public Button StoreButton;
        }

        [Header("User Interface (\"GameDetailsPopup\")")]
        public UIGameDetailsPopup uiGameDetailsPopup;

        public AwardContainer AwardPrefab;

        private ShowcaseProduct _product;
        private readonly List<AwardContainer> _awards = new List<AwardContainer>();

        public void Show(ShowcaseProduct product)
        {
            // Kept for the store and back handlers.
            _product = product;
            base.Show();

            uiGameDetailsPopup.Name.text = product.Name;
            uiGameDetailsPopup.Description.text = product.Description;
            // A product with no store URL gets a disabled store button.
            uiGameDetailsPopup.StoreButton.interactable = !string.IsNullOrEmpty(product.StoreUrl);
            StartCoroutine(CrossPromoCacheManager.LoadImage(product.BannerImage, uiGameDetailsPopup.Picture, null));

            // Destroys the awards from an earlier Show first. product.Awards is a count: 3 gives
            // three prefab copies, and 0 or less gives none.
            _awards.ForEach(a => Destroy(a.gameObject));
            _awards.Clear();
            for (int i = 0; i < product.Awards; ++i) {
                var award = Instantiate(AwardPrefab, uiGameDetailsPopup.Awards);
                award.Init();
                _awards.Add(award);
            }

            // The sections of the page (Container) are told which popup they belong to.
            foreach (var section in GetComponentsInChildren<Container>(true)) {
                section.Init(this);
            }
        }

        public void OnStoreButtonClicked()
        {
            // The click is logged before the store page opens.
            _analytics.NavigateOnScreen("click_store", _product);
            Application.OpenURL(_product.StoreUrl);
        }

        public void OnBackButtonClicked()
        {
            if (_crossPromoView.ExistPreviousPopup()) {
                Hide();
                // Passes the product back, so the previous popup receives the product that was
                // shown here.
                _crossPromoView.ShowPreviousPopup(_product);
            } else {
                Close("click_back");
            }
        }

        public void OnCloseButtonClicked()
        {
            Close("click_close");
        }
    }
}
