using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using StageDebrief.Core;

namespace StageDebrief.UI
{
    /// <summary>
    /// Loads Addressables assets at runtime by key, caching the result and calling
    /// back when the load completes. Falls back to the supplied
    /// local asset if the Addressables path fails.
    /// </summary>
    internal static class AssetCache<T> where T : UnityEngine.Object
    {
        /// <summary>
        /// One cache per T, so the same key may hold different assets for different types; entries
        /// are never evicted.
        /// </summary>
        private static readonly Dictionary<string, T> cache = new Dictionary<string, T>();
        /// <summary>
        /// A key is present here only while its load is in flight, which keeps a second caller from
        /// starting a duplicate load.
        /// </summary>
        private static readonly Dictionary<string, List<Action<T>>> waiting = new Dictionary<string, List<Action<T>>>();

        /// <summary>Returns a cached value immediately, or the fallback while the real asset loads, then invokes onLoaded.</summary>
        public static T Get(string key, AssetReference reference, T direct, Action<T> onLoaded)
        {
            if (string.IsNullOrEmpty(key)) return direct;

            // The truthiness check skips entries whose Unity object has since been destroyed, so
            // they get reloaded.
            if (cache.TryGetValue(key, out T cached) && cached) return cached;

            if (reference == null || !reference.RuntimeKeyIsValid())
            {
                // With no valid reference the fallback is cached, so later calls return it without
                // retrying Addressables.
                if (direct) cache[key] = direct;
                return direct;
            }

            if (waiting.TryGetValue(key, out var callbacks))
            {
                if (onLoaded != null) callbacks.Add(onLoaded);
                // Only the first caller starts a load; later ones just queue their callback and
                // get the fallback for now.
                return direct; // still loading; callers usually refresh via onLoaded
            }

            callbacks = new List<Action<T>>();
            if (onLoaded != null) callbacks.Add(onLoaded);
            waiting[key] = callbacks;

            try
            {
                var handle = Addressables.LoadAssetAsync<T>(reference.RuntimeKey);
                handle.Completed += op =>
                {
                    // Removed before the callbacks run, so a callback that calls Get again hits
                    // the cache rather than queuing forever.
                    waiting.Remove(key);
                    T result = op.Status == AsyncOperationStatus.Succeeded
                        ? op.Result : null;
                    if (!result) result = direct;
                    if (!result)
                    {
                        Log.WarnOnce("asset-" + key, "Could not load " + typeof(T).Name + " for '" + key + "'.");
                        // When neither the load nor the fallback yields an asset, nothing is
                        // cached and the queued callbacks never run.
                        return;
                    }
                    cache[key] = result;
                    foreach (var cb in callbacks)
                    {
                        try { cb?.Invoke(result); }
                        catch (Exception e) { Log.ErrorOnce("asset-callback", e); }
                    }
                };
            }
            catch (Exception e)
            {
                // If starting the load throws, clearing the entry lets a later call try again.
                waiting.Remove(key);
                Log.ErrorOnce("asset-load-" + key, e);
            }
            return direct;
        }
    }
}
