/*
 * At construction, loads the ConfigReferences asset from Resources and fills two maps keyed by
 * config type. Single configs map to an AssetReference. Multi-asset configs map to a string, which
 * AudioFactory passes to Addressables as a label. The constructor has to load the references
 * before LoadConfigs runs, because LoadConfigs reads every field from that asset. Lookups for
 * unregistered types return null instead of throwing.
 */
using System;
using System.Collections.Generic;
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
    public class ConfigLocator : IConfigLocator
    {
        private ConfigReferences _configReferences;
        private readonly Dictionary<Type, AssetReference> _singleConfigReferences = new Dictionary<Type, AssetReference>();
        private readonly Dictionary<Type, string> _multipleConfigReferences = new Dictionary<Type, string>();

        public ConfigLocator()
        {
            LoadConfigReferences();
            LoadConfigs();
        }

        /// <summary>
        /// Returns null for a type registered only as a multi-asset config or not registered at
        /// all.
        /// </summary>
        public AssetReference TryGetConfigAssetReference<T>() => 
            _singleConfigReferences.GetValueOrDefault(typeof(T));

        /// <summary>
        /// Returns null for a type that has no label entry.
        /// </summary>
        public string TryGetManyConfigAssetReferences<T>() =>
            _multipleConfigReferences.GetValueOrDefault(typeof(T));

        private void LoadConfigReferences() =>
            _configReferences = Resources.Load<ConfigReferences>("ConfigReferences");

        private void LoadConfigs()
        {
            // Dictionary.Add throws on a repeated type, so each type can be registered only once
            // per map.
            _multipleConfigReferences.Add(typeof(VolumeSettings), _configReferences.VolumeSettings);
            _multipleConfigReferences.Add(typeof(UIPanelSettings), _configReferences.UIPanelSettings);
            _multipleConfigReferences.Add(typeof(Soul), _configReferences.Soul);
            _multipleConfigReferences.Add(typeof(SceneInfo), _configReferences.SceneInfo);
            _singleConfigReferences.Add(typeof(PlayerFactorySettings), _configReferences.PlayerFactorySettings);
            _singleConfigReferences.Add(typeof(PlayerDecisionMarkerConfig), _configReferences.PlayerDecisionMarkerConfig);
            _multipleConfigReferences.Add(typeof(ParticleInfo), _configReferences.ParticleInfo);
            _singleConfigReferences.Add(typeof(InputServiceConfig), _configReferences.InputServiceConfig);
            _singleConfigReferences.Add(typeof(GameCamera), _configReferences.GameCamera);
            _singleConfigReferences.Add(typeof(CanvasSettings), _configReferences.CanvasSettings);
            _multipleConfigReferences.Add(typeof(BattleActionParameters), _configReferences.BattleActionParameters);
            _multipleConfigReferences.Add(typeof(AudioSourceSettings), _configReferences.AudioSourceSettings);
            _singleConfigReferences.Add(typeof(AudioSourcePrefab), _configReferences.AudioSourcePrefab);
            _singleConfigReferences.Add(typeof(AudioMixerSettings), _configReferences.AudioMixerSettings);
            _multipleConfigReferences.Add(typeof(AudioInfoConfig), _configReferences.AudioInfoConfig);
        }
    }
}
