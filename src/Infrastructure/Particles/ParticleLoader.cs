/*
 * Loads particle configs and their prefabs through Addressables and turns them into pools.
 * LoadConfigs must run first: it fetches every ParticleInfo under the config label and files each
 * one by partition and id. LoadParticleSystems then loads one partition's prefabs and asks the
 * pool manager to build a pool for each of them. ReleaseParticles and Dispose delete those pools
 * and release the prefab handles, and Dispose also releases the config handle.
 */
using System;
using System.Collections.Generic;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace Code.Infrastructure.Particles
{
    public class ParticleLoader : IParticleLoader, IParticleLoaderInitializer, IDisposable
    {
        private readonly IParticlePoolManagerForFabric _poolManagerForFabric;
        private readonly string _label;
        private AsyncOperationHandle<IList<ParticleInfo>> _configsHandle;
        private Dictionary<ParticlePartition, Dictionary<int, ParticleInfo>> ParticleInfos { get; } = new();
        private readonly Dictionary<ParticlePartition, Dictionary<int, AsyncOperationHandle<GameObject>>> _particleSystemHandles = new();
        
        public ParticleLoader(IConfigLocator configLocator,IParticlePoolManagerForFabric poolManagerForFabric)
        {
            _poolManagerForFabric = poolManagerForFabric;
            _label = configLocator.TryGetManyConfigAssetReferences<ParticleInfo>();
            // This casts each index to the enum, so it assumes the ParticlePartition values run
            // from 0 to N-1. Every partition gets empty dictionaries up front, so later lookups by
            // partition find an entry.
            for (int partitionIndex = 0; partitionIndex < typeof(ParticlePartition).GetEnumValues().Length; partitionIndex++)
            {
                ParticleInfos.Add((ParticlePartition)partitionIndex,new Dictionary<int, ParticleInfo>());
                _particleSystemHandles.Add((ParticlePartition)partitionIndex,new Dictionary<int, AsyncOperationHandle<GameObject>>());
            }
        }

        public async UniTask LoadConfigs()
        {
            // If no asset carries the label, nothing is loaded and the config handle stays at its
            // default value.
            if (!await AddressablesUtilities.CheckLabelExists(_label))
                return;
            
            _configsHandle = Addressables.LoadAssetsAsync<ParticleInfo>(_label,null);
            await _configsHandle.ToUniTask();
            
            foreach (var config in _configsHandle.Result)
                ParticleInfos[config.particlePartition].Add(config.particleId,config);
        }
        
        public async UniTask LoadParticleSystems(ParticlePartition partition)
        {
            // Every load is started before any is awaited, so the prefabs download in parallel. An
            // id that already has a handle gets that handle released and a fresh load started in
            // its place.
            foreach (KeyValuePair<int, ParticleInfo> particleInfo in ParticleInfos[partition])
                if(!_particleSystemHandles[partition].ContainsKey(particleInfo.Key))
                    _particleSystemHandles[partition].Add(particleInfo.Key,Addressables.LoadAssetAsync<GameObject>(particleInfo.Value.particleSystem));
                else
                {
                    Addressables.Release(_particleSystemHandles[partition][particleInfo.Key]);
                    _particleSystemHandles[partition][particleInfo.Key] = Addressables.LoadAssetAsync<GameObject>(particleInfo.Value.particleSystem);
                }
            
            foreach (KeyValuePair<int,AsyncOperationHandle<GameObject>> handle in _particleSystemHandles[partition])
                await handle.Value;
            
            foreach (KeyValuePair<int, ParticleInfo> particleInfo in ParticleInfos[partition])
                _poolManagerForFabric.CreatePoolOfParticles(particleInfo.Value,_particleSystemHandles[partition][particleInfo.Key].Result.GetComponent<ParticleSystem>());
        }

        public void ReleaseParticles(ParticlePartition partition)
        {
            // A partition that was never loaded, or that was already released, is skipped.
            if (_particleSystemHandles[partition].Count == 0)
                return;
            
            foreach (var handle in _particleSystemHandles[partition])
            {
                _poolManagerForFabric.DeletePoolOfParticles(partition,handle.Key);
                Addressables.Release(handle.Value);
            }
            
            // Emptying the dictionary lets a later LoadParticleSystems call start fresh loads for
            // this partition.
            _particleSystemHandles[partition].Clear();
        }

        public void Dispose()
        {
            foreach (var handlesPartition in _particleSystemHandles)
                foreach (var handle in handlesPartition.Value)
                {
                    _poolManagerForFabric.DeletePoolOfParticles(handlesPartition.Key, handle.Key);
                    handle.Value.Release();
                }

            _particleSystemHandles.Clear();
            // IsValid is false when LoadConfigs returned early or never ran, so a handle that was
            // never loaded is not released.
            if (_configsHandle.IsValid())
                _configsHandle.Release();
        }
    }
}
