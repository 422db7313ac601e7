/*
 * Drives a kinematic capsule character. It registers itself with the motor in Awake, and the motor
 * then calls back each tick for rotation, velocity, grounding changes and collider filtering.
 * Input arrives separately through SetInputs, either from the player as axes plus a camera
 * rotation or from AI as a ready vector plus a look rotation. It is cached in _moveInputVector and
 * _lookInputVector until the motor's next update reads it. Velocity follows a ground branch that
 * eases toward a target speed, or an air branch that accelerates and applies gravity and drag, and
 * queued AddVelocity pushes are added once at the end.
 */
using System.Collections.Generic;
using Alchemy.Inspector;
using KinematicCharacterController;
using LitMotion;
using LitMotion.Extensions;
using Unity.VisualScripting;
using UnityEngine;

namespace Code.Game.Gameplay.Player
{
    public class MovementController : MonoBehaviour, ICharacterController
    {
        public KinematicCharacterMotor Motor;
        /// <summary>
        /// While set, UpdateVelocity returns at once, so the motor keeps the previous velocity and
        /// queued AddVelocity pushes stay pending until it is cleared.
        /// </summary>
        [DoNotSerialize] public bool Freeze = false;

        [TabGroup("Stable Movement")] public float MaxStableMoveSpeed = 3f;
        [TabGroup("Stable Movement")] public float StableMovementSharpness = 15f;
        [TabGroup("Stable Movement")] public float OrientationSharpness = 10f;
        [TabGroup("Stable Movement")] public OrientationMethod OrientationMethod = OrientationMethod.TowardsCamera;

        /// <summary>
        /// Caps only the planar speed that air input can add; gravity and queued pushes are not
        /// limited by it.
        /// </summary>
        [TabGroup("Air Movement")] public float MaxAirMoveSpeed = 15f;
        [TabGroup("Air Movement")] public float AirAccelerationSpeed = 15f;
        [TabGroup("Air Movement")] public float Drag = 0.1f;

        [TabGroup("Jumping")] public BonusOrientationMethod BonusOrientationMethod = BonusOrientationMethod.None;
        [TabGroup("Jumping")] public float BonusOrientationSharpness = 10f;
        [TabGroup("Jumping")] public float BonusOrientationGravitySharpness = 0.01f;
        [TabGroup("Jumping")] public Vector3 Gravity = new(0, -30f, 0);

        [TabGroup("Misc")] public List<Collider> IgnoredColliders = new();

        private Vector3 _moveInputVector;
        private Vector3 _lookInputVector;
        /// <summary>
        /// Sum of AddVelocity calls since the last velocity update, consumed and reset there.
        /// </summary>
        private Vector3 _internalVelocityAdd = Vector3.zero;

        private Quaternion _tmpTransientRot;
        private MotionHandle _crouchTransition;

        /// <summary>
        /// The motor calls back into whatever CharacterController it holds, so this link is what
        /// makes the callback methods below run.
        /// </summary>
        private void Awake()
        {
            // Assign the characterController to the motor
            Motor.CharacterController = this;
        }

        /// <summary>
        ///     Handles processing inputs
        /// </summary>
        public void SetInputs(ref PlayerCharacterInputs inputs)
        {
            // Clamping keeps diagonal input from being faster: (1, 1) has length 1.414 and becomes
            // (0.707, 0.707).
            Vector3 moveInputVector = Vector3.ClampMagnitude(
                new Vector3(inputs.MoveAxisRight, 0f, inputs.MoveAxisForward), 1f);

            Vector3 cameraPlanarDirection =
                Vector3.ProjectOnPlane(inputs.CameraRotation * Vector3.forward, Motor.CharacterUp).normalized;
            // When the camera looks straight along CharacterUp its forward projects to zero
            // length, so the camera's up vector, which then lies in the plane, gives the heading
            // instead.
            if (cameraPlanarDirection.sqrMagnitude == 0f)
                cameraPlanarDirection = Vector3
                    .ProjectOnPlane(inputs.CameraRotation * Vector3.up, Motor.CharacterUp).normalized;
            Quaternion cameraPlanarRotation = Quaternion.LookRotation(cameraPlanarDirection, Motor.CharacterUp);

            // Rotating the local input by the camera heading makes forward follow the camera: with
            // the camera facing +X, input (0, 0, 1) becomes (1, 0, 0).
            _moveInputVector = cameraPlanarRotation * moveInputVector;

            switch (OrientationMethod)
            {
                case OrientationMethod.TowardsCamera:
                    _lookInputVector = cameraPlanarDirection;

                    break;
                case OrientationMethod.TowardsMovement:
                    // With no movement input this is zero, and UpdateRotation then keeps the
                    // current facing.
                    _lookInputVector = _moveInputVector.normalized;

                    break;
            }
        }

