/*
 * Base class for an entity on the battle timeline. On Awake it maps each BattleAction component on
 * the object by its ActionType. Subclasses pick an action and call SetCurrentAction, which
 * publishes the entity id and the duration in frames on OnActionSet. Finished is true when no
 * action is set or when the current action has finished.
 */
using System.Collections.Generic;
using System.Threading;
using Code.OfficeGame.BattleMode.Timeline;
using Cysharp.Threading.Tasks;
using R3;
using Unity.VisualScripting;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions
{
    public abstract class EntityTimelineActor : MonoBehaviour
    {
        protected readonly Dictionary<BattleActionType, BattleAction> BattleActions = new();

        [DoNotSerialize]
        public Animator animator;
        public BattleAction CurrentAction { get; protected set; }
        public bool Finished => CurrentAction == null || CurrentAction.Finished;
        public Observable<TimelineBattleAction> OnActionSet => _onActionSet;

        protected void SetCurrentAction(BattleAction action, int durationInFrames)
        {
            CurrentAction = action;
            _onActionSet.OnNext(new TimelineBattleAction
            {
                EntityId = gameObject.GetEntityId(),
                Frame = durationInFrames
            });
        }

        private readonly Subject<TimelineBattleAction> _onActionSet = new();

        private void OnDestroy()
        {
            _onActionSet.Dispose();
        }

        private void Awake()
        {
            animator = GetComponentInChildren<Animator>();
            var actions = GetComponents<BattleAction>();
            
            foreach (var battleAction in actions)
            {
                // Dictionary.Add throws if two components report the same ActionType.
                BattleActions.Add(battleAction.ActionType, battleAction);
            }
        }

        public abstract UniTask DecideAction(CancellationToken ctx);
        public abstract UniTaskVoid ForceDecideAction(BattleActionType actionType);
    }
}
