/*
 * Camera state that moves the camera to a target transform every LateUpdate and turns it by
 * accumulated mouse look. Entering the state binds the Look action and leaving it unbinds the
 * action, so mouse deltas reach _mouseDelta only while the state is active. LateUpdate then folds
 * that delta into yaw and pitch angles. Nothing moves until SetTarget supplies a transform.
 */
using Code.Infrastructure.Camera;
using Code.Infrastructure.Camera.CameraStates;
using Code.Infrastructure.Generators;
using Code.Infrastructure.Input;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.Game.Gameplay.Player
{
    [State(typeof(CameraMode), typeof(CameraStateMachineContext), ManualInherit = true)]
    public partial class OpenMovementCameraState : BaseCameraState
    {
        private Transform _target;
        private Vector2 _mouseDelta;

        public OpenMovementCameraState(CameraStateMachineContext context) : base(context) { }

        /// <summary>
        /// Snaps the camera to the target's position and rotation at once and starts the look angles
        /// from that rotation; afterwards LateUpdate copies only the position.
        /// </summary>
        public void SetTarget(Transform target)
        {
            _target = target;
            Context.cameraLoadedData.Camera.transform.position = _target.position;
            Context.cameraLoadedData.Camera.transform.rotation = _target.rotation;

            var euler = _target.rotation.eulerAngles;
            _rotation.x = euler.y;
            _rotation.y = euler.x > 180 ? euler.x - 360 : euler.x;
        }

        #region Данные камеры

        // Текущие углы поворота: rotation.x - горизонтальный (рысканье, yaw),
        // rotation.y - вертикальный (тангаж, pitch)
        private Vector2 _rotation = Vector2.zero;

        // Чувствительность мыши по осям
        private readonly float _sensitivityX = 0.1f;
        private readonly float _sensitivityY = 0.1f;
        #endregion
        
        public override CameraMode MyState => CameraMode.OpenMovement;
        
        public override UniTask EnterState()
        {
            Context.InputService.BindActionPerformed((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Watchment, LookPerformed);
            Context.InputService.BindActionCancelled((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Watchment, LookCancelled);
            
            return UniTask.CompletedTask;
        }

        public override UniTask ExitState()
        {
            // The same method groups as in EnterState are passed, so the registered delegates
            // match and are removed.
            Context.InputService.UnbindActionPerformed((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Watchment, LookPerformed);
            Context.InputService.UnbindActionCancelled((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Watchment, LookCancelled);

            return UniTask.CompletedTask;
        }

        public override void Update()
        {
        }
        
        public override void LateUpdate()
        {
            if (_target is null) 
                return;
            
            Transform camTransform = Context.cameraLoadedData.Camera.transform;

            camTransform.position = _target.position;

            // Обработка ввода для управления обзором
            float mouseX = _mouseDelta.x * _sensitivityX;
            // A delta of (20, 10) gives mouseX 2 and mouseY 1. Yaw turns right by 2 degrees, and
            // pitch turns up by 1 degree because it is subtracted.
            float mouseY = _mouseDelta.y * _sensitivityY;

            // Обновляем накопительные углы (без Time.deltaTime, т.к. события ввода не зависят от времени)
            _rotation.x += mouseX; // горизонтальный поворот (рысканье)
            _rotation.y -= mouseY; // вертикальный поворот (тангаж), инвертирован

            // Ограничиваем вертикальный угол
            _rotation.y = Mathf.Clamp(_rotation.y, -90f, 90f);

            // Вычисляем локальное вращение камеры
            camTransform.localRotation = Quaternion.Euler(_rotation.y, _rotation.x, 0f);
        }
        

        private void LookCancelled(InputAction.CallbackContext obj)
        {
            // Zeroing on cancel stops the turn; otherwise the last performed delta is applied
            // again on every LateUpdate until a new event arrives.
            _mouseDelta = Vector2.zero;
        }

        private void LookPerformed(InputAction.CallbackContext obj)
        {
            _mouseDelta = obj.ReadValue<Vector2>();
        }
    }
}
