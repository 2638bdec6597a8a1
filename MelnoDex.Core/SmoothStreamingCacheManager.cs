/*
 * Keeps one PIFFAssetManager per title folder in a process-wide dictionary. A manager is created
 * on first request and dropped on Unregister. Each new manager's manifest and download-progress
 * events are relayed as messages through the IoC messenger, so listeners need no reference to the
 * manager. The async path builds managers on the UI dispatcher and hands them that dispatcher. The
 * synchronous path builds them on the calling thread with a null dispatcher.
 */
using Microsoft.MediaPlatform.EnhancedMovies.Cache;
using NExtensions.InversionOfControl;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;

namespace MelnoDex.Core
{
    public class SmoothStreamingCacheManager
    {
        /// <summary>
        /// Static and keyed by AssetInfo.TitleFolder, so an entry lives until Unregister removes
        /// it.
        /// </summary>
        static Dictionary<string, PIFFAssetManager> cacheManager = new Dictionary<string, PIFFAssetManager>();

        public static async Task<PIFFAssetManager> GetAssetManagerAsync(AssetInfo assetInfo)
        {
            PIFFAssetManager manager;

            // Fast path: a cached manager is returned without switching to the dispatcher.
            if (!cacheManager.TryGetValue(assetInfo.TitleFolder, out manager))
            {
                // The lookup is made again on the dispatcher, so two calls racing for a new title
                // share the manager the first one stored.
                await Deployment.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (cacheManager.TryGetValue(assetInfo.TitleFolder, out manager))
                    {
                        return;
                    }
                    // The new manager receives the UI dispatcher, unlike the one built by
                    // GetAssetManager.
                    manager = new PIFFAssetManager(assetInfo, Deployment.Current.Dispatcher);
                    cacheManager[assetInfo.TitleFolder] = manager;
                    // The handlers capture manager, so every message names the manager that raised
                    // the event.
                    manager.ManifestProcessed += (sender, args) =>
                    {
                        IoC.Get<IMessenger>().Send<PIFFManifestProcessed>(new PIFFManifestProcessed
                        {
                            Manager = manager,
                        });
                    };
                    manager.DownloadProgress += (sender, args) =>
                    {
                        IoC.Get<IMessenger>().Send<PIFFAssetManagerProgress>(new PIFFAssetManagerProgress
                        {
                            Manager = manager,
                            Progress = args,
                        });
                    };
                });
            }
            return manager;
        }

        /// <summary>
        /// Synchronous counterpart that builds the manager on the calling thread with no
        /// dispatcher. It makes no second lookup, so it relies on the caller's thread for ordering.
        /// </summary>
        public static PIFFAssetManager GetAssetManager(AssetInfo assetInfo)
        {
            PIFFAssetManager manager;

            if (!cacheManager.TryGetValue(assetInfo.TitleFolder, out manager))
            {
                manager = new PIFFAssetManager(assetInfo, null);
                cacheManager[assetInfo.TitleFolder] = manager;
                manager.ManifestProcessed += (sender, args) =>
                {
                    IoC.Get<IMessenger>().Send<PIFFManifestProcessed>(new PIFFManifestProcessed
                    {
                        Manager = manager,
                    });
                };
                manager.DownloadProgress += (sender, args) =>
                {
                    IoC.Get<IMessenger>().Send<PIFFAssetManagerProgress>(new PIFFAssetManagerProgress
                    {
                        Manager = manager,
                        Progress = args,
                    });
                };
            }
            return manager;
        }

        /// <summary>
        /// Ignores null input. It only drops the cache entry, so the next Get for that folder
        /// builds a fresh manager, while the old one keeps its event handlers.
        /// </summary>
        public static void Unregister(AssetInfo assetInfo)
        {
            if (assetInfo == null)
            {
                return;
            }

            if (cacheManager.ContainsKey(assetInfo.TitleFolder))
            {
                cacheManager.Remove(assetInfo.TitleFolder);
            }
        }
    }

    /// <summary>
    /// Message sent when a cached manager finishes processing its manifest.
    /// </summary>
    public class PIFFManifestProcessed
    {
        public PIFFAssetManager Manager { get; set; }
    }

    /// <summary>
    /// Message pairing a manager with the arguments of its latest download-progress event.
    /// </summary>
    public class PIFFAssetManagerProgress
    {
        public PIFFDownloadProgressEventArgs Progress { get; set; }
        public PIFFAssetManager Manager { get; set; }
    }
}
