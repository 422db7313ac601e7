/*
 * Callbacks that a character controller supplies to the kinematic motor. Rotation and velocity are
 * passed by ref, so the implementer writes the new values in place. Three hooks receive the delta
 * time: one before the update, one after grounding and one after the update. Collider filtering
 * and the hit callbacks decide which colliders count and can change a hit's stability report
 * through its ref parameter.
 */
using UnityEngine;

namespace KinematicCharacterController
{
    public interface ICharacterController
    {
        void UpdateRotation(ref Quaternion currentRotation, float deltaTime);
        void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime);
        void BeforeCharacterUpdate(float deltaTime);
        void PostGroundingUpdate(float deltaTime);
        void AfterCharacterUpdate(float deltaTime);
        bool IsColliderValidForCollisions(Collider coll);
        void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);
        void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);
        void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport);
        void OnDiscreteCollisionDetected(Collider hitCollider);
    }
}
