/*
 * How the character interacts with rigidbodies: none, kinematic, or simulated dynamic.
 */
namespace KinematicCharacterController
{
    public enum RigidbodyInteractionType
    {
        None, Kinematic, SimulatedDynamic
    }
}
