/*
 * Checks how the game starts. In the editor, play mode must begin from the Bootstrap scene, or the
 * editor logs its missing path. After boot, the tests check the logged bindings, the camera and
 * canvas setup, the Testing app state, the loaded scenes and the player's placement. They also
 * check the layers the map import assigns and the text logged by an interaction.
 */
using System.Linq;
using Code;
using Code.Game.Gameplay.Player;
using Code.Game.OfficeGame.Entities;
using Code.Game.OfficeGame.Location;
using Code.Infrastructure.App;
using Code.Infrastructure.Camera;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.UI;
using Code.OfficeGame.BattleMode.Actions.Player;
using Code.OfficeGame.BattleMode.UI;
using Example;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class EditorStartTests : EngineTest
    {
        [Fact]
        public void StartFromBootstrapPicksTheBootstrapSceneOrLogsWhenItIsMissing()
        {
            // Before ProjectAssets.Register, Play must fail and name the missing scene path. After
            // registering, the start scene must be Bootstrap.
            Assert.False(Editor.Play());
            Assert.Contains("Could not find scene at Assets/Infrastructure/Bootstrap.unity", Log.ToString());

            ProjectAssets.Register();
            Editor.Play();
            Assert.Equal("Bootstrap", EditorSceneManager.playModeStartScene.name);
        }
    }

    public class BootTests : GameTest
    {
        [Fact]
        public void BootLoadsEveryConfigGivesTheCanvasTheCameraAndEntersTesting()
        {
            Assert.Contains("Bindings installation", Log.ToString());
            var camera = CameraMachine.Camera;
            // Field of view and both clip planes are compared as one tuple, so a mismatch shows
            // all three values.
            Assert.Equal((60f, 0.3f, 1000f), (camera.fieldOfView, camera.nearClipPlane, camera.farClipPlane));
            var uiFactory = Root.Resolve<IUIFactory>();
            Assert.Equal((RenderMode.ScreenSpaceCamera, 1), (uiFactory.GameplayCanvas.renderMode, uiFactory.GameplayCanvas.sortingOrder));
            Assert.Equal(new Vector2(1920, 1080), uiFactory.GameplayCanvas.GetComponent<CanvasScaler>().referenceResolution);
            // Both canvases must render through the camera owned by the camera machine.
            Assert.Same(CameraMachine.Camera, uiFactory.Canvas.worldCamera);
            Assert.Same(CameraMachine.Camera, uiFactory.GameplayCanvas.worldCamera);
            Assert.Equal(AppStates.Testing, AppState);
            Assert.Equal(CameraMode.OpenMovement, CameraMachine.CurrentState);
        }

        [Fact]
        public void TestingCreatesThePlayerAndPanelsLoadsTheScenesAndPlacesThePlayer()
        {
            var loader = Root.Resolve<ISceneLoader>();
            Assert.Equal(loader.GetScene(SceneId.Testing), SceneManager.GetActiveScene());
            Assert.True(loader.GetScene(SceneId.FirstTestingSegment).isLoaded);
            Assert.True(loader.GetScene(SceneId.SecondTestingSegment).isLoaded);
            // The player must sit at SpawnPoint with movement not frozen, and the decision marker
            // must start hidden.
            Assert.Equal(SpawnPoint, Player.transform.position);
            Assert.False(Player.GetComponent<MovementController>().Freeze);
            Assert.NotNull(Object.FindAnyObjectByType<BattleActionDecisionPanel>());
            Assert.NotNull(Object.FindAnyObjectByType<BattleTimelinePanel>());
            Assert.False(Testing.Resolve<PlayerDecisionMarker>().gameObject.activeSelf);
        }

        [Fact]
        public void MapImportPutsWallsAndTriggersOnTheirLayersAndLinksOnlyTriggerBrushesToTheSegment()
        {
            // Single throws unless exactly one segment carries this location ID, and Assert.Single
            // requires exactly one trigger on it.
            LocationSegment segment = Object.FindObjectsByType<LocationSegment>().Single(s => s.locationID == LocationIDs.TestMiniOffice);
            LocationSegmentTrigger trigger = Assert.Single(segment.triggers);
            Assert.Same(segment, trigger.segment);
            Assert.Equal(LayerMask.NameToLayer("LocationTrigger"), trigger.gameObject.layer);
            InvisibleWall[] walls = Object.FindObjectsByType<InvisibleWall>();
            // NotEmpty comes first because Assert.All passes on an empty array.
            Assert.NotEmpty(walls);
            Assert.All(walls, wall => Assert.Equal(LayerMask.NameToLayer("Environment"), wall.gameObject.layer));
        }

        [Fact]
        public void InteractingWithTheTestEntityLogsItsText()
        {
            Object.FindObjectsByType<TestInteractableEntity>().First().Interact();
            // TrimEnd drops trailing whitespace so that EndsWith checks the last logged text.
            Assert.EndsWith("Interaction", Log.ToString().TrimEnd());
        }
    }
}
