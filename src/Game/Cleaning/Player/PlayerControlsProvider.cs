/*
 * Turns the Player map's movement action into character input. Callbacks keep the latest movement
 * vector, and each frame Update pairs it with the camera's current rotation and hands it to the
 * MovementController, which makes the motion camera-relative. The camera transform only arrives
 * with injection, so nothing is sent before Construct has run.
 */
using Code.Game.Gameplay.Player;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Input;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.Game.Cleaning.Player
{
    public class PlayerControlsProvider : MonoBehaviour
    {
        [SerializeField] private MovementController movementController;
        
        private IInputService _inputService;

        private Vector2 _movementInput;

        private Transform? _cameraTransform;

        [Inject]
        private void Construct(IInputService inputService, CameraStateMachine cameraStateMachine)
        {
            _cameraTransform = cameraStateMachine.Camera.transform;
            
            _inputService = inputService;
            _inputService.BindActionPerformed((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Movement, MovementPerformed);
            _inputService.BindActionCancelled((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Movement, MovementCancelled);
        }
        
        private void MovementCancelled(InputAction.CallbackContext obj)
        {
            // Zeroing on cancel is what stops the character when input is released; without it the
            // last performed value would keep driving movement.
            _movementInput = Vector2.zero;
        }

        private void MovementPerformed(InputAction.CallbackContext obj)
        {
            _movementInput = obj.ReadValue<Vector2>();
        }

        private void Update()
        {
            if (!_cameraTransform)
                return;
            
            PlayerCharacterInputs playerInputs = new()
            {
                MoveAxisForward = _movementInput.y,
                MoveAxisRight = _movementInput.x,
                CameraRotation = _cameraTransform.rotation
            };

            movementController.SetInputs(ref playerInputs);
        }
        
        private void OnDestroy()
        {
            // Passing the same method groups as in Construct lets the input service match and
            // remove the delegates it registered.
            _inputService.UnbindActionPerformed((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Movement, MovementPerformed);
            _inputService.UnbindActionCancelled((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Movement, MovementCancelled);
        }
    }
}
