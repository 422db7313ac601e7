/*
 * Installs the Testing level's scene bindings. It registers the level data, then waits once for
 * the container to be built. It then injects the player into that container and registers the
 * container under SceneId.Testing, where BattleState looks it up. Dispose removes that
 * registration.
 */
using System;
using Code.Game.Gameplay.Player.Factory;
using Code.Infrastructure.SceneLoader;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using R3;
using UnityEngine;

namespace Code.Game.TestingLevel
{
    public class TestingLevelSceneInstaller : MonoBehaviour, IInstaller, IDisposable
    {
        private IDisposable _onContainerBuildDisposable;
        
        [SerializeField] private TestingLevelData testingLevelData;

        private ISceneContainerManager _sceneContainerManager;
        
        public void InstallBindings(ContainerBuilder containerBuilder) {
            
            containerBuilder.RegisterValue(testingLevelData);

            // Wraps OnContainerBuilt as an R3 observable; disposing the subscription later
            // detaches the handler, so it runs only once.
            _onContainerBuildDisposable = Observable
                .FromEvent<Container>(
                    h => containerBuilder.OnContainerBuilt += h,
                    h => containerBuilder.OnContainerBuilt -= h)
                .Subscribe(x => OnContainerBuilt(x).Forget());
        }

        private async UniTaskVoid OnContainerBuilt(Container container)
        {
            // Yielding one player-loop frame before resolving services defers the work until after
            // the build callback returns.
            await UniTask.Yield();
            
            container.Resolve<IPlayerFactory>().InjectPlayer(container);
            _onContainerBuildDisposable.Dispose();

            _sceneContainerManager = container.Resolve<ISceneContainerManager>();
            _sceneContainerManager.ScenesContainers.Add(SceneId.Testing, container);
        }

        public void Dispose()
        {
            _sceneContainerManager.ScenesContainers.Remove(SceneId.Testing);
        }
    }
}
