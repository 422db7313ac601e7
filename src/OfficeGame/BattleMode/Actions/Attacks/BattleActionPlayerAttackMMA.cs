/*
 * Player attack action. While the player decides, a holo copy replays the attack animation in a
 * loop; once confirmed, each timeline tick advances a frame counter that plays the animation,
 * opens the configured hitbox window and staggers anyone hit. DecideAction binds Confirm and
 * Cancel, starts HoloCop.Simulate with TickHoloCopy, and waits on one token source that either
 * handler cancels. The preview and the real attack share _currentFrame, so it is reset to zero
 * after the decision and before Tick runs. Settings come from the config entry whose ActionType is
 * PlayerAttackMMA.
 */
using System.Linq;
using System.Threading;
using Code.Infrastructure.Input;
using Code.Infrastructure.Utils;
using Code.OfficeGame.BattleMode.Actions.HoloCopy;
using Code.OfficeGame.BattleMode.HitBoxes;
using Cysharp.Threading.Tasks;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.OfficeGame.BattleMode.Actions.Attacks
{
    public class BattleActionPlayerAttackMMA : BattleAction
    {
        [SerializeField] private HoloCop holoCop;
        [SerializeField] private Animator animator;
        
        public int EntryStateHash => Animator.StringToHash("WalkBlend");

        private EntityHitBoxes _entityHitBoxes;
        private AttackActionConfig _attackData;
        /// <summary>
        /// Advanced by TickHoloCopy during the decision and by Tick during execution; zero means
        /// the animation has not started yet.
        /// </summary>
        private int _currentFrame;

        private IInputService _inputService;
        private CancellationTokenSource _waitForEnterTokenSource;
        private BattleActionDecisionResultCode _decisionResultCode;
        
        [Inject]
        public void Construct(MultipleConfig<BattleActionParameters> attackData, IInputService inputService)
        {
            _inputService = inputService;
            _entityHitBoxes = GetComponent<EntityHitBoxes>();
            // SingleOrDefault gives null when no config matches and throws when more than one
            // does; the cast needs the match to be an AttackActionConfig.
            _attackData = (AttackActionConfig)attackData.Configs.SingleOrDefault(x => x.ActionType == ActionType);
        }
        
        public override async UniTask<BattleActionDecisionResult> DecideAction()
        {
            _currentFrame = 0;
            Finished = false;
            // Each decision gets a fresh token source because a cancelled one cannot be reused;
            // the old one is disposed first.
            _waitForEnterTokenSource?.Dispose();
            _waitForEnterTokenSource = new CancellationTokenSource();
            // Defaults to cancel, so a token cancelled without Confirm reports a cancelled
            // decision.
            _decisionResultCode = BattleActionDecisionResultCode.CancelDecision;
            
            _inputService.BindActionPerformed((int)ActionMappings.BattleMode, (int)BattleModeActions.Confirm, ConfirmAttack);
            _inputService.BindActionPerformed((int)ActionMappings.BattleMode, (int)BattleModeActions.Cancel,
                CancelAttack);

            holoCop.Simulate(TickHoloCopy, _waitForEnterTokenSource.Token).Forget();
            
            // Returns once either handler cancels the token, and the same cancellation stops the
            // holo copy simulation.
            await UniTask.WaitUntilCanceled(_waitForEnterTokenSource.Token, PlayerLoopTiming.Update)
                .SuppressCancellationThrow();
            
            _inputService.UnbindActionPerformed((int)ActionMappings.BattleMode, (int)BattleModeActions.Confirm, ConfirmAttack);
            _inputService.UnbindActionPerformed((int)ActionMappings.BattleMode, (int)BattleModeActions.Cancel,
                CancelAttack);
            
            // The preview has advanced the frame counter, so it is reset here to make the first
            // Tick restart the attack animation.
            _currentFrame = 0;
            
            return new BattleActionDecisionResult
            {
                ResultCode = _decisionResultCode,
                FrameDuration = _attackData.TotalFrames
            };
        }


        private void CancelAttack(InputAction.CallbackContext obj)
        {
            _decisionResultCode = BattleActionDecisionResultCode.CancelDecision;
            _waitForEnterTokenSource?.Cancel();
        }

        private void ConfirmAttack(InputAction.CallbackContext obj)
        {
            _decisionResultCode = BattleActionDecisionResultCode.Decided;
            _waitForEnterTokenSource?.Cancel();
        }

        public override BattleActionType ActionType => BattleActionType.PlayerAttackMMA;

        public override void Tick(float tickDelta)
        {
            if (Finished)
                return;

            if (_currentFrame == 0)
            {
                animator.Play(_attackData.StateHash, 0, 0f);
            }
            
            _currentFrame++;
            
            // The window is inclusive and the counter is incremented first, so the first tick is
            // frame 1; with start 5 and end 8 the hitbox is live on ticks 5, 6, 7 and 8.
            if (_currentFrame >= _attackData.HitboxStartFrame && _currentFrame <= _attackData.HitboxEndFrame)
            {
                _entityHitBoxes.EnableHitbox(_attackData.AttackingBodyPart);
                _entityHitBoxes.CheckHitsForCurrentFrame(OnEnemyHit);
            }
            else
            {
                // Outside the window this also clears the record of targets already hit.
                _entityHitBoxes.DisableAllHitboxes();
            }

            if (_currentFrame >= _attackData.TotalFrames)
            {
                CompleteOrInterruptAction();
            }
        }

        private void OnEnemyHit(Collider enemyCollider)
        {
            Debug.Log($"Попадание в {enemyCollider.name} на {_currentFrame}-м кадре! Урон: {_attackData.Damage}");
            var entityActor = enemyCollider.GetComponentInParent<EntityTimelineActor>();
            // Each new target hit inside the window is forced into the Stugger action on its
            // actor.
            entityActor.ForceDecideAction(BattleActionType.Stugger);
        }

        /// <summary>
        /// Puts the animator back in the entry state at once, since Update with zero delta applies
        /// the Play immediately. It then disables hitboxes and resets the animator transform's
        /// local position and rotation.
        /// </summary>
        public void CompleteOrInterruptAction()
        {
            animator.Play(EntryStateHash, 0, 0f);
            animator.Update(0f);

            _entityHitBoxes.DisableAllHitboxes();

            animator.transform.localPosition = Vector3.zero;
            animator.transform.localRotation = Quaternion.identity;

            Finished = true;
        }

        /// <summary>
        /// HoloCop calls this once per tick. Returning true at TotalFrames makes HoloCop restore
        /// its snapshot, and the counter goes back to zero so the next tick replays the animation,
        /// which makes the preview loop.
        /// </summary>
        private bool TickHoloCopy(HoloCop holoCop, float tickDelta)
        {
            if (_currentFrame == 0)
            {
                holoCop.Animator.Play(_attackData.StateHash, 0, 0f);
            }
            
            _currentFrame++;

            if (_currentFrame >= _attackData.TotalFrames)
            {
                _currentFrame = 0;
                return true;
            }

            return false;
        }
    }
}
