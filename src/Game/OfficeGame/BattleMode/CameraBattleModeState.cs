/*
 * Runs a free-flying camera for battle mode: input callbacks bound in EnterState store the latest
 * move, look and right-button values in fields, and LateUpdate turns them into yaw, pitch and a
 * collision-aware position every frame. Movement runs in two steps over the same sphere radius.
 * Depenetrate pushes the camera out of any geometry it already overlaps, then CollideAndSlide
 * sweeps the move and slides along walls and corners. EnterState must run before LateUpdate,
 * because it seeds the angles from the camera and creates the trigger sphere that the penetration
 * checks need. ExitState unbinds the same handlers.
 */
using Code.Infrastructure.Camera;
using Code.Infrastructure.Camera.CameraStates;
using Code.Infrastructure.Generators;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Game.OfficeGame.BattleMode
{
    [State(typeof(CameraMode), typeof(CameraStateMachineContext), ManualInherit = true)]
    public partial class CameraBattleModeState : BaseCameraState
    {
        /// <summary>
        /// Holds the latest look input and is reapplied in every LateUpdate until the look action
        /// cancels and zeroes it.
        /// </summary>
        private Vector2 _mouseDelta;
        /// <summary>
        /// Latest Movement input: x strafes along the camera's right axis and y moves along its
        /// forward axis; it is zeroed when the action is cancelled.
        /// </summary>
        private Vector2 _movement;
        private float _verticalMovement;

        // Keep a small gap to prevent floating-point penetration on the next frame.
        private const float SKIN_WIDTH = 0.015f;
        /// <summary>
        /// Caps the sweeps per frame: the first hit slides along the wall, the second slides along
        /// the corner crease, and the third stops the move.
        /// </summary>
        private const int MAX_SLIDE_BOUNCES = 3;

        // A dummy collider used to evaluate overlaps and penetrations accurately.
        private SphereCollider _dummySphere;

        /// <summary>
        /// When true, look input turns the camera only while the right button is held; when false,
        /// the camera always turns.
        /// </summary>
        public bool battleDeciding = false;
        private bool _rightClickHold = false;
        /// <summary>
        /// x is yaw in degrees, y is pitch in degrees, and pitch is kept within ±89.9 so the camera
        /// never flips over the vertical.
        /// </summary>
        private Vector2 _rotation = Vector2.zero;

        private float _sensitivityX = 0.1f;
        private float _sensitivityY = 0.1f;
        private float _moveSpeed = 12f;
        /// <summary>
        /// One radius serves the overlap query, the sweep and the dummy collider, so all three
        /// agree on the camera's size.
        /// </summary>
        private float _cameraRadius = 0.25f;
        /// <summary>
        /// ~0 sets every bit, so every layer blocks the camera by default.
        /// </summary>
        private LayerMask _obstacleMask = ~0;

        // Reusable buffer for deterministic collision checking.
        private readonly Collider[] _overlapBuffer = new Collider[8];

        public CameraBattleModeState(CameraStateMachineContext context) : base(context)
        {
        }

        public override CameraMode MyState => CameraMode.BattleMode;

        public override UniTask EnterState()
        {
            // Each handler bound here is unbound with the same method in ExitState; otherwise it
            // would keep writing these fields after the mode is left.
            Context.InputService.BindActionPerformed((int)Infrastructure.Input.ActionMappings.BattleMode, (int)Infrastructure.Input.BattleModeActions.Movement, SetMovement);
            Context.InputService.BindActionCancelled((int)Infrastructure.Input.ActionMappings.BattleMode, (int)Infrastructure.Input.BattleModeActions.Movement, ResetMovement);
            
            Context.InputService.BindActionPerformed((int)Infrastructure.Input.ActionMappings.BattleMode, (int)Infrastructure.Input.BattleModeActions.Watchment, LookPerformed);
            Context.InputService.BindActionCancelled((int)Infrastructure.Input.ActionMappings.BattleMode, (int)Infrastructure.Input.BattleModeActions.Watchment, LookCancelled);
            
            Context.InputService.BindActionPerformed((int)Infrastructure.Input.ActionMappings.BattleMode, (int)Infrastructure.Input.BattleModeActions.RightClick, RightClickPerformed);
            Context.InputService.BindActionCancelled((int)Infrastructure.Input.ActionMappings.BattleMode, (int)Infrastructure.Input.BattleModeActions.RightClick, RightClickCancelled);

            var camTransform = Context.cameraLoadedData.Camera.transform;

            // Seeding the angles from the current camera lets the first frame continue from the
            // existing view without a snap.
            var euler = camTransform.rotation.eulerAngles;
            _rotation.x = euler.y;
            // eulerAngles gives pitch in 0..360, so a pitch of 350 becomes -10 here, which lets
            // the signed ±89.9 clamp work.
            _rotation.y = euler.x > 180 ? euler.x - 360 : euler.x;

            // Any near plane of 0.25 or more is replaced with 0.05. The plane then sits inside the
            // collision sphere, so geometry the camera rests against is not cut away.
            if (Context.cameraLoadedData.Camera.nearClipPlane >= _cameraRadius)
            {
                Context.cameraLoadedData.Camera.nearClipPlane = 0.05f;
            }

            // Depenetrate passes this collider to ComputePenetration, so it must exist before the
            // first LateUpdate.
            EnsureDummySphere(camTransform);

            return UniTask.CompletedTask;
        }

        public override UniTask ExitState()
        {
            Context.InputService.UnbindActionPerformed((int)Infrastructure.Input.ActionMappings.BattleMode, (int)Infrastructure.Input.BattleModeActions.Movement, SetMovement);
            Context.InputService.UnbindActionCancelled((int)Infrastructure.Input.ActionMappings.BattleMode, (int)Infrastructure.Input.BattleModeActions.Movement, ResetMovement);
            
            Context.InputService.UnbindActionPerformed((int)Infrastructure.Input.ActionMappings.BattleMode, (int)Infrastructure.Input.BattleModeActions.Watchment, LookPerformed);
            Context.InputService.UnbindActionCancelled((int)Infrastructure.Input.ActionMappings.BattleMode, (int)Infrastructure.Input.BattleModeActions.Watchment, LookCancelled);
            
            Context.InputService.UnbindActionPerformed((int)Infrastructure.Input.ActionMappings.BattleMode, (int)Infrastructure.Input.BattleModeActions.RightClick, RightClickPerformed);
            Context.InputService.UnbindActionCancelled((int)Infrastructure.Input.ActionMappings.BattleMode, (int)Infrastructure.Input.BattleModeActions.RightClick, RightClickCancelled);
            
            return UniTask.CompletedTask;
        }

        private void SetMovement(UnityEngine.InputSystem.InputAction.CallbackContext obj) =>
            _movement = obj.ReadValue<Vector2>();

        private void ResetMovement(UnityEngine.InputSystem.InputAction.CallbackContext obj) =>
            _movement = Vector2.zero;
        
        private void LookCancelled(UnityEngine.InputSystem.InputAction.CallbackContext obj) =>
            _mouseDelta = Vector2.zero;
        
        private void LookPerformed(UnityEngine.InputSystem.InputAction.CallbackContext obj) =>
            _mouseDelta = obj.ReadValue<Vector2>();

        private void RightClickCancelled(UnityEngine.InputSystem.InputAction.CallbackContext obj) => _rightClickHold = false;
        private void RightClickPerformed(UnityEngine.InputSystem.InputAction.CallbackContext obj) => _rightClickHold = true;

        public override void Update()
        {
        }

        public override void LateUpdate()
        {
            var camTransform = Context.cameraLoadedData.Camera.transform;
            // Unscaled time keeps the camera's speed unchanged when Time.timeScale is changed or
            // set to zero.
            var deltaTime = Time.unscaledDeltaTime;

            // Rotation Logic
            if (!battleDeciding || _rightClickHold)
            {
                _rotation.x += _mouseDelta.x * _sensitivityX;
                _rotation.y -= _mouseDelta.y * _sensitivityY;
                _rotation.y = Mathf.Clamp(_rotation.y, -89.9f, 89.9f);

                camTransform.rotation = Quaternion.Euler(_rotation.y, _rotation.x, 0f);
            }

            // Movement Logic (WASD)
            Vector3 intent = camTransform.forward * _movement.y + camTransform.right * _movement.x;
            
            // Normalize intent if moving diagonally to prevent faster speeds
            if (intent.sqrMagnitude > 1.0f) intent.Normalize();

            // Depenetration runs before the sweep because Physics.SphereCast does not report
            // colliders the sphere already overlaps at its start, so a camera left inside geometry
            // would pass through it.
            Vector3 targetPos = camTransform.position;

            // Unstuck / Depenetrate (De-overlap before moving)
            targetPos = Depenetrate(targetPos);

            // The sweep is skipped when there is no input, but depenetration has already run, so
            // an idle camera is still pushed out of geometry.
            if (intent.sqrMagnitude > 0.0001f)
            {
                // Scale intent by speed and time
                Vector3 intendedMove = intent * (_moveSpeed * deltaTime);

                // Collide and Slide (Bouncing down corridors)
                targetPos = CollideAndSlide(targetPos, intendedMove);
            }

            camTransform.position = targetPos;
        }

        /// <summary>
        /// Resolves any existing overlaps to prevent jitter from unity floating point errors, taking
        /// the rotation of the overlapped geometry into account.
        /// </summary>
        private Vector3 Depenetrate(Vector3 position)
        {
            // Trigger colliders are ignored, and only as many overlaps as the 8-slot buffer holds
            // are corrected in one call.
            int count = Physics.OverlapSphereNonAlloc(
                position,
                _cameraRadius,
                _overlapBuffer,
                _obstacleMask,
                QueryTriggerInteraction.Ignore);

            for (int i = 0; i < count; i++)
            {
                var col = _overlapBuffer[i];
                if (col == _dummySphere) continue;

                // This gives the shortest push out of the collider, taking its rotation into
                // account. Each push adds the skin, so an overlap of 0.1 moves the camera 0.115.
                // Position accumulates, so each later collider is tested at the pushed position.
                if (Physics.ComputePenetration(
                        _dummySphere, position, Quaternion.identity, 
                        col, col.transform.position, col.transform.rotation, 
                        out Vector3 direction, out float distance))
                {
                    position += direction * (distance + SKIN_WIDTH);
                }
            }

            return position;
        }

        /// <summary>
        /// Performs a sphere cast to detect movement into obstacles.
        /// If blocked, it projects the remaining velocity onto the obstacle's plane for a smooth slide.
        /// </summary>
        private Vector3 CollideAndSlide(Vector3 position, Vector3 displacement)
        {
            Vector3 remainingDisplacement = displacement;
            Vector3 lastNormal = Vector3.zero;

            for (int bounce = 0; bounce < MAX_SLIDE_BOUNCES; bounce++)
            {
                float distanceToTravel = remainingDisplacement.magnitude;

                // If we are essentially standing still, stop bouncing
                if (distanceToTravel < 0.0001f)
                    break;

                // Unit direction of the sweep; the guard above keeps this division away from zero.
                Vector3 moveDelta = remainingDisplacement / distanceToTravel;

                // The cast is lengthened by the skin so that a wall lying within the skin beyond
                // the move is still caught.
                if (Physics.SphereCast(position, _cameraRadius, moveDelta, out var hit, distanceToTravel + SKIN_WIDTH, _obstacleMask, QueryTriggerInteraction.Ignore))
                {
                    // Move as close to the wall as possible, leaving a skin gap
                    float safeDistance = Mathf.Max(0f, hit.distance - SKIN_WIDTH);
                    position += moveDelta * safeDistance;

                    // Example: at 12 units/s and a 0.016 s frame the move is 0.192. A hit at 0.1
                    // gives a safe distance of 0.085, a fraction of about 0.443, and a remaining
                    // move of about 0.107 along the original direction.
                    float fractionTraveled = safeDistance / distanceToTravel;
                    Vector3 remainingVelocity = remainingDisplacement * (1f - fractionTraveled);

                    if (bounce == 0)
                    {
                        // First collision: project onto the wall plane for smooth sliding
                        remainingDisplacement = Vector3.ProjectOnPlane(remainingVelocity, hit.normal);
                        // The first wall's normal is kept so a second hit can build the crease
                        // between the two walls.
                        lastNormal = hit.normal;
                    }
                    else if (bounce == 1)
                    {
                        // Second collision (e.g., entering a corner):
                        // Project along the crease of the two walls to prevent getting stuck
                        Vector3 crease = Vector3.Cross(lastNormal, hit.normal).normalized;
                        // The cross product of the two normals runs along the line where the walls
                        // meet. If the normals are parallel, the crease is zero, the remainder
                        // becomes zero, and the next pass stops.
                        remainingDisplacement = crease * Vector3.Dot(remainingVelocity, crease);
                    }
                    else
                    {
                        // Too many collisions, stop moving to prevent vibrating
                        break; 
                    }
                }
                else
                {
                    // Path is clear, commit the movement and break the loop
                    position += remainingDisplacement;
                    break;
                }
            }

            return position;
        }

        /// <summary>
        /// Ensures the dummy collider is set up correctly so we don't fight our own components.
        /// </summary>
        private void EnsureDummySphere(Transform camTransform)
        {
            // The collider is looked up or created only once, and later entries into the state
            // reuse it.
            if (_dummySphere != null) return;
            
            _dummySphere = camTransform.GetComponent<SphereCollider>();
            if (_dummySphere == null)
            {
                _dummySphere = camTransform.gameObject.AddComponent<SphereCollider>();
            }
            
            _dummySphere.radius = _cameraRadius;
            // A trigger is skipped by the obstacle queries above, which ignore triggers, so the
            // camera's own collider never blocks itself.
            _dummySphere.isTrigger = true;
        }

    }
}