        /// <summary>
        /// Unlike the player path, MoveVector is used as given, with no clamp or camera rotation,
        /// and the look direction is always taken from Look whatever OrientationMethod is set.
        /// </summary>
        public void SetInputs(ref AICharacterInputs inputs)
        {
            Vector3 lookVector = Vector3.ProjectOnPlane(inputs.Look * Vector3.forward, Motor.CharacterUp).normalized;
            if (lookVector.sqrMagnitude == 0f)
                lookVector = Vector3.ProjectOnPlane(inputs.Look * Vector3.up, Motor.CharacterUp).normalized;

            _moveInputVector = inputs.MoveVector;
            _lookInputVector = lookVector;
        }

        /// <summary>
        ///     (Called by KinematicCharacterMotor during its update cycle)
        ///     This is called before the character begins its movement update
        /// </summary>
        public void BeforeCharacterUpdate(float deltaTime)
        {
            // This is called before the motor does anything
        }

        /// <summary>
        ///     (Called by KinematicCharacterMotor during its update cycle)
        ///     This is where you tell your character what its rotation should be right now.
        ///     This is the ONLY place where you should set the character's rotation
        /// </summary>
        public void UpdateRotation(ref Quaternion currentRotation, float deltaTime)
        {
            // The factor 1 - exp(-sharpness * deltaTime) keeps smoothing independent of frame
            // rate: with sharpness 10 and deltaTime 0.02 it is about 0.18, so each tick covers 18%
            // of the remaining angle. A zero look vector or zero sharpness leaves the facing
            // unchanged.
            if (_lookInputVector.sqrMagnitude > 0f && OrientationSharpness > 0f)
            {
                Vector3 smoothedLookInputDirection = Vector3.Slerp(Motor.CharacterForward, _lookInputVector,
                    1 - Mathf.Exp(-OrientationSharpness * deltaTime)).normalized;

                currentRotation = Quaternion.LookRotation(smoothedLookInputDirection, Motor.CharacterUp);
            }

            Vector3 currentUp = currentRotation * Vector3.up;
            if (BonusOrientationMethod == BonusOrientationMethod.TowardsGravity)
            {
                Vector3 smoothedGravityDir = Vector3.Slerp(currentUp, -Gravity.normalized,
                    1 - Mathf.Exp(-BonusOrientationSharpness * deltaTime));
                currentRotation = Quaternion.FromToRotation(currentUp, smoothedGravityDir) * currentRotation;
            }
            else if (BonusOrientationMethod == BonusOrientationMethod.TowardsGroundSlopeAndGravity)
            {
                if (Motor.GroundingStatus.IsStableOnGround)
                {
                    Vector3 initialCharacterBottomHemiCenter = Motor.TransientPosition + currentUp * Motor.Capsule.radius;

                    Vector3 smoothedGroundNormal = Vector3.Slerp(Motor.CharacterUp, Motor.GroundingStatus.GroundNormal,
                        1 - Mathf.Exp(-BonusOrientationSharpness * deltaTime));
                    currentRotation = Quaternion.FromToRotation(currentUp, smoothedGroundNormal) * currentRotation;

                    // Move the position to create a rotation around the bottom hemi center instead of around the pivot
                    Motor.SetTransientPosition(initialCharacterBottomHemiCenter +
                                               currentRotation * Vector3.down * Motor.Capsule.radius);
                }
                else
                {
                    // In the air the up axis leans toward the current velocity direction, at a
                    // rate scaled down by BonusOrientationGravitySharpness.
                    Vector3 smoothedGravityDir = Vector3.Slerp(currentUp, Motor.Velocity.normalized,
                        1 - Mathf.Exp(-BonusOrientationSharpness * deltaTime * BonusOrientationGravitySharpness));
                    currentRotation = Quaternion.FromToRotation(currentUp, smoothedGravityDir) *
                                      currentRotation;
                }
            }
            else
            {
                // With no bonus method the up axis is eased back toward world up, undoing any
                // tilt.
                Vector3 smoothedGravityDir = Vector3.Slerp(currentUp, Vector3.up,
                    1 - Mathf.Exp(-BonusOrientationSharpness * deltaTime));
                currentRotation = Quaternion.FromToRotation(currentUp, smoothedGravityDir) * currentRotation;
            }
        }

