/*
 * Player-controlled timeline actor. DecideAction alternates between the action panel, shown with a
 * confined cursor, and the chosen action's own DecideAction, run with a locked cursor, until an
 * action is decided or the token is cancelled. A cancel inside an action sends the player back to
 * the panel, while Deciding reruns the same action's decision. ForceDecideAction skips the panel
 * and decides the given action type directly.
 */
using System.Threading;
using Code.Game.OfficeGame.BattleMode;
using Code.Infrastructure.Camera;
using Code.OfficeGame.BattleMode.Timeline;
using Code.OfficeGame.BattleMode.UI;
using Cysharp.Threading.Tasks;
using Reflex.Attributes;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions.Player
{
    public class PlayerControlledTimelineActor : EntityTimelineActor
    {
        [Inject] private BattleActionDecisionPanel _battleActionDecisionPanel;
        [Inject] private CameraStateMachine _cameraStateMachine;
        
        public override async UniTask DecideAction(CancellationToken ctx)
        {
            _battleActionDecisionPanel.SetEntityInfo(BattleActions);

            BattleActionType decidedAction = BattleActionType.None;
            BattleActionDecisionResult decision = new();
            
            while (decidedAction == BattleActionType.None && !ctx.IsCancellationRequested)
            {
                Cursor.lockState = CursorLockMode.Confined;
                
                ((CameraBattleModeState)_cameraStateMachine.CurrentBaseState).battleDeciding = true;
                await _battleActionDecisionPanel.Open(ctx);
                decidedAction = await _battleActionDecisionPanel.GetDecision(ctx);

                while (decidedAction != BattleActionType.None && !ctx.IsCancellationRequested)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    
                    ((CameraBattleModeState)_cameraStateMachine.CurrentBaseState).battleDeciding = false;
                    await _battleActionDecisionPanel.Close(ctx);
                    
                    // Indexing the dictionary throws if the panel returns a type this entity has
                    // no component for.
                    decision = await BattleActions[decidedAction].DecideAction();

                    if (decision.ResultCode == BattleActionDecisionResultCode.CancelDecision)
                        decidedAction = BattleActionType.None;

                    // Deciding keeps the inner loop going and asks the same action again. Decided
                    // or CancelDecision leave the loop, and a cancel has already reset the choice
                    // to None, so the outer loop reopens the panel.
                    if (decision.ResultCode != BattleActionDecisionResultCode.Deciding)
                    {
                        break;
                    }
                }
            }
            
            // Cancellation ends here with an exception, before an action could be set with None.
            ctx.ThrowIfCancellationRequested();
            SetCurrentAction(BattleActions[decidedAction], decision.FrameDuration);
        }

        public override async UniTaskVoid ForceDecideAction(BattleActionType actionType)
        {
            var decision = await BattleActions[actionType].DecideAction();
            SetCurrentAction(BattleActions[actionType], decision.FrameDuration);
        }
    }
}
