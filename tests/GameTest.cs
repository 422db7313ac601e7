using System.Linq;
using Code;
using Code.Game.Cleaning.Player;
using Code.Game.Gameplay.Player;
using Code.Game.TestingLevel;
using Code.Infrastructure.App;
using Code.Infrastructure.Camera;
using Code.Infrastructure.SceneLoader;
using Cysharp.Threading.Tasks;
using Example;
using Reflex.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Tests
{
    /// <summary>The game booted as the example host boots it: the editor's Play with the project's asset stand-ins.</summary>
    public abstract class GameTest : EngineTest
    {
        protected GameTest()
        {
            ProjectAssets.Register();
            Editor.Play();
            // Player stays null until a PlayerControlsProvider exists; RunUntil fails after 600
            // frames and shows the log.
            RunUntil(() => Player != null && !Player.GetComponent<MovementController>().Freeze);
        }

        protected static Container Root => Container.RootContainer;
        protected static Container Testing => Root.Resolve<ISceneContainerManager>().ScenesContainers[SceneId.Testing];
        protected static AppStates AppState => Root.Resolve<AppStateMachine>().CurrentState;
        protected static CameraStateMachine CameraMachine => Root.Resolve<CameraStateMachine>();
        protected static Transform Camera => CameraMachine.Camera.transform;
        protected static Vector3 SpawnPoint => Testing.Resolve<TestingLevelData>().playerSpawnPoint.position;
        protected static GameObject Player => Object.FindAnyObjectByType<PlayerControlsProvider>()?.gameObject;
        /// <summary>
        /// Names come in the order FindObjectsByType returns them, and the sequence checks depend
        /// on that order.
        /// </summary>
        protected static string[] Buttons => Object.FindObjectsByType<Button>().Select(b => b.name).ToArray();

        protected T Await<T>(UniTask<T> task)
        {
            RunUntil(() => task.Status != UniTaskStatus.Pending);
            // GetResult rethrows a failed task's exception into the test.
            return task.GetAwaiter().GetResult();
        }

        protected void Await(UniTask task)
        {
            RunUntil(() => task.Status != UniTaskStatus.Pending);
            task.GetAwaiter().GetResult();
        }

        protected static InputAction Action(string path) => ProjectAssets.Input.FindAction(path);

        /// <summary>
        /// Single throws unless exactly one button has that name.
        /// </summary>
        protected static void Click(string button) =>
            Object.FindObjectsByType<Button>().Single(b => b.name == button).onClick.Invoke();

        protected static void Hold(string path, float x, float y, int frames)
        {
            Action(path).Hold(new Vector2(x, y));
            EngineLoop.Run(frames);
            Action(path).Release();
            // One further step lets the game see the release before the helper returns.
            EngineLoop.Step();
        }

        protected void EnterBattle()
        {
            Action("Debug/ToggleBattleMode").Press();
            // Waiting for Move as well means the player's decision panel is up, not only that the
            // state has switched.
            RunUntil(() => AppState == AppStates.BattleState && Buttons.Contains("Move"));
        }

        /// <summary>In the Move decision: looks down by pitch degrees, marks the floor there, selects and confirms.</summary>
        protected static void MarkAndConfirm(float pitch)
        {
            // Look input turns 0.1 degree per unit, so a pitch of 30 sends -300 for one frame. A
            // zero frame settles the camera before Select marks the floor.
            Hold("BattleMode/Watchment", 0, -pitch * 10f, 1);
            Hold("BattleMode/Watchment", 0, 0, 1);
            Action("BattleMode/Select").Press();
            Action("BattleMode/Confirm").Press();
            EngineLoop.Run(3);
        }
    }
}
