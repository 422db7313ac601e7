/*
 * Three serializable clip references that load AudioClips through Addressables and later release
 * them. Each one treats its handle state as the loaded flag. Calling Load again after it has
 * started returns at once, and calling Unload when nothing is loaded does nothing. The loaded
 * clips are exposed through properties that hold null until Load completes and again after Unload.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Code.Infrastructure.Audio
{
    [Serializable]
    public abstract class AudioReference
    {
        public abstract UniTask Load();
        public abstract void Unload();
    }
    
    [Serializable]
    public class AudioReferenceLODed : AudioReference
    {
        [SerializeField] private AssetReference interior;
        [SerializeField] private AssetReference close;
        [SerializeField] private AssetReference distant;
        [SerializeField] private AssetReference far;
        
        private AsyncOperationHandle<AudioClip> _interiorClipHandle;
        private AsyncOperationHandle<AudioClip> _closeClipHandle;
        private AsyncOperationHandle<AudioClip> _distantClipHandle;
        private AsyncOperationHandle<AudioClip> _farClipHandle;


        public override async UniTask Load()
        {
            // Only the interior handle is checked, since all four handles are assigned together.
            if(_interiorClipHandle.IsValid()) return;
            
            _interiorClipHandle = Addressables.LoadAssetAsync<AudioClip>(interior);
            _closeClipHandle = Addressables.LoadAssetAsync<AudioClip>(close);
            _distantClipHandle = Addressables.LoadAssetAsync<AudioClip>(distant);
            _farClipHandle = Addressables.LoadAssetAsync<AudioClip>(far);

            // All four loads are started before any wait, so they run concurrently, and the
            // properties are filled only after every load has completed.
            await UniTask.WhenAll(
                _interiorClipHandle.ToUniTask(),
                _closeClipHandle.ToUniTask(),
                _distantClipHandle.ToUniTask(),
                _farClipHandle.ToUniTask()
            );

            Interior = _interiorClipHandle.Result;
            Close = _closeClipHandle.Result;
            Distant = _distantClipHandle.Result;
            Far = _farClipHandle.Result;
        }
        
        public override void Unload()
        {
            // Unload called before Load returns here without releasing anything.
            if(!_interiorClipHandle.IsValid()) return;
            
            _interiorClipHandle.Release();
            _closeClipHandle.Release();
            _distantClipHandle.Release();
            _farClipHandle.Release();

            // Cleared so the properties do not keep pointing at released clips.
            Interior = null;
            Close = null;
            Distant = null;
            Far = null;
        }
        
        public AudioClip Interior { get; private set; }
        public AudioClip Close { get; private set; }
        public AudioClip Distant { get; private set; }
        public AudioClip Far { get; private set; }
    }

    [Serializable]
    public class AudioReferenceSingle : AudioReference
    {
        [SerializeField] private AssetReference clip;
        private AsyncOperationHandle<AudioClip> _clipHandle;

        public override async UniTask Load()
        {
            if(_clipHandle.IsValid()) return;
            
            _clipHandle = Addressables.LoadAssetAsync<AudioClip>(clip);

            await _clipHandle.ToUniTask();

            Clip = _clipHandle.Result;
        }

        public override void Unload()
        {
            if(!_clipHandle.IsValid()) return;
            
            _clipHandle.Release(); 
            Clip = null;
        }

        public AudioClip Clip { get; private set; }
    }
    
    [Serializable]
    public class AudioReferenceRandom : AudioReference
    {
        [SerializeField] private AssetReference[] clips;
        
        private AsyncOperationHandle<AudioClip>[] _clipHandles;

        public override async UniTask Load()
        {
            // The array is assigned before the first await, so a second call made while loading is
            // still running returns at once.
            if(_clipHandles != null) return;
            
            _clipHandles = new AsyncOperationHandle<AudioClip>[clips.Length];
            
            for (int i = 0; i < clips.Length; i++)
            {
                _clipHandles[i] = Addressables.LoadAssetAsync<AudioClip>(clips[i]);
                // Each clip is awaited before the next load starts, so the clips load one after
                // another, unlike the LODed set.
                await _clipHandles[i].ToUniTask();
            }
        }
        
        public override void Unload()
        {
            if(_clipHandles == null) return;
            
            // clips.Length matches the handle array, because Load sized the array from it.
            for (int i = 0; i < clips.Length; i++) 
                Addressables.Release(_clipHandles[i]);

            // Resetting to null lets a later Load call run again.
            _clipHandles = null;
        }
        
        /// <summary>
        /// The int overload of Random.Range excludes the maximum, so with 3 clips the index is 0, 1
        /// or 2. An empty clips array gives index 0, which is out of range, and reading this before
        /// Load throws.
        /// </summary>
        public AudioClip Clip => _clipHandles[UnityEngine.Random.Range(0, _clipHandles.Length)].Result;
    }
}
