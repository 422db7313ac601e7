/*
 * Loads the GameCamera config through Addressables and builds a camera GameObject from it that
 * persists across scene loads. The camera is returned wrapped as CameraLoadedData for the camera
 * state machine context. CreateCameraStateMachine must run first, because
 * CreateCameraStateMachineRunner and Dispose both use the _camera it creates. Dispose releases the
 * config handle and destroys the camera object.
 */
using System;
using Code.Infrastructure.Configs;
using Cysharp.Threading.Tasks;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering.Universal;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Code.Infrastructure.Camera
{
    public class CameraFactory : IDisposable, ICameraFactory
    {
        private AsyncOperationHandle<GameCamera> _configHandle;
        private GameCamera _config;
        private AssetReference _gameCameraConfigReference;
        private UnityEngine.Camera _camera;
        
        public CameraFactory(IConfigLocator configLocator)
        {
            _gameCameraConfigReference = configLocator.TryGetConfigAssetReference<GameCamera>();
        }

        public async UniTask<CameraStateMachineContext.CameraLoadedData> CreateCameraStateMachine()
        {
            _configHandle = Addressables.LoadAssetAsync<GameCamera>(_gameCameraConfigReference);
            await _configHandle.ToUniTask();
            _config = _configHandle.Result;
            
            var cameraObject = new GameObject() { name = "Camera"};
            _camera = cameraObject.AddComponent<UnityEngine.Camera>();
            // URP's extension returns the camera's additional data, which carries the
            // post-processing and shadow settings.
            var universalCameraData = _camera.GetUniversalAdditionalCameraData();
            universalCameraData.renderPostProcessing = _config.PostProcessing;
            universalCameraData.renderShadows = _config.RenderShadows;
            

            _camera.cameraType = CameraType.Game;
            _camera.orthographic = _config.Orthographic;
            // Both the size and the field of view are assigned, but only the one that matches the
            // projection mode has any effect.
            _camera.orthographicSize = _config.OthographicSize;
            _camera.fieldOfView =_config.FieldOfView;
            _camera.nearClipPlane = _config.NearClip;
            _camera.farClipPlane = _config.FarClip;
            _camera.clearFlags = _config.ClearFlags;
            _camera.backgroundColor = _config.Color;

            // The listener sits on the camera, so audio is heard from the camera's position.
            cameraObject.AddComponent<AudioListener>();
            // Kept alive across scene loads, so only Dispose removes it.
            UnityEngine.Object.DontDestroyOnLoad(cameraObject);
            
            return new CameraStateMachineContext.CameraLoadedData(_camera);
        }

        public void CreateCameraStateMachineRunner(CameraStateMachine cameraStateMachine)
        {
            // The runner goes on the camera's GameObject so that Unity's frame loop drives the
            // state machine.
            CameraStateMachineRunner runner = _camera.AddComponent<CameraStateMachineRunner>();
            runner.SetStateMachine(cameraStateMachine);
        }

        public void Dispose()
        {
            Addressables.Release(_configHandle);
            UnityEngine.Object.Destroy(_camera.gameObject);
        }
    }
}
