/*
 * Camera state machine that registers three states, each keyed by its own MyState value. It
 * forwards each per-frame Update and LateUpdate call to the current state, which must be a
 * BaseCameraState.
 */
using Code.Game.Gameplay.Player;
using Code.Infrastructure.Camera.CameraStates;
using Code.Infrastructure.Generators;
using Code.Infrastructure.StateMachine;
using Code.Game.OfficeGame.BattleMode;
using UnityEngine;

namespace Code.Infrastructure.Camera
{
    [global::Code.Infrastructure.Generators.StateMachine(typeof(CameraStateMachineContext), typeof(CameraMode))]
    public class CameraStateMachine : AbstractStateMachine<CameraMode, CameraStateMachineContext>
    {
        public CameraStateMachine(CameraStateMachineContext context) : base(context)
        {
            var cameraOpenMovementCameraState = new OpenMovementCameraState(StateMachineContext);
            // States.Add throws if two states report the same MyState, so every mode value must be
            // distinct.
            States.Add(cameraOpenMovementCameraState.MyState, cameraOpenMovementCameraState);
            
            var battleModeCameraState = new CameraBattleModeState(StateMachineContext);
            States.Add(battleModeCameraState.MyState, battleModeCameraState);
            
            var noneCameraState = new NoneCameraState(StateMachineContext);
            States.Add(noneCameraState.MyState, noneCameraState);
        }
        
        public UnityEngine.Camera Camera => StateMachineContext.cameraLoadedData.Camera;

        /// <summary>
        /// The cast throws InvalidCastException if the current state does not derive from
        /// BaseCameraState.
        /// </summary>
        public void Update() => ((BaseCameraState)CurrentBaseState).Update();
        public void LateUpdate() => ((BaseCameraState)CurrentBaseState).LateUpdate();
    }
}
