/*
 * Caches AssetBundles by name in one dictionary, loading them from the streaming assets folder.
 * LoadRoutine loads the preloaded bundles asynchronously at start, and GetBundle loads any other
 * bundle synchronously on first use, so LoadAsset and LoadAssetAsync share one cache.
 * LoadAssetAsync returns an AssetLoadOp at once and completes it from a coroutine, with null after
 * a logged failure.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AiUnity.NLog.Core;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Services
{
    /// <summary>
    /// Loads assets from the asset bundles in the streaming assets folder. Each bundle is loaded
    /// once and kept. The bundles the services read while the game starts (languages, audio,
    /// achievements) are loaded before this service reports ready; any other is loaded when first
    /// asked for.
    /// </summary>
    public class AssetBundleService : AsyncService
    {
        /// <summary>
        /// Yielded until the asset has loaded; Asset is null if the bundle or the asset is missing.
        /// </summary>
        public class AssetLoadOp<T> : CustomYieldInstruction where T : Object
        {
            /// <summary>
            /// Only Complete sets this, so a yield on the op ends exactly when Complete runs, even
            /// with a null asset.
            /// </summary>
            private bool _done;

            public T Asset { get; private set; }

            public override bool keepWaiting => !_done;

            internal void Complete(T asset)
            {
                Asset = asset;
                _done = true;
            }
        }

        private static readonly string[] PreloadedBundles = { "locale", "audio", "achievements" };

        [Inject] private CoroutineRunner _runner = null;

        private readonly Dictionary<string, AssetBundle> _bundles = new Dictionary<string, AssetBundle>();

        private NLogger _logger = null;

        private NLogger logger
        {
            get { return _logger = _logger ?? NLogManager.Instance.GetLogger(this); }
        }

        private static string BundlePath(string bundleName)
        {
            return Path.Combine(Application.streamingAssetsPath, bundleName);
        }

        protected override IEnumerator LoadRoutine()
        {
            foreach (var bundleName in PreloadedBundles)
            {
                // Skipped if LoadAsset has already loaded it synchronously.
                if (_bundles.ContainsKey(bundleName))
                {
                    continue;
                }

                var request = AssetBundle.LoadFromFileAsync(BundlePath(bundleName));
                yield return request;

                // Asked for by LoadAsset while this was loading: the bundle is already kept.
                if (_bundles.ContainsKey(bundleName))
                {
                    continue;
                }

                // A missing preloaded bundle does not stop the others. It stays out of the cache,
                // so GetBundle tries the file again when it is asked for.
                if (request.assetBundle == null)
                {
                    logger.Error("Asset bundle " + bundleName + " could not be loaded");
                    continue;
                }

                _bundles[bundleName] = request.assetBundle;
            }
        }

        private AssetBundle GetBundle(string bundleName)
        {
            AssetBundle bundle;
            if (_bundles.TryGetValue(bundleName, out bundle))
            {
                return bundle;
            }

            // Loads synchronously, so the caller gets the bundle within the same call. A failed
            // load is not cached, and each later call tries the file again.
            bundle = AssetBundle.LoadFromFile(BundlePath(bundleName));
            if (bundle == null)
            {
                logger.Error("Asset bundle " + bundleName + " could not be loaded");
                return null;
            }

            _bundles[bundleName] = bundle;
            return bundle;
        }

        public T LoadAsset<T>(string bundleName, string assetName) where T : Object
        {
            var bundle = GetBundle(bundleName);
            if (bundle == null)
            {
                return null;
            }

            // A missing bundle and a missing asset both give null; the log line says which one.
            var asset = bundle.LoadAsset<T>(assetName);
            if (asset == null)
            {
                logger.Error("Asset bundle " + bundleName + " has no " + typeof(T).Name + " " + assetName);
            }
            return asset;
        }

        public AssetLoadOp<T> LoadAssetAsync<T>(string bundleName, string assetName) where T : Object
        {
            var op = new AssetLoadOp<T>();
            // Runs on the shared coroutine runner; its first step may load the bundle
            // synchronously through GetBundle.
            _runner.Run(LoadAssetRoutine(op, bundleName, assetName));
            return op;
        }

        private IEnumerator LoadAssetRoutine<T>(AssetLoadOp<T> op, string bundleName, string assetName) where T : Object
        {
            var bundle = GetBundle(bundleName);
            if (bundle == null)
            {
                op.Complete(null);
                yield break;
            }

            var request = bundle.LoadAssetAsync<T>(assetName);
            yield return request;

            var asset = request.asset as T;
            if (asset == null)
            {
                logger.Error("Asset bundle " + bundleName + " has no " + typeof(T).Name + " " + assetName);
            }
            // Passes a null asset to Complete as well, after logging it, so the waiter always
            // resumes.
            op.Complete(asset);
        }
    }
}
