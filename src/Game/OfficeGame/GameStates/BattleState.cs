/*
 * Switches the app into and out of turn-based battle. Entering enables the Debug and BattleMode
 * input maps and takes the Testing scene's container. When the machine reports Testing as current,
 * it builds a BattleTimeline, puts physics and character motors under manual stepping, disables
 * player control, moves the camera to battle mode and disables actor animators. It then starts the
 * battle loop and opens the timeline panel. ExitState reverses this setup only when the next state
 * is Testing, and it always releases the input maps.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Code.Game.Cleaning.Player;
using Code.OfficeGame.BattleMode.Actions;
using Code.OfficeGame.BattleMode.Timeline;
using Code.OfficeGame.BattleMode.UI;
using Code.OfficeGame.Player;
using Code.Infrastructure.App;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Generators;
using Code.Infrastructure.Input;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.StateMachine;
using Cysharp.Threading.Tasks;
using KinematicCharacterController;
using Reflex.Core;
using Reflex.Injectors;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Code.Game.OfficeGame.GameStates
{
    [State(typeof(AppStates), typeof(AppStateMachineContext))]
    public partial class BattleState : BaseState<AppStates, AppStateMachineContext>
    {
        private BattleTimeline _battleTimeline;
        /// <summary>
        /// Replaced with a fresh source on each setup, and cancelled when leaving for Testing to
        /// stop the running battle loop.
        /// </summary>
        private CancellationTokenSource _battleTokenSource = new();
        
        public BattleState(AppStateMachineContext context) : base(context)
        {
        }

        public override AppStates MyState => AppStates.BattleState;

        public override async UniTask EnterState()
        {
            Context.InputService.EnableMap(ActionMappings.Debug);
            Context.InputService.BindActionPerformed((int)ActionMappings.Debug, (int)DebugActions.ToggleBattleMode, ToggleBattleMode);
            Context.InputService.EnableMap(ActionMappings.BattleMode);
            
            // This is the container that the Testing level installer registers under
            // SceneId.Testing once that scene's container is built.
            var container = Context.SceneContainerManager.ScenesContainers[SceneId.Testing];
            var entities = Object.FindObjectsByType<EntityTimelineActor>().ToList();

            if (Context.StateMachine.CurrentState == AppStates.Testing)
            {
                _battleTokenSource = new CancellationTokenSource();
                
                _battleTimeline = ConstructorInjector.Construct(typeof(BattleTimeline), container) as BattleTimeline;

                // With Script mode and KCC AutoSimulation off, neither Unity physics nor character
                // motors step on their own; they move only when code steps them explicitly.
                UnityEngine.Physics.simulationMode = UnityEngine.SimulationMode.Script;
                KinematicCharacterSystem.EnsureCreation();
                KinematicCharacterSystem.Settings.AutoSimulation = false;
                KinematicCharacterSystem.Settings.Interpolate = false;
                
                // Disabling the player's animator and controls keeps the player still while the
                // battle runs.
                TogglePlayerBattleMode(container, false);

                await Context.Camera.SwitchState(CameraMode.BattleMode);

                foreach (var entity in entities)
                {
                    entity.animator.enabled = false;
                }
            }
            
            // The loop is started with Forget and runs until the token is cancelled. When no
            // timeline has been constructed, the null-conditional call starts nothing.
            _battleTimeline?.RunBattleLoopAsync(entities, _battleTokenSource.Token).Forget();

            await container.Resolve<BattleTimelinePanel>().Open();
        }

        private void TogglePlayerBattleMode(Container container, bool enabled)
        {
            container.Resolve<EntityAnimator>().Animator.enabled = enabled;
            container.Resolve<PlayerControlsProvider>().enabled = enabled;
        }

        /// <summary>
        /// The debug toggle leaves battle for Testing; the switch is fired without awaiting because
        /// input callbacks are synchronous.
        /// </summary>
        private void ToggleBattleMode(InputAction.CallbackContext obj)
        {
            Context.StateMachine.SwitchState(AppStates.Testing).Forget();
        }

        public override async UniTask ExitState()
        {
            if (Context.StateMachine.NextState == AppStates.Testing)
            {
                // The token is cancelled before it is disposed, so the running battle loop
                // observes the cancellation.
                _battleTokenSource.Cancel();
                _battleTokenSource.Dispose();
            
                // Returning to FixedUpdate with auto simulation and interpolation on restores
                // normal automatic movement.
                UnityEngine.Physics.simulationMode = UnityEngine.SimulationMode.FixedUpdate;
                KinematicCharacterSystem.Settings.AutoSimulation = true;
                KinematicCharacterSystem.Settings.Interpolate = true;
                
                var container = Context.SceneContainerManager.ScenesContainers[SceneId.Testing];
                TogglePlayerBattleMode(container, true);
            
                await Context.SceneContainerManager.ScenesContainers[SceneId.Testing].Resolve<BattleTimelinePanel>().Close();

                var entities = Object.FindObjectsByType<EntityTimelineActor>().ToList();
            
                foreach (var entity in entities)
                {
                    entity.animator.enabled = true;
                }
            }
            
            // These maps and the toggle binding are released on every exit, whatever the next
            // state is.
            Context.InputService.DisableMap(ActionMappings.Debug);
            Context.InputService.UnbindActionPerformed((int)ActionMappings.Debug, (int)DebugActions.ToggleBattleMode, ToggleBattleMode);
            
            Context.InputService.DisableMap(ActionMappings.BattleMode);
        }
    }
}
