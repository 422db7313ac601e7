/*
 * Asset with one field per config type: string fields hold Addressables labels for multi-asset
 * configs, and AssetReference fields point at a single asset. ConfigLocator loads it by the name
 * ConfigReferences through Resources, so it must carry that name inside a Resources folder.
 */
using Code.Game.Gameplay.Player.Factory;
using Code.Infrastructure.Audio;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Input;
using Code.Infrastructure.Particles;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.UI;
using Code.Infrastructure.Volume;
using Code.OfficeGame.BattleMode.Actions;
using Code.OfficeGame.BattleMode.Actions.Player;
using Code.OfficeGame.BattleMode.Souls;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Configs
{
    [CreateAssetMenu(fileName = "ConfigReferences", menuName = "Configs/ConfigReferences")]
    public class ConfigReferences : ScriptableObject
    {
        public string VolumeSettings;
        public string UIPanelSettings;
        public string Soul;
        public string SceneInfo;
        public AssetReference PlayerFactorySettings;
        public AssetReference PlayerDecisionMarkerConfig;
        public string ParticleInfo;
        public AssetReference InputServiceConfig;
        public AssetReference GameCamera;
        public AssetReference CanvasSettings;
        public string BattleActionParameters;
        public string AudioSourceSettings;
        public AssetReference AudioSourcePrefab;
        public AssetReference AudioMixerSettings;
        public string AudioInfoConfig;
    }
}
