using System;
using RentaBex.CrossPromo.Plugin.Manager;
using RentaBex.CrossPromo.Plugin.View;
using TMPro;
using TorsaNix.RestApi;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RentaBex.CrossPromo.Plugin.UI
{
    /// <summary>
    /// One product on the more-games grid. Tapping it opens the game details, or the store page
    /// when the product has no details to show.
    /// </summary>
    public class TileContainer : MonoBehaviour, IPointerClickHandler
    {
        [Serializable]
        public class UITile
        {
            public RawImage Image;
            public TextMeshProUGUI Name;
        }

        public UITile uiTile;

        private AnalyticsManager _analytics;
        private ShowcaseProduct _product;

        public ShowcaseProduct Product {
            get { return _product; }
        }

        /// <summary>
        /// Places the tile at grid cell (gridX, gridY), spanning the product's tile size in cells,
        /// and loads its picture. Returns the area taken, in pixels from the content's top left
        /// corner, y downwards.
        /// </summary>
        public Rect Init(AnalyticsManager analytics, ShowcaseProduct product, int gridX, int gridY, int tileWidth, int tileHeight, int spacingX, int spacingY)
        {
            _analytics = analytics;
            _product = product;
            gameObject.name = "Tile " + product.Id;
            gameObject.SetActive(true);

            var area = new Rect(
                gridX * (tileWidth + spacingX),
                gridY * (tileHeight + spacingY),
                product.Tile.Width * tileWidth + (product.Tile.Width - 1) * spacingX,
                product.Tile.Height * tileHeight + (product.Tile.Height - 1) * spacingY);

            // Anchored at the content's top left, so y goes down as rows are added.
            var rectTransform = (RectTransform)transform;
            rectTransform.anchorMin = new Vector2(0f, 1f);
            rectTransform.anchorMax = new Vector2(0f, 1f);
            rectTransform.pivot = new Vector2(0f, 1f);
            rectTransform.anchoredPosition = new Vector2(area.x, -area.y);
            rectTransform.sizeDelta = new Vector2(area.width, area.height);
            rectTransform.localScale = Vector3.one;

            uiTile.Name.text = product.Name;
            StartCoroutine(CrossPromoCacheManager.LoadImage(product.Tile.Image, uiTile.Image, null));
            return area;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnTileClicked();
        }

        public void OnTileClicked()
        {
            if (_product == null) {
                return;
            }
            if (!string.IsNullOrEmpty(_product.Description)) {
                GetComponentInParent<CrossPromoView>().ShowGameDetailsPopup(_product, "click_tile");
            } else {
                _analytics.NavigateOnScreen("click_store", _product);
                Application.OpenURL(_product.StoreUrl);
            }
        }
    }
}
