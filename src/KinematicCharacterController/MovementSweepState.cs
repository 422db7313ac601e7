/*
 * Stages of a movement sweep as it meets its first hit, creases and corners.
 */
namespace KinematicCharacterController
{
    public enum MovementSweepState
    {
        Initial, AfterFirstHit, FoundBlockingCrease, FoundBlockingCorner
    }
}
