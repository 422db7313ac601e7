/*
 * Camera modes; TestingState switches the camera to OpenMovement when it is entered.
 */
namespace Code.Infrastructure.Camera
{
    public enum CameraMode
    {
        None, OpenMovement, BattleMode
    }
}
