/*
 * A mover reports its goal position and goal rotation for each time step through out parameters.
 */
using UnityEngine;

namespace KinematicCharacterController
{
    public interface IMoverController
    {
        void UpdateMovement(out Vector3 goalPosition, out Quaternion goalRotation, float deltaTime);
    }
}
