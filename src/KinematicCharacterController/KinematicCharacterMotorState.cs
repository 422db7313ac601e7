/*
 * Serializable snapshot of a kinematic character motor. It holds the pose, the base velocity, the
 * forced-ungrounding flag and its timer, the grounding results, and the attached rigidbody with
 * its velocity.
 */
using System;
using UnityEngine;

namespace KinematicCharacterController
{
    [Serializable]
    public struct KinematicCharacterMotorState
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 BaseVelocity;
        public bool MustUnground;
        public float MustUngroundTime;
        public bool LastMovementIterationFoundAnyGround;
        public CharacterTransientGroundingReport GroundingStatus;
        public Rigidbody AttachedRigidbody;
        public Vector3 AttachedRigidbodyVelocity;
    }
}
