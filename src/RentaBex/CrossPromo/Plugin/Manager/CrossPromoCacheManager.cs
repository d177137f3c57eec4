using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;
using RentaBex.Common.Plugin.Domain.Data;
using RentaBex.Common.Plugin.Utils;
using RentaBex.CrossPromo.Plugin.Domain.Data;
using TorsaNix.OAuth2;
using TorsaNix.RestApi;
using TorsaNix.Web;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.CrossPromo.Plugin.Manager
{
    /// <summary>
    /// Fetches the showcase catalogue (the banner, the interstitial and the more-games lists) and
    /// the products' pictures, and keeps them for a while so that reopening a popup or switching
    /// back to a tab shows them at once. Callbacks run on the main thread, from coroutines of a
    /// hidden object that survives scene loads.
    /// </summary>
    public static class CrossPromoCacheManager
    {
        /// <summary>
        /// Who asks for the more-games list: the store channel and language decide which products
        /// and texts come back.
        /// </summary>
        public class OnlineState
        {
            public Channel Channel;
            public string Language;
            public NetworkParameters NetworkParameters;
            public OAuthGate OAuthGate;
        }

        private const string _debugModuleName = "crosspromo.cache";
        private const string CatalogueURL = "https://crosspromo.nordadex.net/v1/showcase";
        /// <summary>
        /// Seconds a product list is kept before it is asked for again.
        /// </summary>
        private const float ListLifetime = 300f;

        private class CachedList
        {
            public ShowcaseProduct[] Products;
            public float Time;
        }

        private class Runner : MonoBehaviour
        {
        }

        private static readonly Dictionary<string, CachedList> _lists = new Dictionary<string, CachedList>();
        private static readonly Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();
        private static Runner _runner;
        private static int _bannerIndex;

        /// <summary>
        /// Picks the next banner product, in turn, and gives it to ok; fail when there is none.
        /// </summary>
        public static void LoadBanner(Action<ShowcaseProduct> ok, Action fail)
        {
            LoadList("placement=banner", (products) => {
                if (products.Length == 0) {
                    if (fail != null) fail();
                    return;
                }
                ok(products[_bannerIndex++ % products.Length]);
            }, fail);
        }

        /// <summary>
        /// Puts the product's banner picture on image and shows it. done gets false when the
        /// picture could not be had; image then keeps its texture.
        /// </summary>
        public static IEnumerator LoadBannerImage(ShowcaseProduct product, RawImage image, Action<bool> done)
        {
            bool success = false;
            yield return LoadImage(product == null ? null : product.BannerImage, image, (ok) => success = ok);
            image.gameObject.SetActive(true);
            if (done != null) done(success);
        }

        /// <summary>
        /// Puts the picture at url on image; done tells whether it could.
        /// </summary>
        public static IEnumerator LoadImage(string url, RawImage image, Action<bool> done)
        {
            if (string.IsNullOrEmpty(url)) {
                if (done != null) done(false);
                yield break;
            }

            Texture2D texture;
            if (!_textures.TryGetValue(url, out texture) || texture == null) {
                var request = new WWW(url);
                yield return request;

                if (!string.IsNullOrEmpty(request.error)) {
                    AsmoLogger.Warning(_debugModuleName, "Picture " + url + " failed: " + request.error);
                    if (done != null) done(false);
                    yield break;
                }
                texture = request.texture;
                _textures[url] = texture;
            }

            // The image may have been destroyed while the picture was downloading.
            if (image != null) {
                image.texture = texture;
            }
            if (done != null) done(true);
        }

        public static void LoadInterstitial(Action<ShowcaseProduct[]> ok, Action fail, OnlineState state)
        {
            LoadList("placement=interstitial" + StateQuery(state), ok, fail);
        }

        /// <summary>
        /// The more-games list, filtered by tag; all products when tag is null.
        /// </summary>
        public static void LoadMoreGames(GameProductTag? tag, Action<ShowcaseProduct[]> ok, Action fail, OnlineState state)
        {
            string query = "placement=moregames";
            if (tag != null) {
                query += "&tag=" + tag.Value;
            }
            LoadList(query + StateQuery(state), ok, fail);
        }

        private static string StateQuery(OnlineState state)
        {
            if (state == null) {
                return string.Empty;
            }
            string query = "&channel=" + state.Channel;
            if (!string.IsNullOrEmpty(state.Language)) {
                query += "&lang=" + Uri.EscapeDataString(state.Language);
            }
            return query;
        }

        private static void LoadList(string query, Action<ShowcaseProduct[]> ok, Action fail)
        {
            CachedList cached;
            if (_lists.TryGetValue(query, out cached) && Time.realtimeSinceStartup >= cached.Time && Time.realtimeSinceStartup - cached.Time < ListLifetime) {
                ok(cached.Products);
                return;
            }
            GetRunner().StartCoroutine(RequestList(query, ok, fail));
        }

        private static IEnumerator RequestList(string query, Action<ShowcaseProduct[]> ok, Action fail)
        {
            var request = new HTTPRequest(new Uri(CatalogueURL + "?" + query));
            request.Send();
            yield return GetRunner().StartCoroutine(request);

            ShowcaseProduct[] products = null;
            if (request.Response == null) {
                AsmoLogger.Warning(_debugModuleName, "Catalogue unreachable: " + (request.Exception != null ? request.Exception.Message : "no response"));
            } else if (!request.Response.IsSuccess) {
                AsmoLogger.Warning(_debugModuleName, "Catalogue answered " + request.Response.StatusCode + " for " + query);
            } else {
                try {
                    products = JsonConvert.DeserializeObject<ShowcaseProduct[]>(request.Response.DataAsText);
                } catch (JsonException e) {
                    AsmoLogger.Warning(_debugModuleName, "Catalogue unreadable: " + e.Message);
                }
            }

            if (products == null) {
                if (fail != null) fail();
                yield break;
            }

            AsmoLogger.Info(_debugModuleName, products.Length + " products for " + query);
            _lists[query] = new CachedList { Products = products, Time = Time.realtimeSinceStartup };
            ok(products);
        }

        private static Runner GetRunner()
        {
            if (_runner == null) {
                var go = new GameObject("CrossPromoCacheManager");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<Runner>();
            }
            return _runner;
        }
    }
}
