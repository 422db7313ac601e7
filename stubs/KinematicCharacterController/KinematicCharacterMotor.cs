// Stand-in for the Kinematic Character Controller asset's motor, kept plain: flat ground, no
// collisions. The motor registers with KinematicCharacterSystem while enabled, calls its
// ICharacterController in the order of an update (before, grounding, rotation, velocity, after),
// integrates velocity into its transient pose and is always stable on ground with normal up.
using System;
using UnityEngine;

namespace KinematicCharacterController
{
    public struct CharacterTransientGroundingReport
    {
        public bool FoundAnyGround;
        public bool IsStableOnGround;
        public Vector3 GroundNormal;
    }

    public struct HitStabilityReport
    {
    }

    public class KinematicCharacterMotor : MonoBehaviour
    {
        public CapsuleCollider Capsule;
        public Vector3 BaseVelocity;

        [NonSerialized] public ICharacterController CharacterController;
        [NonSerialized] public CharacterTransientGroundingReport GroundingStatus;
        [NonSerialized] public CharacterTransientGroundingReport LastGroundingStatus;

        public Vector3 TransientPosition { get; private set; }
        public Quaternion TransientRotation { get; private set; } = Quaternion.identity;
        public Vector3 CharacterUp => TransientRotation * Vector3.up;
        public Vector3 CharacterForward => TransientRotation * Vector3.forward;
        public Vector3 Velocity => BaseVelocity;

        private void Awake()
        {
            TransientPosition = transform.position;
            TransientRotation = transform.rotation;
        }

        private void OnEnable()
        {
            KinematicCharacterSystem.EnsureCreation();
            KinematicCharacterSystem.CharacterMotors.Add(this);
        }

        private void OnDisable() => KinematicCharacterSystem.CharacterMotors.Remove(this);

        public void SetTransientPosition(Vector3 newPosition) => TransientPosition = newPosition;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            TransientPosition = position;
            TransientRotation = rotation;
            transform.SetPositionAndRotation(position, rotation);
        }

        public Vector3 GetDirectionTangentToSurface(Vector3 direction, Vector3 surfaceNormal) =>
            Vector3.ProjectOnPlane(direction, surfaceNormal).normalized;

        /// <summary>Before-update hook, ground probing (always stable, flat) and the post-grounding hook.</summary>
        internal void ProbeGround(float deltaTime)
        {
            CharacterController.BeforeCharacterUpdate(deltaTime);
            LastGroundingStatus = GroundingStatus;
            GroundingStatus = new CharacterTransientGroundingReport { FoundAnyGround = true, IsStableOnGround = true, GroundNormal = Vector3.up };
            CharacterController.PostGroundingUpdate(deltaTime);
        }

        /// <summary>Rotation and velocity from the controller, the move itself and the after-update hook.</summary>
        internal void Move(float deltaTime)
        {
            Quaternion rotation = TransientRotation;
            CharacterController.UpdateRotation(ref rotation, deltaTime);
            TransientRotation = rotation;
            Vector3 velocity = BaseVelocity;
            CharacterController.UpdateVelocity(ref velocity, deltaTime);
            BaseVelocity = velocity;
            TransientPosition += BaseVelocity * deltaTime;
            CharacterController.AfterCharacterUpdate(deltaTime);
        }
    }
}
