/*
 * Instantiates the player prefab named in the settings through Addressables and keeps a single
 * instance that repeated CreatePlayer calls return. InjectPlayer injects dependencies into that
 * instance and its children, so it must follow CreatePlayer. Dispose releases the instance back to
 * Addressables.
 */
using System;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using Reflex.Injectors;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Game.Gameplay.Player.Factory
{
    public class PlayerFactory : IPlayerFactory, IDisposable
    {
        private readonly SingleConfig<PlayerFactorySettings> _config;
        
        private GameObject _playerInstance;

        public PlayerFactory(SingleConfig<PlayerFactorySettings> config)
        {
            _config = config;
        }

        /// <summary>
        /// Rent prefab
        /// </summary>
        public async UniTask<GameObject> CreatePlayer()
        {
            // Only the first call loads; later calls return the cached object without starting
            // another instantiation.
            _playerInstance ??= await Addressables.InstantiateAsync(_config.Config.Player);

            return _playerInstance;
        }

        /// <summary>
        /// Taking container and apply DI for Player
        /// </summary>
        public void InjectPlayer(Container container)
        {
            GameObjectInjector.InjectRecursive(_playerInstance, container);
        }

        /// <summary>
        /// Release asset
        /// </summary>
        public void Dispose()
        {
            Addressables.ReleaseInstance(_playerInstance);
        }
    }
}