        /// <summary>
        ///     (Called by KinematicCharacterMotor during its update cycle)
        ///     This is where you tell your character what its velocity should be right now.
        ///     This is the ONLY place where you can set the character's velocity
        /// </summary>
        public void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
        {
            if (Freeze) return;

            // Ground movement replaces velocity with a smoothed target, while air movement adds to
            // the existing velocity, so momentum carries over only in the air.
            if (Motor.GroundingStatus.IsStableOnGround)
            {
                float currentVelocityMagnitude = currentVelocity.magnitude;

                Vector3 effectiveGroundNormal = Motor.GroundingStatus.GroundNormal;

                // Reorient velocity on slope
                currentVelocity =
                    Motor.GetDirectionTangentToSurface(currentVelocity, effectiveGroundNormal) *
                    currentVelocityMagnitude;

                // Calculate target velocity
                Vector3 inputRight = Vector3.Cross(_moveInputVector, Motor.CharacterUp);
                // Crossing the input with up gives its right axis, and crossing the ground normal
                // with that lays the input along the slope while keeping its strength. On flat
                // ground with up (0, 1, 0) and input (0, 0, 1), right is (-1, 0, 0) and the result
                // is (0, 0, 1); at MaxStableMoveSpeed 3 the target is (0, 0, 3).
                Vector3 reorientedInput =
                    Vector3.Cross(effectiveGroundNormal, inputRight).normalized * _moveInputVector.magnitude;
                // The target is approached exponentially: with StableMovementSharpness 15 and
                // deltaTime 0.02 each tick closes about 26% of the gap. Zero input makes the
                // target zero, so the character slows to a stop.
                Vector3 targetMovementVelocity = reorientedInput * MaxStableMoveSpeed;

                // Smooth movement Velocity
                currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity,
                    1 - Mathf.Exp(-StableMovementSharpness * deltaTime));
            }
            // Air movement
            else
            {
                // Add move input
                if (_moveInputVector.sqrMagnitude > 0f)
                {
                    // At full input, AirAccelerationSpeed 15 and deltaTime 0.02, this adds 0.3
                    // units per second each tick.
                    Vector3 addedVelocity = _moveInputVector * (AirAccelerationSpeed * deltaTime);

                    Vector3 currentVelocityOnInputsPlane = Vector3.ProjectOnPlane(currentVelocity, Motor.CharacterUp);

                    // Limit air velocity from inputs
                    if (currentVelocityOnInputsPlane.magnitude < MaxAirMoveSpeed)
                    {
                        // clamp addedVel to make total vel not exceed max vel on inputs plane
                        Vector3 newTotal = Vector3.ClampMagnitude(
                            currentVelocityOnInputsPlane + addedVelocity, MaxAirMoveSpeed);
                        // Only the part that fits under the cap is kept: at a planar speed of 14.9
                        // with 0.3 added in the same direction, the total is clamped to 15 and the
                        // added velocity becomes 0.1.
                        addedVelocity = newTotal - currentVelocityOnInputsPlane;
                    }
                    else
                    {
                        // Make sure added vel doesn't go in the direction of the already-exceeding velocity
                        if (Vector3.Dot(currentVelocityOnInputsPlane, addedVelocity) > 0f)
                            addedVelocity =
                                Vector3.ProjectOnPlane(addedVelocity, currentVelocityOnInputsPlane.normalized);
                    }

                    // Prevent air-climbing sloped walls
                    if (Motor.GroundingStatus.FoundAnyGround)
                    {
                        // Reached when ground was found but is not stable, such as a steep slope.
                        // If the push heads along the resulting motion, its horizontal part along
                        // the slope's facing is removed.
                        if (Vector3.Dot(currentVelocity + addedVelocity, addedVelocity) > 0f)
                        {
                            // Crossing up with the ground normal, then again with up, yields the
                            // horizontal direction the slope faces, with no vertical part.
                            Vector3 perpenticularObstructionNormal =
                                Vector3.Cross(
                                    Vector3.Cross(Motor.CharacterUp, Motor.GroundingStatus.GroundNormal),
                                    Motor.CharacterUp).normalized;
                            addedVelocity = Vector3.ProjectOnPlane(addedVelocity, perpenticularObstructionNormal);
                        }
                    }


                    currentVelocity += addedVelocity;
                }

                // Gravity
                currentVelocity += Gravity * deltaTime;

                // Drag
                currentVelocity *= (1f / (1f + (Drag * deltaTime)));
            }


