/*
 * Loads and unloads Addressable scenes by SceneId and tracks the handle of each loaded scene.
 * LoadConfigs must run first: it copies each SceneInfo asset found under the config label into a
 * lookup table by id. LoadSceneAsync always loads additively, and Single mode is reproduced by
 * first unloading every scene this class has loaded. Callbacks for building the scene's dependency
 * container are attached only while the load runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using ObservableCollections;
using AddressableAssets = UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace Code.Infrastructure.SceneLoader
{
    public class CustomCustomSceneManager : IDisposable, ISceneLoader, ISceneContainerManager, ICustomSceneManagerInitializer
    {
        private AsyncOperationHandle<IList<SceneInfo>> _loadHandle;
        private Dictionary<SceneId, SceneInfo> _sceneInfos = new();
        private Dictionary<SceneId, AsyncOperationHandle<SceneInstance>> _loadedScenes = new();
        private AsyncOperationHandle<IList<SceneInfo>> _configHandle;
        private readonly string _configsLabel;
        
        /// <summary>
        /// Nothing in this class writes to this dictionary.
        /// </summary>
        public ObservableDictionary<SceneId, Container> ScenesContainers { get; } = new();
        
        public CustomCustomSceneManager(IConfigLocator configLocator)
        {
            _configsLabel = configLocator.TryGetManyConfigAssetReferences<SceneInfo>();
        }
        public async UniTask LoadSceneAsync(SceneId id, 
            LoadSceneMode loadMode, 
            bool setActive,
            Action<Scene, ContainerBuilder> extraInstall = null,
            Action<Scene, ContainerBuilder> overrideParent = null)
        {
            if (loadMode == LoadSceneMode.Single)
                await UniTask.WhenAll(_loadedScenes.Keys.ToList().Select(UnloadSceneAsync).ToArray());
            
            // These callbacks stay subscribed only during this load, so they affect containers
            // built while this scene loads and not in later loads.
            if (extraInstall != null)
                ContainerScope.OnSceneContainerBuilding += extraInstall;
            if (overrideParent != null)
                ContainerScope.OnSceneContainerBuilding += overrideParent;

            // Throws if the id is already loaded or has no config.
            _loadedScenes.Add(id,AddressableAssets::Addressables.LoadSceneAsync(_sceneInfos[id].SceneAsset, LoadSceneMode.Additive));
            await _loadedScenes[id];

            if (extraInstall != null)
                ContainerScope.OnSceneContainerBuilding -= extraInstall;
            
            if (overrideParent != null)
                ContainerScope.OnSceneContainerBuilding -= overrideParent;

            if (setActive)
                SceneManager.SetActiveScene(_loadedScenes[id].Result.Scene);
        }

        /// <summary>
        /// Throws for an id that is not currently loaded.
        /// </summary>
        public Scene GetScene(SceneId id) => _loadedScenes[id].Result.Scene;
        public async UniTask UnloadSceneAsync(SceneId id)
        {
            await AddressableAssets::Addressables.UnloadSceneAsync(_loadedScenes[id]);
            // The entry is removed only after the unload finishes, so GetScene still works until
            // then.
            _loadedScenes.Remove(id);
        }

        public async UniTask LoadConfigs()
        {
            if (!await AddressablesUtilities.CheckLabelExists(_configsLabel))
                return;
            
            _configHandle = AddressableAssets::Addressables.LoadAssetsAsync<SceneInfo>(_configsLabel, OnSceneConfigLoaded);
            await _configHandle.ToUniTask();
        }

        private void OnSceneConfigLoaded(SceneInfo sceneInfoConfig)
        {
            SceneInfo sceneInfo = ScriptableObject.CreateInstance<SceneInfo>();
            sceneInfo.SceneId = sceneInfoConfig.SceneId;
            sceneInfo.SceneAsset = sceneInfoConfig.SceneAsset;
            // Stores a fresh copy of each config rather than the loaded asset itself. A repeated
            // SceneId makes Add throw.
            _sceneInfos.Add(sceneInfoConfig.SceneId,sceneInfo);
        }

        public void Dispose()
        {
            // Only the config handle is released here. Scenes that are still loaded keep their
            // handles.
            if(_configHandle.IsValid())
                AddressableAssets::Addressables.Release(_configHandle);
        }
    }
}
