/*
 * Idle camera state for CameraMode.None; both of its per-frame hooks are empty, so the camera is
 * left untouched.
 */
using Code.Infrastructure.Generators;

namespace Code.Infrastructure.Camera.CameraStates
{
    [global::Code.Infrastructure.Generators.State(typeof(CameraMode), typeof(CameraStateMachineContext), ManualInherit = true)]
    public class NoneCameraState : BaseCameraState
    {
        public NoneCameraState(CameraStateMachineContext context) : base(context) { }
        public override CameraMode MyState => CameraMode.None;
        public override void Update() { }
        public override void LateUpdate() { }
    }
}
