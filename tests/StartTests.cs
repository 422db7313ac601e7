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
using Xunit;

namespace Tests
{
    public class EditorStartTests : EngineTest
    {
        [Fact]
        public void StartFromBootstrapPicksTheBootstrapSceneOrLogsWhenItIsMissing()
        {
            Assert.False(Editor.Play());
            Assert.Contains("Could not find scene at Assets/Infrastructure/Bootstrap.unity", Log.ToString());

            ProjectAssets.Register();
            Assert.True(Editor.Play());
            Assert.Equal("Bootstrap", EditorSceneManager.playModeStartScene.name);
            Assert.Equal("Bootstrap", SceneManager.GetActiveScene().name);
        }
    }

    public class BootTests : GameTest
    {
        [Fact]
        public void BootLoadsEveryConfigGivesTheCanvasTheCameraAndEntersTesting()
        {
            Assert.Contains("Bindings installation", Log.ToString());
            var uiFactory = Root.Resolve<IUIFactory>();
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
            Assert.Equal(SpawnPoint, Player.transform.position);
            Assert.False(Player.GetComponent<MovementController>().Freeze);
            Assert.NotNull(Object.FindAnyObjectByType<BattleActionDecisionPanel>());
            Assert.NotNull(Object.FindAnyObjectByType<BattleTimelinePanel>());
            Assert.Same(Testing.Resolve<PlayerDecisionMarker>(), Testing.Resolve<PlayerDecisionMarker>());
            Assert.False(Testing.Resolve<PlayerDecisionMarker>().gameObject.activeSelf);
            Assert.Equal(2, Object.FindObjectsByType<PlayerControlledTimelineActor>().Length);
        }

        [Fact]
        public void MapImportPutsWallsAndTriggersOnTheirLayersAndLinksOnlyTriggerBrushesToTheSegment()
        {
            LocationSegment segment = Object.FindObjectsByType<LocationSegment>().Single(s => s.locationID == LocationIDs.TestMiniOffice);
            LocationSegmentTrigger trigger = Assert.Single(segment.triggers);
            Assert.Same(segment, trigger.segment);
            Assert.Equal(LayerMask.NameToLayer("LocationTrigger"), trigger.gameObject.layer);
            Assert.All(Object.FindObjectsByType<InvisibleWall>(), wall => Assert.Equal(LayerMask.NameToLayer("Environment"), wall.gameObject.layer));
        }

        [Fact]
        public void InteractingWithTheTestEntityLogsItsText()
        {
            Object.FindObjectsByType<TestInteractableEntity>().First().Interact();
            Assert.EndsWith("Interaction", Log.ToString().TrimEnd());
        }
    }
}
