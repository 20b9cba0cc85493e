// Stand-in for Unity Addressables (UnityEngine.AddressableAssets), not the real library: assets the
// game registers under a key, loaded in a later frame.
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        public AssetReference(string key)
        {
            RuntimeKey = key;
        }

        public object RuntimeKey { get; }

        public bool RuntimeKeyIsValid()
        {
            return !string.IsNullOrEmpty(RuntimeKey as string);
        }
    }

    public static class Addressables
    {
        private static readonly Dictionary<object, Object> assets = new Dictionary<object, Object>();

        /// <summary>Stand-in only: the game makes an asset loadable under a key.</summary>
        public static void Register(string key, Object asset)
        {
            assets[key] = asset;
        }

        /// <summary>Completes in the next frame, with the asset or, for an unknown key, failed.</summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : class
        {
            var operation = new AsyncOperationHandle<T>.Operation();
            Engine.NextFrame(() =>
            {
                assets.TryGetValue(key, out Object asset);
                operation.Complete(asset as T);
            });
            return new AsyncOperationHandle<T>(operation);
        }
    }
}
