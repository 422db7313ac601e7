/*
 * Runs the Testing application state. On entry it sets up the cursor, input maps and camera, loads
 * three configs, creates the player, two battle panels and the decision marker, and then loads the
 * level scene and two segment scenes. Those objects are registered into the level scene's
 * container, and once it exists the player is placed at the spawn point and the scene's actors are
 * injected. Player movement stays frozen from creation until that injection is done. ExitState
 * removes the debug binding and unloads the three scenes, except when the next state is
 * BattleState.
 */
using System.Linq;
using Code.Game.Cleaning.Player;
using Code.Game.Gameplay.Player;
using Code.Game.Gameplay.Player.Factory;
using Code.Infrastructure.App;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Generators;
using Code.Infrastructure.Input;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.StateMachine;
using Code.Infrastructure.UI;
using Code.Infrastructure.Utils;
using Code.OfficeGame.BattleMode.Actions;
using Code.OfficeGame.BattleMode.Actions.Player;
using Code.OfficeGame.BattleMode.UI;
using Code.OfficeGame.Player;
using Cysharp.Threading.Tasks;
using KinematicCharacterController;
using ObservableCollections;
using R3;
using Reflex.Injectors;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Code.Game.TestingLevel
{
    [State(typeof(AppStates), typeof(AppStateMachineContext))]
    public class TestingState : BaseState<AppStates, AppStateMachineContext>
    {
        public TestingState(AppStateMachineContext context) : base(context)
        {
        }
        
        public override AppStates MyState => AppStates.Testing;

        public override async UniTask EnterState()
        {
            Cursor.lockState = CursorLockMode.Locked;
            
            Context.InputService.EnableMap(ActionMappings.Debug);
            // ToggleBattleMode is bound as a method group so that ExitState can pass the same
            // handler to UnbindActionPerformed.
            Context.InputService.BindActionPerformed((int)ActionMappings.Debug, (int)DebugActions.ToggleBattleMode, ToggleBattleMode);
            Context.InputService.EnableMap(ActionMappings.OpenMovement);
            Context.InputService.EnableMap(ActionMappings.UI);
            
            await Context.Camera.SwitchState(CameraMode.OpenMovement);
            
            // When the state machine already reports BattleState here, setup stops, so no second
            // player, panels or scenes are created. This matches ExitState, which keeps the scenes
            // loaded when leaving for BattleState.
            if (Context.StateMachine.CurrentState == AppStates.BattleState)
                return;
            
            Context.AudioService.SetAudioListener(Context.Camera.Camera!.GetComponent<AudioListener>());

            // The subscription is made before any scene load starts, so the add event for the
            // Testing container cannot be missed. It completes on the first add whose key is
            // Testing and is awaited together with the scene loads.
            UniTask waitForContainer = Context.SceneContainerManager.ScenesContainers.ObserveDictionaryAdd()
                    .Where(x => x.Key == SceneId.Testing)
                    .Take(1)
                    .WaitAsync()
                .AsUniTask();
            
            var factoryConfig = new SingleConfig<PlayerFactorySettings>();
            var playerDecisionMarkerConfig = new SingleConfig<PlayerDecisionMarkerConfig>();
            var attackActionsConfigs = new MultipleConfig<BattleActionParameters>();

            // The three config loads are independent and run concurrently. The factory and the
            // marker prefab below read their results.
            await UniTask.WhenAll(
                factoryConfig.LoadConfig(),
                attackActionsConfigs.LoadConfigs(),
                playerDecisionMarkerConfig.LoadConfig()
            );

            var factory = new PlayerFactory(factoryConfig);
            var player = await factory.CreatePlayer();
            
            var playerKinematicCharacterMotor = player.GetComponent<KinematicCharacterMotor>();
            var playerMovementController = player.GetComponent<MovementController>();
            var playerControlsProvider = player.GetComponent<PlayerControlsProvider>();
            var playerAnimatorProvider = player.GetComponent<EntityAnimator>();
            var playerTimelineActor = player.GetComponent<PlayerControlledTimelineActor>();
            
            // Movement stays frozen until the player has been moved to the spawn point and the
            // entities have been injected.
            playerMovementController.Freeze = true;
            
            // Both panels are loaded with gameplayCanvas set to false. Each cast throws if the
            // factory returns a different panel class.
            var battleActionDecisionPanel = (BattleActionDecisionPanel)await Context.UIFactory.LoadPanel(UIPanelType.BattleActionDecision, false);
            var battleTimelinePanel = (BattleTimelinePanel)await Context.UIFactory.LoadPanel(UIPanelType.BattleTimelinePanel, false);
            
            var playerDecisionMarker = Object.Instantiate(playerDecisionMarkerConfig.Config.PlayerDecisionMarkerPrefab);
            playerDecisionMarker.Toggle(false);
            // DontDestroyOnLoad keeps the marker alive through the single-mode load of the Testing
            // scene below.
            Object.DontDestroyOnLoad(playerDecisionMarker);
            
            // The Testing scene loads in single mode and becomes active. The two segment scenes
            // load additively without activation, and all of this runs concurrently with the
            // container wait.
            await UniTask.WhenAll(
                Context.SceneLoader.LoadSceneAsync(
                    SceneId.Testing, 
                    LoadSceneMode.Single, 
                    true,
                    extraInstall: (_, builder) =>
                    {
                        builder.RegisterValue(attackActionsConfigs);
                        builder.RegisterValue(playerDecisionMarker);
                        
                        builder.RegisterValue(factoryConfig);
                        // The factory is registered under IPlayerFactory so that scene objects can
                        // resolve it through the interface.
                        builder.RegisterValue(factory, new[] { typeof(IPlayerFactory) });
                        
                        // The player's components are registered as values, so scene objects
                        // resolve these exact instances.
                        builder.RegisterValue(playerKinematicCharacterMotor);
                        builder.RegisterValue(playerMovementController);
                        builder.RegisterValue(playerControlsProvider);
                        builder.RegisterValue(playerAnimatorProvider);
                        builder.RegisterValue(playerTimelineActor);
                        
                        builder.RegisterValue(battleActionDecisionPanel);
                        builder.RegisterValue(battleTimelinePanel);
                    }), 
                Context.SceneLoader.LoadSceneAsync(
                    SceneId.FirstTestingSegment,
                    LoadSceneMode.Additive,
                    false),
                Context.SceneLoader.LoadSceneAsync(
                    SceneId.SecondTestingSegment,
                    LoadSceneMode.Additive,
                    false),
                waitForContainer
            );
            
            // The indexer finds the key because waitForContainer completes only after Testing has
            // been added to the dictionary.
            var container = Context.SceneContainerManager.ScenesContainers[SceneId.Testing];
            
            var testingLevelData = container.Resolve<TestingLevelData>();
            // The resolved motor is the player's, registered in extraInstall, so this call moves
            // the player onto the spawn transform.
            container.Resolve<KinematicCharacterMotor>().SetPositionAndRotation(
                testingLevelData.playerSpawnPoint.position,
                testingLevelData.playerSpawnPoint.rotation
            );
            
            // The search covers every loaded scene, so actors in the segment scenes are also
            // injected from the Testing container.
            var entities = Object.FindObjectsByType<EntityTimelineActor>()
                .Select(x => x.gameObject)
                .ToList();
            
            GameObjectInjector.InjectRecursiveMany(entities, container);
            
            playerMovementController.Freeze = false;
        }

        private void ToggleBattleMode(InputAction.CallbackContext obj)
        {
            // Forget starts the switch without awaiting it, because the input callback returns
            // void.
            Context.StateMachine.SwitchState(AppStates.BattleState).Forget();
        }

        public override async UniTask ExitState()
        {
            Context.InputService.DisableMap(ActionMappings.Debug);
            Context.InputService.UnbindActionPerformed((int)ActionMappings.Debug, (int)DebugActions.ToggleBattleMode, ToggleBattleMode);
            Context.InputService.DisableMap(ActionMappings.OpenMovement);
            
            // Leaving for BattleState keeps all three scenes loaded; any other next state unloads
            // them one after another.
            if (Context.StateMachine.NextState == AppStates.BattleState)
                return;
            
            await Context.SceneLoader.UnloadSceneAsync(SceneId.Testing);
            await Context.SceneLoader.UnloadSceneAsync(SceneId.FirstTestingSegment);
            await Context.SceneLoader.UnloadSceneAsync(SceneId.SecondTestingSegment);
        }
    }
}
