/*
 * Movement, Watchment and Interact actions of the OpenMovement input map.
 */
namespace Code.Infrastructure.Input
{
    public enum OpenMovementActions
    {
        Movement,
        Watchment,
        Interact
    }
}
