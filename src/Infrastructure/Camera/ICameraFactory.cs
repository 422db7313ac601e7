/*
 * Builds the camera state machine asynchronously, returns its loaded data, and creates a runner
 * for the machine.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Camera
{
    public interface ICameraFactory
    {
        UniTask<CameraStateMachineContext.CameraLoadedData> CreateCameraStateMachine();
        void CreateCameraStateMachineRunner(CameraStateMachine cameraStateMachine);
    }
}
