/*
 * Keeps at most one live volume per VolumeId, created and released through the factory.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.Volume
{
	using Volume = UnityEngine.Rendering.Volume;

	public class VolumeService : IVolumeService
	{
		private readonly IVolumeFactory _factory;
		private readonly Dictionary<VolumeId, Volume> _loadedVolumes = new();

		public VolumeService(IVolumeFactory factory)
		{
			_factory = factory;
		}

		public async UniTask LoadVolume(VolumeId volumeId)
		{
			Volume volume = await _factory.LoadVolume(volumeId);
			// Loading an id already present throws here, after the factory has already created its
			// instance.
			_loadedVolumes.Add(volumeId, volume);
		}

		public void RemoveVolume(VolumeId volumeId)
		{
			// An id that was never loaded throws before anything is released.
			_factory.ReleaseVolume(_loadedVolumes[volumeId]);
			_loadedVolumes.Remove(volumeId);
		}
	}
}
