/*
 * Composition root. While the container is being built it locks the cursor, finds the scene
 * canvas, registers every infrastructure service and subscribes Bootstrap to run once the
 * container exists. Bootstrap chains the config loading of the scene, input, camera, UI, volume,
 * particle and audio services onto one Loading, whose callback starts the app state machine in the
 * Testing state. A second Loading, counted at 2, is advanced once by camera setup and once by UI
 * factory setup, and its callback gives the UI canvas the created camera.
 */
using Code.Infrastructure.App;
using Code.Infrastructure.Audio;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Input;
using Code.Infrastructure.Loadings;
using Code.Infrastructure.Particles;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.UI;
using Code.Infrastructure.Volume;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using Reflex.Enums;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Cursor = UnityEngine.Cursor;

namespace Code.Game
{
    public class PapaInstaller : MonoBehaviour, IInstaller
    {
         private Loading _ui2CamLoading;

         private Container _container;

         private Canvas _canvas;

         public void InstallBindings(ContainerBuilder containerBuilder)
        {
            Debug.Log("Bindings installation");

            Cursor.lockState = CursorLockMode.Locked;
            
            _canvas = FindAnyObjectByType<Canvas>();
            // Created here, before the container is built, so it already exists when
            // InitializeCamera and InitializeUIFactory call DoProgress.
            InitLoadings();
            
             // Subscribed before the registrations; Bootstrap runs with the finished container and
             // stores it for the later async steps.
             containerBuilder.OnContainerBuilt += Bootstrap;
             
             // Eager singletons are created when the container is built and lazy ones on first
             // Resolve. A type registered under several interfaces shares one instance across
             // them.
             containerBuilder.RegisterType(typeof(ConfigLocator), new[] { typeof(IConfigLocator) }, Lifetime.Singleton, Resolution.Eager);
             
             containerBuilder.RegisterType(typeof(CustomCustomSceneManager), new[] { typeof(ISceneLoader), typeof(ICustomSceneManagerInitializer), typeof(ISceneContainerManager) }, Lifetime.Singleton, Resolution.Eager);
             containerBuilder.RegisterType(typeof(InputService), new[] { typeof(IInputService), typeof(IInputServiceInitializer) }, Lifetime.Singleton, Resolution.Eager);
             
             containerBuilder.RegisterType(typeof(AppStateMachine), Lifetime.Singleton, Resolution.Lazy);
             containerBuilder.RegisterType(typeof(AppStateMachineContext), Lifetime.Singleton, Resolution.Lazy);
             
             containerBuilder.RegisterType(typeof(CameraFactory), new[] { typeof(ICameraFactory) }, Lifetime.Singleton, Resolution.Lazy);
             containerBuilder.RegisterType(typeof(CameraStateMachine), Lifetime.Singleton, Resolution.Lazy);
             containerBuilder.RegisterType(typeof(CameraStateMachineContext), Lifetime.Singleton, Resolution.Lazy);
             
             containerBuilder.RegisterType(typeof(UIFactory), new[] { typeof(IUIFactory), typeof(IUIFactoryInitializer) }, Lifetime.Singleton, Resolution.Eager);
             
             containerBuilder.RegisterType(typeof(VolumeService), new[] { typeof(IVolumeService) }, Lifetime.Singleton, Resolution.Lazy);
             containerBuilder.RegisterType(typeof(VolumeFactory), new[] { typeof(IVolumeFactory), typeof(IVolumeFactoryInitializer) }, Lifetime.Singleton, Resolution.Eager);
             
             containerBuilder.RegisterType(typeof(AudioFactory), new[] { typeof(IAudioFactory), typeof(IAudioFactoryInitializer) }, Lifetime.Singleton, Resolution.Eager);
             containerBuilder.RegisterType(typeof(AudioSourcePool), new[] { typeof(IAudioSourcePool), typeof(IAudioSourcePoolInitializer) }, Lifetime.Singleton, Resolution.Eager);
             containerBuilder.RegisterType(typeof(AudioService), new[] { typeof(IAudioService), typeof(IAudioServiceInitializer) }, Lifetime.Singleton, Resolution.Eager);

             containerBuilder.RegisterType(typeof(ParticlePoolManager), new[] { typeof(IParticlePoolManagerForFabric),
                 typeof(IParticlePoolManagerForService) }, Lifetime.Singleton, Resolution.Eager);
             containerBuilder.RegisterType(typeof(ParticleLoader), new[] { typeof(IParticleLoader),
                 typeof(IParticleLoaderInitializer) }, Lifetime.Singleton, Resolution.Eager);
             containerBuilder.RegisterType(typeof(ParticleService), new[] { typeof(IParticleService) }, Lifetime.Singleton, Resolution.Eager); 
        }