            // Take into account additive velocity
            if (_internalVelocityAdd.sqrMagnitude > 0f)
            {
                // Applied in both branches and only once, since the buffer is cleared right after.
                // Gravity and drag above act only in the air; drag scales every component by 1 /
                // (1 + Drag * deltaTime), which is 1 / 1.002 at the defaults with deltaTime 0.02.
                currentVelocity += _internalVelocityAdd;
                _internalVelocityAdd = Vector3.zero;
            }
        }

        /// <summary>
        ///     (Called by KinematicCharacterMotor during its update cycle)
        ///     This is called after the character has finished its movement update
        /// </summary>
        public void AfterCharacterUpdate(float deltaTime)
        {
            // This is called after the motor has finished everything in its update
        }

        /// <summary>
        ///     This is called after the motor has finished its ground probing, 
        ///     but before PhysicsMover/Velocity/etc.... handling.
        /// </summary>
        public void PostGroundingUpdate(float deltaTime)
        {
            // Handle landing and leaving ground
            if (Motor.GroundingStatus.IsStableOnGround && !Motor.LastGroundingStatus.IsStableOnGround)
                OnLanded();

            else if (!Motor.GroundingStatus.IsStableOnGround && Motor.LastGroundingStatus.IsStableOnGround)
                OnLeaveStableGround();
        }

        /// <summary>
        ///     (Called by KinematicCharacterMotor during its update cycle)
        ///     This tells us if we want to consider this potential hit as a valid ground for the motor
        /// </summary>
        public bool IsColliderValidForCollisions(Collider coll)
        {
            // Only colliders listed in IgnoredColliders are rejected; the empty-list check just
            // skips the linear Contains search.
            if (IgnoredColliders.Count == 0)
            {
                return true;
            }

            if (IgnoredColliders.Contains(coll))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///     (Called by KinematicCharacterMotor during its update cycle)
        ///     This is called when the motor's ground probing detects a ground hit
        /// </summary>
        public void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint,
            ref HitStabilityReport hitStabilityReport)
        {
            // We can check if the hit ground is stable based on the Motor's settings
            // and check if this is a stable ground based on the user's custom logic.

            // You can use this function to access details about the hit, like the hit
            // normal and the direction of the motion when the hit was detected.
        }

        /// <summary>
        ///     (Called by KinematicCharacterMotor during its update cycle)
        ///     This is called when the motor's movement logic detects a hit
        /// </summary>
        public void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint,
            ref HitStabilityReport hitStabilityReport)
        {
            // You can use this function to access details about the hit, like the hit
            // normal and the direction of the motion when the hit was detected.
        }

        /// <summary>
        /// Pushes are summed rather than set, so calls made between motor updates stack and are
        /// applied together.
        /// </summary>
        public void AddVelocity(Vector3 velocity)
        {
            _internalVelocityAdd += velocity;
        }

        public void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint,
            Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport)
        {
        }

        protected void OnLanded()
        {
        }

        protected void OnLeaveStableGround()
        {
        }

        public void OnDiscreteCollisionDetected(Collider hitCollider)
        {
        }

    }

}
