/*
 * Data for a rigidbody hit during movement projection: hit point, effective normal, velocity and
 * stability.
 */
using UnityEngine;

namespace KinematicCharacterController
{
    public struct RigidbodyProjectionHit
    {
        public Rigidbody Rigidbody;
        public Vector3 HitPoint;
        public Vector3 EffectiveHitNormal;
        public Vector3 HitVelocity;
        public bool StableOnHit;
    }
}
