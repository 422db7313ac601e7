/*
 * Loads all assets of one config type on first use, through the label given by the root
 * container's config locator, and holds them until Dispose releases the handle. The config locator
 * is resolved when loading starts, not passed in.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Code.Infrastructure.Configs;

namespace Code.Infrastructure.Utils
{
	public class MultipleConfig<TConfig> : IDisposable where TConfig : ScriptableObject
	{
		private AsyncOperationHandle<IList<TConfig>> _configsHandle;

		public IList<TConfig> Configs => _configsHandle.Result;

		public async UniTask<IList<TConfig>> LoadConfigs()
		{
			// Once a handle exists, later calls return its result instead of loading again.
			if (_configsHandle.IsValid())
				return _configsHandle.Result;
			
			IConfigLocator configLocator = Container.RootContainer.Resolve<IConfigLocator>();
			// A label string naming every asset of this config type.
			string assetReference = configLocator.TryGetManyConfigAssetReferences<TConfig>();
			
			_configsHandle =
				Addressables.LoadAssetsAsync<TConfig>(assetReference, null);

			await _configsHandle;

			return _configsHandle.Result;
		}

		public void Dispose()
		{
			// Releasing the handle unloads the assets, so any list obtained earlier must not be
			// used afterwards.
			if (_configsHandle.IsValid())
				_configsHandle.Release();
		}
	}
}
