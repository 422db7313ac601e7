/*
 * Move action. During the decision the player aims the camera to place a marker on Environment
 * geometry, selects that point and confirms; confirming plans a NavMesh path to it and estimates
 * the path's length in timeline frames. Each Tick then steers the kinematic motor along the path
 * corners one fixed step at a time, advances the character system by hand, and finishes on
 * reaching the last corner. Input handlers are bound only while DecideAction awaits its token
 * source, and either Confirm or Cancel ends that wait. The corners and corner index set on confirm
 * are the state that Tick consumes.
 */
using System.Threading;
using Code.Game.Gameplay.Player;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Input;
using Code.OfficeGame.BattleMode.Actions.Player;
using Code.OfficeGame.BattleMode.Timeline;
using Cysharp.Threading.Tasks;
using KinematicCharacterController;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;

namespace Code.OfficeGame.BattleMode.Actions
{
    public class BattleActionMove : BattleAction
    {
        /// <summary>
        /// Horizontal distance within which a corner counts as reached. It also rejects confirms
        /// too close to the start and is subtracted in the frame estimate.
        /// </summary>
        private const float StoppingDistance = 0.15f;

        private CameraStateMachine _cameraStateMachine;
        private IInputService _inputService;
        private MovementController _movementController;
        private NavMeshPath _path;
        private Vector3[] _corners;
        private int _currentCornerIndex;
        private Vector3 _targetPosition;
        private LayerMask _navMeshMask;
        private CancellationTokenSource _waitForEnterTokenSource;
        private BattleActionDecisionResultCode _decisionResultCode;
        private int _totalFrames;

        private PlayerDecisionMarker _playerDecisionMarker;
        /// <summary>
        /// Last point hit by the camera ray; Select copies it into _targetPosition.
        /// </summary>
        private Vector3 _lastViewedPosition;

        [Inject]
        public void Construct(CameraStateMachine cameraStateMachine, IInputService inputService,
            PlayerDecisionMarker playerDecisionMarker)
        {
            _playerDecisionMarker = playerDecisionMarker;
            _cameraStateMachine = cameraStateMachine;
            _inputService = inputService;
            _movementController = GetComponent<MovementController>();
            _navMeshMask = LayerMask.GetMask("Environment");
        }

        public override void Tick(float tickDelta)
        {
            if (Finished) return;

            // With no path, or with every corner used up, the action ends at once.
            if (_corners == null || _currentCornerIndex >= _corners.Length)
            {
                StopMovementAndFinish();
                return;
            }

            Vector3 actorPos = _movementController.Motor.TransientPosition;

            // Skips every corner already within StoppingDistance on the XZ plane, so several close
            // corners can be passed in one tick.
            while (_currentCornerIndex < _corners.Length)
            {
                Vector3 toCorner = _corners[_currentCornerIndex] - actorPos;
                toCorner.y = 0f;
                
                if (toCorner.sqrMagnitude <= StoppingDistance * StoppingDistance)
                {
                    _currentCornerIndex++;
                }
                else
                {
                    break;
                }
            }

            // After reaching the end, the motor still gets one simulation step, so the zeroed
            // inputs and velocity are applied this tick.
            if (_currentCornerIndex >= _corners.Length)
            {
                StopMovementAndFinish();
                KinematicCharacterSystem.Simulate(tickDelta, KinematicCharacterSystem.CharacterMotors,
                    KinematicCharacterSystem.PhysicsMovers);
                return;
            }

            Vector3 targetCorner = _corners[_currentCornerIndex];

            Vector3 toTarget = targetCorner - actorPos;
            toTarget.y = 0f;
            
            float dist = toTarget.magnitude;
            // A near-zero distance gives a zero direction, which avoids dividing by zero.
            Vector3 dir = dist > 0.0001f ? toTarget / dist : Vector3.zero;
            
            float maxStep = _movementController.MaxStableMoveSpeed * tickDelta;
            // The move vector is scaled down only toward the final corner, and only when that
            // corner is closer than one full step: dist 0.2 with maxStep 0.5 gives 0.4.
            float moveMag = (_currentCornerIndex == _corners.Length - 1 && dist < maxStep && maxStep > 0f)
                ? dist / maxStep
                : 1f;

            var inputs = new AICharacterInputs
            {
                MoveVector = dir * moveMag,
                Look = dir.sqrMagnitude > 0.0001f
                    ? Quaternion.LookRotation(dir, _movementController.Motor.CharacterUp)
                    : _movementController.Motor.TransientRotation
            };

            _movementController.SetInputs(ref inputs);
            // The motor is advanced here with the timeline's tick delta rather than Unity's frame
            // time.
            KinematicCharacterSystem.Simulate(tickDelta, KinematicCharacterSystem.CharacterMotors,
                KinematicCharacterSystem.PhysicsMovers);

            Vector3 posAfterSim = _movementController.Motor.TransientPosition;
            Vector3 finalV = _corners[_corners.Length - 1] - posAfterSim;
            finalV.y = 0f;
            
            // Finishing is checked against the last corner after the step, so the action can end
            // on the tick it arrives rather than one tick later.
            if (_currentCornerIndex >= _corners.Length - 1 && finalV.sqrMagnitude <= StoppingDistance * StoppingDistance)
            {
                StopMovementAndFinish();
            }
        }

        /// <summary>
        /// Zeroes both the input and the motor's base velocity and keeps the current rotation.
        /// </summary>
        private void StopMovementAndFinish()
        {
            Debug.Log("MovementFinished");
            var inputs = new AICharacterInputs
            {
                MoveVector = Vector3.zero,
                Look = _movementController.Motor.TransientRotation
            };
            _movementController.SetInputs(ref inputs);
            _movementController.Motor.BaseVelocity = Vector3.zero;
            Finished = true;
        }

