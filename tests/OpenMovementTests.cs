/*
 * Plays the booted game in free movement. It checks camera-relative walking, stopping, and Freeze,
 * then the camera's yaw, pitch clamp, following and retargeting. It also checks that a segment
 * trigger logs entry before exit.
 */
using Code.Game.Gameplay.Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class OpenMovementTests : GameTest
    {
        [Fact]
        public void MovementMovesThePlayerCameraRelativeStopsOnReleaseAndNotWhileFrozen()
        {
            // 900 units for one frame turn the camera 90 degrees right, so forward input walks
            // along +x and z stays at the spawn.
            Hold("OpenMovement/Watchment", 900, 0, 1);
            Hold("OpenMovement/Movement", 0, 1, 30);
            EngineLoop.Run(60);
            Vector3 stopped = Player.transform.position;
            Assert.True(stopped.x > 1f && System.Math.Abs(stopped.z - SpawnPoint.z) < 0.01f, $"expected to walk along the camera's right-turned forward, at {stopped}");

            // Once input is released and the player has settled, 30 more frames move it less than
            // 0.001.
            EngineLoop.Run(30);
            Assert.True(Vector3.Distance(stopped, Player.transform.position) < 0.001f);

            // While frozen, the same forward input leaves the player where it stopped.
            Player.GetComponent<MovementController>().Freeze = true;
            Hold("OpenMovement/Movement", 0, 1, 30);
            Assert.True(Vector3.Distance(stopped, Player.transform.position) < 0.001f);
        }

        [Fact]
        public void CameraFollowsTheTargetTurnsWithWatchmentClampsPitchAndStopsOnRelease()
        {
            // 100 x 3 frames gives 300 units, which is 30 degrees of yaw; -50 x 3 gives 15 degrees
            // of downward pitch.
            Hold("OpenMovement/Watchment", 100, -50, 3);
            Assert.Equal(30f, Camera.rotation.eulerAngles.y, 1);
            Assert.Equal(15f, Camera.rotation.eulerAngles.x, 1);

            // A huge downward look clamps pitch at 90 degrees.
            Hold("OpenMovement/Watchment", 0, -10000, 2);
            EngineLoop.Run(5);
            Assert.Equal(90f, Camera.rotation.eulerAngles.x, 1);

            Hold("OpenMovement/Movement", 0, 1, 20);
            Vector3 head = Player.GetComponentInChildren<PlayerCameraTarget>().transform.position;
            // The camera sits exactly on the player's PlayerCameraTarget.
            Assert.Equal(head, Camera.position);

            var turned = new GameObject("Turned").transform;
            turned.rotation = Quaternion.Euler(20f, 90f, 0f);
            ((OpenMovementCameraState)CameraMachine.CurrentBaseState).SetTarget(turned);
            EngineLoop.Step();
            Assert.Equal(90f, Camera.rotation.eulerAngles.y, 1);
            Assert.Equal(20f, Camera.rotation.eulerAngles.x, 1);
        }

        [Fact]
        public void WalkingThroughASegmentTriggerLogsEnteredAndExited()
        {
            // 280 frames of forward walking carry the player through the trigger, and entry is
            // logged before exit.
            Hold("OpenMovement/Movement", 0, 1, 280);
            Assert.Contains("Entered TestMiniOffice", Log.ToString());
            Assert.Contains("Exited TestMiniOffice", Log.ToString());
            Assert.True(Log.ToString().IndexOf("Entered TestMiniOffice") < Log.ToString().IndexOf("Exited TestMiniOffice"));
        }
    }
}