        private void InitLoadings()
        {
            // The count of 2 matches the two DoProgress calls in InitializeCamera and
            // InitializeUIFactory. The callback reads cameraLoadedData from the context, so it
            // relies on InitializeCamera having stored it.
            _ui2CamLoading = new(2, () =>
            {
                Camera camera = _container.Resolve<CameraStateMachineContext>().cameraLoadedData.Camera;
                var factoryInitializer = _container.Resolve<IUIFactoryInitializer>();
                factoryInitializer.SetCanvasCamera(camera);
            });
        }

        private void Bootstrap(Container container)
        {
            _container = container;

            // Steps are attached as method groups on services resolved now, and EssentialLoadEnded
            // is the completion callback that starts the game.
            new Loading(0, () => EssentialLoadEnded(_container))
                .AttachProcess(container.Resolve<ICustomSceneManagerInitializer>().LoadConfigs)
                .AttachProcess(container.Resolve<IInputServiceInitializer>().LoadConfigs)
                .AttachProcess(InitializeCamera)
                .AttachProcess(InitializeUIFactory)
                .AttachProcess(container.Resolve<IVolumeFactoryInitializer>().LoadConfigs)
                .AttachProcess(container.Resolve<IParticleLoaderInitializer>().LoadConfigs)
                .AttachProcess(container.Resolve<IAudioSourcePoolInitializer>().LoadConfigs)
                .AttachProcess(container.Resolve<IAudioFactoryInitializer>().LoadConfigs)
                .AttachProcess(container.Resolve<IAudioServiceInitializer>().LoadMixerAsset);
        }

        private void EssentialLoadEnded(Container container)
        {
            AppStateMachine appStateMachine = container.Resolve<AppStateMachine>();

            AppStateMachineContext appContext = container.Resolve<AppStateMachineContext>();
            // The context gets its state machine before the first switch, so states can reach it
            // when entered.
            appContext.StateMachine = appStateMachine;

            // Forget starts the switch without awaiting it, so this callback returns at once.
            appStateMachine.SwitchState(AppStates.Testing).Forget();
        }
        
        private async UniTask InitializeCamera()
        {
            var cameraFactory = _container.Resolve<ICameraFactory>();

            CameraStateMachineContext.CameraLoadedData cameraLoadedData = await cameraFactory.CreateCameraStateMachine();
            // Stored in the context before the state machine is resolved and switched, since
            // camera states read the camera through Context.cameraLoadedData.
            _container.Resolve<CameraStateMachineContext>().cameraLoadedData = cameraLoadedData;
            
            var cameraStateMachine = _container.Resolve<CameraStateMachine>();

            // The machine is put in CameraMode.None before the runner is created.
            await cameraStateMachine.SwitchState(CameraMode.None);

            cameraFactory.CreateCameraStateMachineRunner(cameraStateMachine);
            // Without this flag URP skips post-processing volumes for this camera.
            cameraLoadedData.Camera.GetUniversalAdditionalCameraData().renderPostProcessing = true;
            
            _ui2CamLoading.DoProgress();
        }
        
        private async UniTask InitializeUIFactory()
        {
            var uiFactoryInitializer = _container.Resolve<IUIFactoryInitializer>();
            // Configs are loaded before the canvas is assigned, and progress is reported only
            // after both.
            await uiFactoryInitializer.LoadConfigs();
            uiFactoryInitializer.SetCanvas(_canvas);
            _ui2CamLoading.DoProgress();
        }
    }
}
