/*
 * When injected, hands its own transform to the camera state as the target; the current camera
 * state must be OpenMovementCameraState or the cast throws.
 */
using Reflex.Attributes;
using UnityEngine;


namespace Code.Game.Gameplay.Player
{
    /// <summary>
    /// Устанавливает цель для перспективной камеры
    /// </summary>
    public class PlayerCameraTarget : MonoBehaviour
    {
        [Inject]
        private void Construct(Code.Infrastructure.Camera.CameraStateMachine cameraStateMachine) => 
            ((OpenMovementCameraState)cameraStateMachine.CurrentBaseState).SetTarget(transform);
    }
}
