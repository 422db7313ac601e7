/*
 * Asset linking one panel type to the prefab UIFactory instantiates for it. All of them load by
 * label, and each type may appear only once.
 */
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.UI
{
	[CreateAssetMenu(fileName = "UIPanelSettings", menuName = "Configs/UI/UIPanelSettings")] 
	[Config("Configs/UI/UIPanelSettings", true, false)]
	public class UIPanelSettings : ScriptableObject
	{
		public AssetReference Prefab;
		public UIPanelType UIPanelType;
	}
}
