// Stand-in for Unity Addressables and ResourceManagement: an asset catalog that the host fills (key
// -> asset, with labels; a scene is a content builder). Every operation completes on a later frame,
// never synchronously, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string _key;

        public AssetReference(string guid) => _key = guid;

        public object RuntimeKey => _key;
    }

    public static class Addressables
    {
        private static readonly List<(string key, object asset, string[] labels)> Catalog = new();
        private static readonly HashSet<GameObject> Instances = new();

        /// <summary>Host side: makes an asset loadable under a key and its labels; a scene is an Action that builds it.</summary>
        public static void Register(string key, object asset, params string[] labels) => Catalog.Add((key, asset, labels));

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) => Start(() => Find<T>(key));

        public static AsyncOperationHandle<IList<T>> LoadAssetsAsync<T>(object key, Action<T> callback = null) => Start(() =>
        {
            List<T> assets = Entries(key).Select(e => e.asset).OfType<T>().ToList();
            if (assets.Count == 0)
                throw new InvalidOperationException($"No assets of type {typeof(T).Name} for key '{KeyOf(key)}'");
            assets.ForEach(a => callback?.Invoke(a));
            return (IList<T>)assets;
        });

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null) => Start(() =>
        {
            GameObject instance = Object.Instantiate(Find<GameObject>(key), parent);
            Instances.Add(instance);
            return instance;
        });

        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode) => Start(() =>
        {
            var build = Find<Action>(key);
            if (loadMode == LoadSceneMode.Single)
                SceneManager.UnloadAll();
            return new SceneInstance { Scene = SceneManager.Load(KeyOf(key), build) };
        });

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle) => Start(() =>
        {
            SceneManager.Unload(handle.Result.Scene);
            handle.Operation.Released = true;
            return handle.Result;
        });

        /// <summary>
        /// The returned locations are empty objects, one per matching entry, so only their count
        /// means anything. In Unity an IResourceLocation carries a primary key, internal id and
        /// provider.
        /// </summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key) =>
            Start(() => (IList<IResourceLocation>)Entries(key).Select(e => (IResourceLocation)new Location()).ToList());

        public static void Release<T>(AsyncOperationHandle<T> handle)
        {
            // Releasing a handle here only sets a flag, which makes IsValid return false. Unity's
            // Addressables.Release also lowers the asset's reference count and can unload it.
            if (handle.Operation != null)
                handle.Operation.Released = true;
        }

        /// <summary>Releasing a loaded asset frees nothing here: assets live in the host's catalog.</summary>
        public static void Release<T>(T obj)
        {
        }

        public static bool ReleaseInstance(GameObject instance)
        {
            if (!Instances.Remove(instance))
                return false;
            Object.Destroy(instance);
            return true;
        }

        internal static void Reset()
        {
            Catalog.Clear();
            Instances.Clear();
        }

        private static string KeyOf(object key) => key is AssetReference reference ? (string)reference.RuntimeKey : key as string;

        private static IEnumerable<(string key, object asset, string[] labels)> Entries(object key)
        {
            string k = KeyOf(key);
            return Catalog.Where(e => k != null && (e.key == k || e.labels.Contains(k)));
        }

        private static T Find<T>(object key) =>
            Catalog.Where(e => e.key == KeyOf(key)).Select(e => e.asset).OfType<T>().FirstOrDefault()
            ?? throw new InvalidOperationException($"InvalidKeyException: no {typeof(T).Name} for key '{KeyOf(key)}'");

        private static AsyncOperationHandle<T> Start<T>(Func<T> work)
        {
            var operation = new Operation<T>();
            EngineLoop.AddRunner(() =>
            {
                try
                {
                    operation.Result = work();
                    operation.Status = AsyncOperationStatus.Succeeded;
                    operation.Promise.SetResult(operation.Result);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                    operation.Status = AsyncOperationStatus.Failed;
                    operation.Promise.SetException(e);
                }

                return true;
            });
            return new AsyncOperationHandle<T>(operation);
        }

        private sealed class Location : IResourceLocation
        {
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None, Succeeded, Failed
    }

    internal sealed class Operation<T>
    {
        public readonly Promise<T> Promise = new();
        public AsyncOperationStatus Status;
        public T Result;
        public bool Released;
    }

    public readonly struct AsyncOperationHandle<TObject>
    {
        internal readonly Operation<TObject> Operation;

        internal AsyncOperationHandle(Operation<TObject> operation) => Operation = operation;

        public TObject Result => Operation.Result;
        public AsyncOperationStatus Status => Operation?.Status ?? AsyncOperationStatus.None;
        public bool IsDone => Status != AsyncOperationStatus.None;
        public bool IsValid() => Operation is { Released: false };
        public void Release() => AddressableAssets.Addressables.Release(this);
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        public Scene Scene { get; internal set; }
    }
}

namespace Cysharp.Threading.Tasks
{
    public static class AddressablesAsyncExtensions
    {
        public static UniTask<T>.Awaiter GetAwaiter<T>(this AsyncOperationHandle<T> handle) => handle.ToUniTask().GetAwaiter();

        public static UniTask<T> ToUniTask<T>(this AsyncOperationHandle<T> handle) => new(handle.Operation.Promise);
    }
}