        /// <summary>
        /// Runs until Confirm or Cancel cancels the token source; meanwhile Select and Watchment
        /// only update the target and the marker.
        /// </summary>
        public override async UniTask<BattleActionDecisionResult> DecideAction()
        {
            _waitForEnterTokenSource = new CancellationTokenSource();
            _decisionResultCode = BattleActionDecisionResultCode.CancelDecision;

            // The target starts at the current position, so confirming without a selection falls
            // inside StoppingDistance and gives Deciding.
            _targetPosition = _movementController.transform.position;

            _inputService.BindActionPerformed((int)ActionMappings.BattleMode, (int)BattleModeActions.Select,
                SelectPosition);
            _inputService.BindActionPerformed((int)ActionMappings.BattleMode, (int)BattleModeActions.Confirm,
                ConfirmPosition);
            _inputService.BindActionPerformed((int)ActionMappings.BattleMode, (int)BattleModeActions.Cancel,
                CancelPosition);
            _inputService.BindActionPerformed((int)ActionMappings.BattleMode, (int)BattleModeActions.Watchment,
                MarkPosition);

            _playerDecisionMarker.Toggle(true);
            
            await UniTask.WaitUntilCanceled(_waitForEnterTokenSource.Token, PlayerLoopTiming.Update)
                .SuppressCancellationThrow();
            
            _playerDecisionMarker.Toggle(false);

            _inputService.UnbindActionPerformed((int)ActionMappings.BattleMode, (int)BattleModeActions.Select,
                SelectPosition);
            _inputService.UnbindActionPerformed((int)ActionMappings.BattleMode, (int)BattleModeActions.Confirm,
                ConfirmPosition);
            _inputService.UnbindActionPerformed((int)ActionMappings.BattleMode, (int)BattleModeActions.Cancel,
                CancelPosition);
            _inputService.UnbindActionPerformed((int)ActionMappings.BattleMode, (int)BattleModeActions.Watchment,
                MarkPosition);

            _waitForEnterTokenSource.Dispose();
            _waitForEnterTokenSource = null;

            // Finished is set to true when the result is Deciding and to false otherwise.
            Finished = _decisionResultCode == BattleActionDecisionResultCode.Deciding;

            return new BattleActionDecisionResult
            {
                ResultCode = _decisionResultCode,
                FrameDuration = _totalFrames
            };
        }

        public override BattleActionType ActionType => BattleActionType.Move;

        private void CancelPosition(InputAction.CallbackContext obj)
        {
            _decisionResultCode = BattleActionDecisionResultCode.CancelDecision;
            _waitForEnterTokenSource?.Cancel();
        }

        private void ConfirmPosition(InputAction.CallbackContext input)
        {
            Vector3 start = _movementController.Motor.TransientPosition;
            _path = new NavMeshPath();

            // A path is accepted only if the target is farther than StoppingDistance,
            // CalculatePath succeeds and the path has at least one corner. Otherwise the result is
            // Deciding with zero frames, and PlayerControlledTimelineActor then asks this action
            // again.
            if ((_targetPosition - start).sqrMagnitude > StoppingDistance * StoppingDistance &&
                NavMesh.CalculatePath(start, _targetPosition, NavMesh.AllAreas, _path) &&
                _path.corners.Length > 0)
            {
                _corners = _path.corners;
                // Corner 0 of a NavMesh path is its start point, so following begins at corner 1
                // when there is one.
                _currentCornerIndex = _corners.Length > 1 ? 1 : 0;
                _decisionResultCode = BattleActionDecisionResultCode.Decided;
                
                _totalFrames = CalculatePathFrames(_corners);
            }
            else
            {
                _decisionResultCode = BattleActionDecisionResultCode.Deciding;
                _totalFrames = 0;
            }

            _waitForEnterTokenSource?.Cancel();
        }

        /// <summary>
        /// Estimates the duration as horizontal path length minus StoppingDistance, divided by the
        /// distance covered per tick at MaxStableMoveSpeed and rounded up. Corners (0,0,0),
        /// (3,0,0), (3,0,4) give 7 - 0.15 = 6.85, and at 0.5 per tick that is ceil(13.7) = 14
        /// frames. Fewer than two corners, or a near-zero step, give 0.
        /// </summary>
        private int CalculatePathFrames(Vector3[] corners)
        {
            if (corners == null || corners.Length < 2)
                return 0;

            float totalDistance = 0f;
            for (int i = 1; i < corners.Length; i++)
            {
                Vector3 diff = corners[i] - corners[i - 1];
                diff.y = 0f;
                totalDistance += diff.magnitude;
            }

            float effectiveDistance = Mathf.Max(0f, totalDistance - StoppingDistance);
            float maxStepPerTick = _movementController.MaxStableMoveSpeed * BattleTimeline.TickDelta;

            if (maxStepPerTick <= 0.0001f)
                return 0;

            return Mathf.CeilToInt(effectiveDistance / maxStepPerTick);
        }

        private void MarkPosition(InputAction.CallbackContext input)
        {
            Vector3 origin = _cameraStateMachine.Camera.transform.position;
            Vector3 direction = _cameraStateMachine.Camera.transform.forward;
            // Casts a ray along the camera's forward axis against the Environment layer; on a miss
            // the marker and the last viewed point stay as they were.
            if (!Physics.Raycast(origin, direction, out RaycastHit hit, Mathf.Infinity, _navMeshMask)) return;
            
            _playerDecisionMarker.MoveMarker(hit.point);
            _lastViewedPosition = hit.point;
        }

        private void SelectPosition(InputAction.CallbackContext input)
        {
            Debug.Log($"Hit {_lastViewedPosition}");
            _targetPosition = _lastViewedPosition;
        }
    }

}
