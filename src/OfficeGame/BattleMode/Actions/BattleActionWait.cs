/*
 * Fixed wait action. It is decided at once for 120 frames, and Tick counts down and finishes when
 * the counter reaches zero, which happens on the 120th tick.
 */
using Cysharp.Threading.Tasks;

namespace Code.OfficeGame.BattleMode.Actions
{
    public class BattleActionWait : BattleAction
    {
        /// <summary>
        /// Remaining ticks, set to 120 by DecideAction.
        /// </summary>
        private int _waitFrames;

        public override void Tick(float tickDelta)
        {
            _waitFrames--;
            
            if (_waitFrames <= 0) Finished = true;
        }

        public override async UniTask<BattleActionDecisionResult> DecideAction()
        {
            Finished = false;
            _waitFrames = 120;
            
            return new BattleActionDecisionResult
            {
                ResultCode = BattleActionDecisionResultCode.Decided,
                FrameDuration = _waitFrames
            };
        }

        public override BattleActionType ActionType => BattleActionType.Wait;
    }

}
