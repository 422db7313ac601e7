/*
 * Loads volume settings assets by label into a map keyed by VolumeId and instantiates the matching
 * volume prefabs through Addressables. LoadConfigs must finish before LoadVolume. When the label
 * has no assets, the map is left empty, so every lookup then throws KeyNotFoundException.
 * Instances flagged doNotDestroyOnLoad survive scene loads, and ReleaseVolume returns an instance
 * to Addressables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Code.Infrastructure.Volume
{
	using Volume = UnityEngine.Rendering.Volume;

	public class VolumeFactory : IDisposable, IVolumeFactory, IVolumeFactoryInitializer
	{
		private string _configsLabel;
		private Dictionary<VolumeId, VolumeSettings> _configs;
		private AsyncOperationHandle<IList<VolumeSettings>> _configsHandle;

		public VolumeFactory(IConfigLocator configLocator)
		{
			_configsLabel = configLocator.TryGetManyConfigAssetReferences<VolumeSettings>();
		}

		public async UniTask LoadConfigs()
		{
			if (await AddressablesUtilities.CheckLabelExists(_configsLabel) == false)
			{
				_configs = new Dictionary<VolumeId, VolumeSettings>();
				return;
			}
			
			_configsHandle =
				Addressables.LoadAssetsAsync<VolumeSettings>(_configsLabel, null);
			
			await _configsHandle;
			
			// ToDictionary throws if two settings assets share an id.
			_configs = _configsHandle.Result.ToDictionary(c => c.id);
		}

		public async UniTask<Volume> LoadVolume(VolumeId volumeId, Transform transform = null)
		{
			Volume volume;
			
			// A null or destroyed transform falls back to an unparented instance.
			if (transform)
				volume = (await Addressables.InstantiateAsync(
					_configs[volumeId].prefab, transform)).GetComponent<Volume>();
			else
				volume = (await Addressables.InstantiateAsync(
					_configs[volumeId].prefab)).GetComponent<Volume>();

			// The flag is read only after the instance exists, so it applies to parented and
			// unparented instances alike.
			if (_configs[volumeId].doNotDestroyOnLoad)
				UnityEngine.Object.DontDestroyOnLoad(volume.gameObject);

			return volume;
		}

		public void ReleaseVolume(Volume volume)
		{
			Addressables.ReleaseInstance(volume.gameObject);
		}

		public void Dispose()
		{
			// Releases only the settings assets; volumes created here stay alive until
			// ReleaseVolume is called for each.
			if (_configsHandle.IsValid())
				Addressables.Release(_configsHandle);
		}
	}
}
