/*
 * Scrollable grid of game tiles for the cross-promo view, filled from products that the cache
 * manager loads for the current tag filter. Show, the four filter toggles and device orientation
 * changes all lead to Refresh, which turns on a spinner and requests products. Its success
 * callback hands the products to a packing layout that puts each tile in the first free grid block
 * from the top-left and grows the content height to fit. OnEnable snapshots the service settings
 * and subscribes to orientation changes, and OnDisable unsubscribes. A failed load shows a message
 * and closes the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using RentaBex.CrossPromo.Plugin.Domain;
using RentaBex.CrossPromo.Plugin.Domain.Data;
using RentaBex.CrossPromo.Plugin.Utils;
using TorsaNix.RestApi;
using Zenject;
using Shared.Nordadex;

namespace RentaBex.CrossPromo.Plugin.UI
{
    /// <summary>
    /// Manage the only MoreGames UI
    /// </summary>
    public class MoreGamesPopup : CrossPromoPopup
    {
        /// <summary>
        /// Injected service, read only in OnEnable to build the cache state.
        /// </summary>
        [Inject]
        NordadexService _nordadexService;
        [Serializable]
        public class UIMoreGamesPopup
        {
            public TextMeshProUGUI HeaderText;

            public RectTransform Content;

            public TabToggleTMP TabToggleNew;

            public RectTransform RectTransform;

            public GameObject spinner;
        }

        [Header("User Interface (\"MoreGamesPopup\")")]
        public UIMoreGamesPopup uiMoreGamesPopup;

        public TileContainer TilePrefab;

        public bool ActiveTabletMode = true;
        public int SpacingX = 10;
        public int SpacingY = 10;
        public int TileWidth = 200;
        public int TileHeight = 200;

        private List<TileContainer> _tilesUI = new List<TileContainer>();
        /// <summary>
        /// Null until a filter toggle picks a tag. It is passed unchanged to LoadMoreGames.
        /// </summary>
        private GameProductTag? _currentFilter;

        /// <summary>
        /// State used for cache manager
        /// </summary>
        private Manager.CrossPromoCacheManager.OnlineState _cacheState;

        protected virtual void OnEnable() {
            // The scaler is looked up again in OnDisable rather than stored, so the unsubscribe
            // only matches if the popup is still under the same scaler.
            var scaler = GetComponentInParent<DeviceScaler>();

            if (scaler != null) {
                scaler.DeviceOrientationChangedEvent += Refresh;
            }
            // Snapshot of the service settings taken at enable time and passed to every
            // LoadMoreGames call.
            _cacheState = new Manager.CrossPromoCacheManager.OnlineState() {
                Channel = _nordadexService.Channel,
                Language = _nordadexService.Language,
                NetworkParameters = _nordadexService.NetworkParameters,
                OAuthGate = _nordadexService.OAuthGate
            };
        }

        protected virtual void OnDisable() {
            var scaler = GetComponentInParent<DeviceScaler>();

            if (scaler != null) {
                scaler.DeviceOrientationChangedEvent -= Refresh;
            }
        }

        public override void Show() {
            base.Show();
            // The New tab is switched on only while no filter has been chosen. Later shows keep
            // the last filter.
            if (_currentFilter == null && uiMoreGamesPopup.TabToggleNew != null) {
                uiMoreGamesPopup.TabToggleNew.isOn = true;
            }
            Refresh();
        }

        protected virtual void Refresh() {
            // No request is made while the popup is inactive, even when an orientation change
            // calls this.
            if (gameObject.activeInHierarchy) {
                uiMoreGamesPopup.spinner.SetActive(true);

                Manager.CrossPromoCacheManager.LoadMoreGames(
                    _currentFilter,
                    (products) => {
                        uiMoreGamesPopup.spinner.SetActive(false);
                        _OnReceiveGroupProduct(products);
                    },
                    () => {
                        // A failure that arrives after the popup was hidden neither shows the
                        // message nor closes.
                        if (gameObject.activeInHierarchy) {
                            _crossPromoView.ShowMessagePopup("Unable to show more Games... Please check your internet connection or try again later");
                            Close("Error Happened");
                        }
                    },
                    _cacheState
                    );
            }
        }

        /// <summary>
        /// Refresh skin values like Header fontsize
        /// </summary>
        public void RefreshSkin(CrossPromoSkin skin) {
            uiMoreGamesPopup.HeaderText.fontSize = skin.PopupHeaderText.FontSize;
        }

        /// <summary>
        /// My Callback when receiving list of ShowcaseProduct from cache manager
        /// </summary>
        protected void _OnReceiveGroupProduct(ShowcaseProduct[] products) {
            // Products that arrive after the popup was hidden are dropped without layout.
            if (gameObject.activeInHierarchy) {
                ShowGroupOfProducts(products);
            }
        }

        /// <summary>
        /// Show group of ShowcaseProducts
        /// </summary>
        private void ShowGroupOfProducts(ShowcaseProduct[] products) {
            // Scroll position and height are reset here; the height is grown again below for each
            // placed tile.
            uiMoreGamesPopup.Content.localPosition = Vector3.zero;
            uiMoreGamesPopup.Content.sizeDelta = new Vector2(0, 0);

            // Emptying the list means the reuse search below only sees tiles added during this
            // call.
            _tilesUI.ForEach(t => Destroy(t.gameObject));
            _tilesUI.Clear();

            // In tablet mode the column count comes from the view; otherwise it is fixed at three.
            int nbColumns = ActiveTabletMode ? _crossPromoView.NbColumns : 3;

            // The content width is shared among the columns after the gaps. For 640 wide, 3
            // columns and spacing 10, (640 − 20) / 3 truncates to 206. Tiles are square.
            TileWidth = (int)((uiMoreGamesPopup.Content.rect.width - (nbColumns - 1) * SpacingX) / nbColumns);
            TileHeight = TileWidth;

            int width = nbColumns;
            int height = 100; // big enough for a scroll
            // Cells already taken by placed tiles. The 100 rows bound how far down a tile can be
            // placed.
            bool[,] occupied = new bool[width, height];

            foreach (var product in products) {
                bool found = false;
                int gridX = 0;
                int gridY = 0;

                // Row-major scan: the first top-left cell where the whole Width × Height block is
                // free wins, and the found flag stops both loops.
                for (int pos_y = 0; pos_y < height && found == false; ++pos_y) {
                    for (int pos_x = 0; pos_x < width && found == false; ++pos_x) {
                        bool free = true;
                        for (int w = 0; w < product.Tile.Width && free == true; ++w) {
                            for (int h = 0; h < product.Tile.Height && free == true; ++h) {
                                // A block may not run past the last column or row. A 2-wide tile
                                // in 3 columns can start at column 0 or 1 but not 2.
                                if (pos_x + w > width - 1 || pos_y + h > height - 1 || occupied[pos_x + w, pos_y + h] == true) {
                                    free = false;
                                }
                            }
                        }
                        if (free == true) {
                            found = true;
                            gridX = pos_x;
                            gridY = pos_y;
                        }
                    }
                }
                // A product that fits nowhere, such as one wider than the column count, gets no
                // tile.
                if (found == true) {
                    for (int w = 0; w < product.Tile.Width; ++w) {
                        for (int h = 0; h < product.Tile.Height; ++h) {
                            occupied[gridX + w, gridY + h] = true;
                        }
                    }
                    // An inactive tile already in the list is reused before a new one is
                    // instantiated.
                    var ui_tile = _tilesUI.Find(t => t.gameObject.activeSelf == false);

                    if (ui_tile == null) {
                        ui_tile = Instantiate(TilePrefab);
                        ui_tile.transform.SetParent(uiMoreGamesPopup.Content);
                        _tilesUI.Add(ui_tile);
                    }

                    // The returned area is used only to extend the content height.
                    var area = ui_tile.Init(_analytics, product, gridX, gridY, TileWidth, TileHeight, SpacingX, SpacingY);

                    // Height only grows, to the lowest tile bottom plus a 10-unit margin. A tile
                    // at y 420 with height 206 makes it 636.
                    uiMoreGamesPopup.Content.sizeDelta = new Vector2(0, Math.Max(area.y + area.height + 10, uiMoreGamesPopup.Content.sizeDelta.y));
                }
            }
        }

        public void ShowFeatured(bool isOn) {
            // A call with false, from a tab turning off, is ignored.
            if (isOn == false) {
                return;
            }

            // The screen event is logged only when the filter actually changes. Selecting the same
            // tab again just reloads.
            if (_currentFilter == null || _currentFilter != GameProductTag.featured) {
                _analytics.SetCurrentScreen(PopupName, "click_filter_featured");
                _currentFilter = GameProductTag.featured;
            }
            Refresh();
        }
        /// <summary>
        /// Same pattern as ShowFeatured, for the gamer tag.
        /// </summary>
        public void ShowGamer(bool isOn) {
            if (isOn == false) {
                return;
            }

            if (_currentFilter == null || _currentFilter != GameProductTag.gamer) {
                _analytics.SetCurrentScreen(PopupName, "click_filter_gamer");
                _currentFilter = GameProductTag.gamer;
            }
            Refresh();
        }
        /// <summary>
        /// Same pattern as ShowFeatured, for the family tag.
        /// </summary>
        public void ShowFamily(bool isOn) {
            if (isOn == false) {
                return;
            }

            if (_currentFilter == null || _currentFilter != GameProductTag.family) {
                _analytics.SetCurrentScreen(PopupName, "click_filter_family");
                _currentFilter = GameProductTag.family;
            }
            Refresh();
        }
        /// <summary>
        /// Same pattern as ShowFeatured, for the board tag.
        /// </summary>
        public void ShowBoard(bool isOn) {
            if (isOn == false) {
                return;
            }

            if (_currentFilter == null || _currentFilter != GameProductTag.board) {
                _analytics.SetCurrentScreen(PopupName, "click_filter_board");
                _currentFilter = GameProductTag.board;
            }
            Refresh();
        }

        public void OnCloseButtonClicked() {
            // Tiles are destroyed before closing, so a reopened popup shows no tiles until Refresh
            // lays them out again.
            foreach (TileContainer tile in _tilesUI) {
                Destroy(tile.gameObject);
            }
            _tilesUI.Clear();
            Close("click_close");
        }
    }
}
