/*
 * Stagger reaction action. It is decided at once with the configured TotalFrames as its duration.
 * On its first tick, Tick plays the Stugger animator state from the start, then counts frames up
 * to TotalFrames, returns the animator to WalkBlend and marks itself finished. Its settings come
 * from the config entry whose ActionType is Stugger.
 */
using Code.Infrastructure.Utils;
using Code.OfficeGame.BattleMode.HitBoxes;
using Cysharp.Threading.Tasks;
using Reflex.Attributes;
using UnityEngine;
using System.Linq;

namespace Code.OfficeGame.BattleMode.Actions
{
    public class BattleActionStugger : BattleAction
    {
        private int EntryStateHash => Animator.StringToHash("WalkBlend");
        private int StuggerStateHash => Animator.StringToHash("Stugger");
        
        private Animator _animator;
        private EntityHitBoxes _entityHitBoxes;
        private BattleActionParameters _actionParameters;
        private int _currentFrame;

        [Inject]
        public void Construct(MultipleConfig<BattleActionParameters> actionData)
        {
            _animator = GetComponentInChildren<Animator>();
            _entityHitBoxes = GetComponent<EntityHitBoxes>();
            // SingleOrDefault yields null if no config has this type and throws if several do.
            _actionParameters = actionData.Configs.SingleOrDefault(x => x.ActionType == ActionType);
        }

        public override async UniTask<BattleActionDecisionResult> DecideAction()
        {
            _currentFrame = 0;
            Finished = false;
            
            return new BattleActionDecisionResult
            {
                ResultCode = BattleActionDecisionResultCode.Decided,
                FrameDuration = _actionParameters.TotalFrames
            };
        }
        
        public override BattleActionType ActionType => BattleActionType.Stugger;

        public override void Tick(float tickDelta)
        {
            if (Finished)
                return;

            if (_currentFrame == 0)
            {
                _animator.Play(StuggerStateHash, 0, 0f);
            }

            _currentFrame++;
            
            // With TotalFrames 30, the animation starts on the first tick and the action finishes
            // on the 30th.
            if (_currentFrame >= _actionParameters.TotalFrames)
            {
                CompleteOrInterruptAction();
            }
        }

        public void CompleteOrInterruptAction()
        {
            _animator.Play(EntryStateHash, 0, 0f);
            
            Finished = true;
        }

        
    }

}
