/*
 * Asset pairing a VolumeId with the volume prefab VolumeFactory instantiates, plus whether that
 * instance persists across scene loads. Ids must be unique within the label.
 */
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Volume
{
	[CreateAssetMenu(fileName = "VolumeSettings", menuName = "Configs/PostProcessing/VolumeSetting")] 
	[Config("Configs/PostProcessing/VolumeSetting", true, false)]
	public class VolumeSettings : ScriptableObject
	{ 
		public AssetReference prefab;
		public VolumeId id;
		public bool doNotDestroyOnLoad;
	}
}
