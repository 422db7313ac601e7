/*
 * Preview copy of a character. Simulate snapshots the origin motor's pose and the origin
 * animator's current state. While the token is live, it steps a caller-supplied callback on a
 * fixed timeline tick and advances the copy's animator and the physics scene by hand. Each time
 * the callback returns true, the copy is restored to the snapshot, which lets a preview loop; on
 * exit the copy is restored and deactivated. The origin motor and animator are only read here.
 */
using System;
using System.Threading;
using Code.Game.Gameplay.Player;
using Code.OfficeGame.BattleMode.Timeline;
using Cysharp.Threading.Tasks;
using KinematicCharacterController;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions.HoloCopy
{
    public class HoloCop : MonoBehaviour
    {
        public MovementController Controller => movementController;
        public Animator Animator => animator;
        
        private static readonly int VelocityForward = Animator.StringToHash("VelocityForward");
        
        private Func<HoloCop, float, bool> _action;
        
        [SerializeField] private MovementController movementController;
        [SerializeField] private KinematicCharacterMotor motor;
        [SerializeField] private KinematicCharacterMotor originMotor;
        [SerializeField] private Animator animator;
        [SerializeField] private Animator originAnimator;
        
        private Vector3 _initialMotorPosition;
        private Quaternion _initialMotorRotation;
        private int _initialAnimationState;
        private float _initialNormalizedTime;
        
        private void Snapshot()
        {
            _initialMotorPosition = originMotor.TransientPosition;
            _initialMotorRotation = originMotor.TransientRotation;
            
            AnimatorStateInfo stateInfo = originAnimator.GetCurrentAnimatorStateInfo(0);
            _initialAnimationState = stateInfo.shortNameHash; 
            _initialNormalizedTime = stateInfo.normalizedTime;

            // Root motion is turned off while the copy's animator is posed to the origin's state
            // and time, then turned on for the simulated ticks.
            animator.applyRootMotion = false;
            
            var velocityForward = originAnimator.GetFloat(VelocityForward); 
            animator.SetFloat(VelocityForward, velocityForward);
            
            animator.Play(_initialAnimationState, 0, _initialNormalizedTime);
            // Update with zero delta applies the Play immediately without advancing time.
            animator.Update(0f);
            animator.applyRootMotion = true;
        }

        private void ReturnToSnapshot()
        {
            // The previous root motion setting is saved so that restoring does not change it.
            var prev = animator.applyRootMotion;
            
            animator.applyRootMotion = false;
            
            animator.Play(_initialAnimationState, 0, _initialNormalizedTime);
            animator.Update(0f);
            
            // Clears any local offset on the animator transform before the motor is put back at
            // the snapshot pose.
            animator.transform.localPosition = Vector3.zero;
            animator.transform.localRotation = Quaternion.identity;
            
            motor.SetPositionAndRotation(_initialMotorPosition, _initialMotorRotation);
            
            animator.applyRootMotion = prev;

            // SyncTransforms pushes the teleport into the physics scene before the next query or
            // step.
            Physics.SyncTransforms();
        }

        public async UniTask Simulate(Func<HoloCop, float, bool> action, CancellationToken ctx)
        {
            _action = action;
            float accumulator = 0f;
        
            Snapshot(); 

            try
            {
                gameObject.SetActive(true);
                while (!ctx.IsCancellationRequested)
                {
                    await UniTask.Yield(PlayerLoopTiming.Update, ctx);
                    // Unscaled time makes the preview ignore the time scale. The accumulator turns
                    // frame time into whole ticks, so a frame worth 2.5 ticks runs two ticks and
                    // carries half a tick over.
                    accumulator += Time.unscaledDeltaTime;
                    while (accumulator >= BattleTimeline.TickDelta)
                    {
                        accumulator -= BattleTimeline.TickDelta;
                        // A null callback exits through finally, which still restores and hides
                        // the copy.
                        if (_action == null) return;
                        
                        bool result = _action.Invoke(this, BattleTimeline.TickDelta);
                        
                        animator.Update(BattleTimeline.TickDelta);
                        // Physics.Simulate steps the whole physics scene by one tick.
                        Physics.Simulate(BattleTimeline.TickDelta);
                        Physics.SyncTransforms();
                        
                        if (result) ReturnToSnapshot();
                    }
                }
            }
            finally
            {
                ReturnToSnapshot();
                gameObject.SetActive(false);
            }
        }
    }


}
