/*
 * Options for which way a character faces: toward the camera or toward its movement.
 */
namespace Code.Game.Gameplay.Player
{
    public enum OrientationMethod
    {
        TowardsCamera,
        TowardsMovement,
    }
}
