/*
 * Loads audio info configs from Addressables under a label supplied by the config locator, indexes
 * each config's clip reference by partition and then by id, and loads or unloads the clips of one
 * partition on request. LoadConfigs has to finish before LoadAudioClips or UnloadAudioClips is
 * called. Those two methods index ReferenceDictionary by partition, so a partition that no config
 * declared throws KeyNotFoundException. Dispose unloads every reference in every partition and
 * then releases the config handle.
 */
using System;
using System.Collections.Generic;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using ObservableCollections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Code.Infrastructure.Audio
{
    public class AudioFactory : IAudioFactory, IDisposable, IAudioFactoryInitializer
    {
        public Dictionary<AudioPartition, Dictionary<int, AudioReference>> ReferenceDictionary { get; } = new();
        private AsyncOperationHandle<IList<AudioInfoConfig>> _configsHandle;
        private string _label;

        public AudioFactory(IConfigLocator configLocator)
        {
            _label = configLocator.TryGetManyConfigAssetReferences<AudioInfoConfig>();
        }

        public async UniTask LoadConfigs()
        {
            // If the label check fails, the method returns with the dictionary left empty and the
            // handle left at its default.
            if (!await _label.CheckLabelExists()) return;
            _configsHandle = Addressables.LoadAssetsAsync<AudioInfoConfig>(_label, null);
            await _configsHandle.ToUniTask();

            foreach (var config in _configsHandle.Result)
            {
                if(!ReferenceDictionary.ContainsKey(config.GroupPartition))
                    ReferenceDictionary.Add(config.GroupPartition, new Dictionary<int, AudioReference>());
                
                // Dictionary.Add throws ArgumentException when two configs share an id within one
                // partition.
                ReferenceDictionary[config.GroupPartition].Add(config.id, config.Reference);
            }
        }

        public async UniTask LoadAudioClips(AudioPartition groupPartition)
        {
            foreach (var reference in ReferenceDictionary[groupPartition])
            {
                var load = reference.Value.Load();
                // References load one at a time, and each pending load is awaited before the next
                // one starts.
                if(load.Status == UniTaskStatus.Pending) await load;
            }
        }
        
        public void UnloadAudioClips(AudioPartition groupPartition)
        {
            foreach (var pair in ReferenceDictionary[groupPartition])
            {
                pair.Value.Unload();
            }
        }

        public void Dispose()
        {
            foreach (var partition in ReferenceDictionary)
            {
                foreach (var pair in partition.Value)
                {
                    pair.Value.Unload();
                }
            }
            // IsValid is false when LoadConfigs returned early or never ran, so a default handle
            // is never released.
            if (_configsHandle.IsValid()) 
                _configsHandle.Release();
        }
    }
}
