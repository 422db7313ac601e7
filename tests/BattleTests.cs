/*
 * Drives the booted game into battle mode with the Debug/ToggleBattleMode action and checks the
 * result from outside. Each test presses or holds input actions, clicks panel buttons by name and
 * steps the engine loop. It then reads scene objects, the Testing container and the captured log.
 * The timeline only runs once every actor has chosen, so several tests click a second button for
 * the other actor before waiting.
 */
using System;
using System.Linq;
using Code.Game.Cleaning.Player;
using Code.Infrastructure.App;
using Code.Infrastructure.Camera;
using Code.Infrastructure.SceneLoader;
using Code.OfficeGame.BattleMode.Actions;
using Code.OfficeGame.BattleMode.Actions.HoloCopy;
using Code.OfficeGame.BattleMode.Actions.Player;
using Code.OfficeGame.BattleMode.UI;
using Code.OfficeGame.Player;
using KinematicCharacterController;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class BattleTests : GameTest
    {
        private static PlayerDecisionMarker Marker => Testing.Resolve<PlayerDecisionMarker>();
        /// <summary>
        /// The one timeline actor that is not the player; Single throws if there is none or more
        /// than one.
        /// </summary>
        private static EntityTimelineActor Opponent => Object.FindObjectsByType<EntityTimelineActor>().Single(a => a.gameObject != Player);
        /// <summary>
        /// Texts of every Text object found; the Move test's Single() needs exactly one to exist at
        /// that point.
        /// </summary>
        private static string[] TimelineRows => Object.FindObjectsByType<Text>().Select(t => t.text).ToArray();

        [Fact]
        public void ToggleIntoBattleStepsPhysicsByScriptAndHandsControlToTheTimeline()
        {
            EnterBattle();
            // Battle hands stepping to script: physics stops running in FixedUpdate and the
            // character system stops auto-simulating.
            Assert.Equal(SimulationMode.Script, Physics.simulationMode);
            Assert.False(KinematicCharacterSystem.Settings.AutoSimulation);
            Assert.False(Testing.Resolve<PlayerControlsProvider>().enabled);
            Assert.False(Testing.Resolve<EntityAnimator>().Animator.enabled);
            Assert.All(Object.FindObjectsByType<EntityTimelineActor>(), actor => Assert.False(actor.animator.enabled));
            Assert.Equal(CameraMode.BattleMode, CameraMachine.CurrentState);
            Assert.True(Testing.Resolve<BattleTimelinePanel>().gameObject.activeSelf);
        }

        [Fact]
        public void BattleCameraFliesLooksOnlyWithRightClickWhileDecidingAndSlidesOnTheFloor()
        {
            EnterBattle();
            Vector3 start = Camera.position;
            Hold("BattleMode/Movement", 0, 1, 10);
            // Forward input held for 10 frames moves the camera 2 units along z; precision 1
            // compares to one decimal place.
            Assert.Equal(start.z + 2f, Camera.position.z, 1);

            // Without RightClick held, look input leaves yaw at 0. Once it is held, and it stays
            // held from here on, 100 units for 3 frames turn the camera 30 degrees.
            Hold("BattleMode/Watchment", 100, 0, 3);
            Assert.Equal(0f, Camera.rotation.eulerAngles.y, 1);
            Action("BattleMode/RightClick").Hold();
            Hold("BattleMode/Watchment", 100, 0, 3);
            Assert.Equal(30f, Camera.rotation.eulerAngles.y, 1);

            // One large downward look points the camera at the floor. Forward input then descends
            // until it is below 0.3, and 10 more frames keep it between 0.25 and 0.3 while it
            // still gains over 1 unit of z.
            Hold("BattleMode/Watchment", 0, -450, 1);
            Action("BattleMode/Movement").Hold(new Vector2(0, 1));
            RunUntil(() => Camera.position.y < 0.3f);
            float z = Camera.position.z;
            EngineLoop.Run(10);
            Assert.InRange(Camera.position.y, 0.25f, 0.3f);
            Assert.True(Camera.position.z > z + 1f, $"expected to slide along the floor from z {z}, at {Camera.position}");
            Action("BattleMode/Movement").Release();

            // A camera forced below that band is lifted back into it within one step.
            Camera.position = new Vector3(Camera.position.x, 0.1f, Camera.position.z);
            EngineLoop.Step();
            Assert.InRange(Camera.position.y, 0.25f, 0.3f);
        }

        [Fact]
        public void DecisionPanelOffersTheActorsActionsAndACancelReturnsToIt()
        {
            EnterBattle();
            // The player's first decision, in button order.
            Assert.Equal(new[] { "Move", "Wait", "PlayerAttackMMA", "Stugger" }, Buttons);
            Click("Move");
            EngineLoop.Run(2);
            Assert.Empty(Buttons);
            Assert.True(Marker.gameObject.activeSelf);

            Action("BattleMode/Cancel").Press();
            RunUntil(() => Buttons.Contains("Move"));
            Assert.False(Marker.gameObject.activeSelf);
        }

        [Fact]
        public void MoveStaysDecidingWhenTooCloseThenWalksTheMarkedPathInItsFrames()
        {
            EnterBattle();
            Click("Move");
            EngineLoop.Run(2);
            // Confirming at once does not commit the move: the marker stays up and no buttons come
            // back.
            Action("BattleMode/Confirm").Press();
            EngineLoop.Run(3);
            Assert.True(Marker.gameObject.activeSelf);
            Assert.Empty(Buttons);

            MarkAndConfirm(30f);
            Vector3 target = Marker.transform.position;
            // The marked floor point is logged as a hit at the marker's exact position.
            Assert.Contains($"Hit {target}", Log.ToString());
            // Expected row length: the distance minus a 0.15 stop radius, at 3/60 units per frame,
            // rounded up. A 4.15 unit walk gives 4 / 0.05 = 80 frames.
            int frames = (int)Math.Ceiling((Vector3.Distance(SpawnPoint, target) - 0.15f) / (3f / 60f));
            Assert.Contains($"{frames} frames", TimelineRows.Single());

            // Wait answers the remaining decision, so the move plays out until MovementFinished is
            // logged; the check ignores height.
            Click("Wait");
            RunUntil(() => Log.ToString().Contains("MovementFinished"));
            Vector3 reached = Player.transform.position - target;
            Assert.True(new Vector3(reached.x, 0, reached.z).magnitude <= 0.15f);
        }

        [Fact]
        public void WaitTakes120TicksAndEveryFinishedActorDecidesAgain()
        {
            EnterBattle();
            Click("Wait");
            // After the player's Wait, the panel offers the other actor's options.
            RunUntil(() => Buttons.SequenceEqual(new[] { "Wait", "Stugger" }));
            Click("Wait");
            int frames = 0;
            // frames counts condition calls, one before each step plus one in RunUntil's final
            // assert, so 120 steps read as 122.
            RunUntil(() => { frames++; return Buttons.Contains("Move"); });
            Assert.InRange(frames, 120, 123);
            // Both actors' rows show a 120-frame Wait.
            Assert.Equal(2, TimelineRows.Count(row => row.EndsWith(": 120 frames")));
        }

        [Fact]
        public void AttackPreviewsCancelsAndHitsTheOtherActorIntoStugger()
        {
            // The player is placed 2.8 units ahead before battle, close enough for the attack to
            // reach the other actor.
            Testing.Resolve<KinematicCharacterMotor>().SetPositionAndRotation(new Vector3(0, 0, 2.8f), Quaternion.identity);
            EnterBattle();
            Click("PlayerAttackMMA");
            EngineLoop.Run(5);
            // The attack preview is a HoloCop copy. After it is moved and cancelled, it is gone,
            // and its motor was last set to the player's position.
            var copy = Object.FindAnyObjectByType<HoloCop>().GetComponent<KinematicCharacterMotor>();
            copy.SetPositionAndRotation(new Vector3(5, 0, 5), Quaternion.identity);
            Action("BattleMode/Cancel").Press();
            RunUntil(() => Object.FindAnyObjectByType<HoloCop>() == null);
            Assert.Equal(Player.transform.position, copy.TransientPosition);

            Click("PlayerAttackMMA");
            EngineLoop.Run(5);
            // Confirm commits the attack. The other actor then decides, and its Wait lets the
            // timeline run until the hit is logged.
            Action("BattleMode/Confirm").Press();
            RunUntil(() => Buttons.Contains("Stugger"));
            Click("Wait");
            RunUntil(() => Log.ToString().Contains("HurtBox на 10-м кадре! Урон: 10"));
            Assert.IsType<BattleActionStugger>(Opponent.CurrentAction);
        }

        [Fact]
        public void ToggleBackRestoresTestingWithoutRebuildingIt()
        {
            EnterBattle();
            // A second toggle returns to Testing. The scene is still loaded and holds one player,
            // not a rebuilt one, and free movement works again.
            Action("Debug/ToggleBattleMode").Press();
            RunUntil(() => AppState == AppStates.Testing);
            EngineLoop.Run(5);
            Assert.Equal(SimulationMode.FixedUpdate, Physics.simulationMode);
            Assert.True(KinematicCharacterSystem.Settings.AutoSimulation);
            Assert.True(Testing.Resolve<PlayerControlsProvider>().enabled);
            Assert.All(Object.FindObjectsByType<EntityTimelineActor>(), actor => Assert.True(actor.animator.enabled));
            Assert.False(Testing.Resolve<BattleTimelinePanel>().gameObject.activeSelf);
            Assert.True(Root.Resolve<ISceneLoader>().GetScene(SceneId.Testing).isLoaded);
            Assert.Single(Object.FindObjectsByType<PlayerControlsProvider>());

            Hold("OpenMovement/Movement", 0, 1, 20);
            Assert.True(Player.transform.position.z > SpawnPoint.z + 0.5f);
        }
    }
}
