/*
 * Loads one config asset on first use, through the address given by the root container's config
 * locator, and holds it until Dispose releases the handle.
 */
using System;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Code.Infrastructure.Configs;

namespace Code.Infrastructure.Utils
{
	public class SingleConfig<TConfig> : IDisposable where TConfig : ScriptableObject
	{
		private AsyncOperationHandle<TConfig> _configHandle;

		/// <summary>
		/// Returns null until loading has finished rather than waiting for it.
		/// </summary>
		public TConfig Config => _configHandle.IsValid() == false || _configHandle.IsDone == false ? default : _configHandle.Result;

		public async UniTask<TConfig> LoadConfig()
		{
			// Once a handle exists, later calls reuse it instead of loading again.
			if (_configHandle.IsValid())
				return _configHandle.Result;
			
			IConfigLocator configLocator = Container.RootContainer.Resolve<IConfigLocator>();
			AssetReference assetReference = configLocator.TryGetConfigAssetReference<TConfig>();
			
			_configHandle = Addressables.LoadAssetAsync<TConfig>(assetReference);

			await _configHandle;

			return _configHandle.Result;
		}

		public void Dispose()
		{
			// After release, previously returned config references should no longer be relied on.
			if (_configHandle.IsValid())
				_configHandle.Release();
		}
	}
}
