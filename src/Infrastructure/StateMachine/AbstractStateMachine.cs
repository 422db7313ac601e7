/*
 * Runs transitions between states keyed by an enum, each backed by a BaseState object that a
 * subclass registers in States. SwitchState lets only one transition run at a time through a
 * one-slot semaphore, so a second call waits until the first has finished awaiting ExitState and
 * EnterState. While a transition runs, NextState holds its target. CurrentState and
 * CurrentBaseState change only after the new state's EnterState completes, and NextState then goes
 * back to default.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.StateMachine
{
    public class AbstractStateMachine<TStateEnum, TStateMachineContext> where TStateMachineContext : new()
    {
        /// <summary>
        /// Initial and maximum count of 1 make SwitchState calls queue one behind another.
        /// </summary>
        private readonly SemaphoreSlim _stateLock = new SemaphoreSlim(1, 1);
        private BaseState<TStateEnum, TStateMachineContext> _previousBaseState;
        
        protected Dictionary<TStateEnum, BaseState<TStateEnum, TStateMachineContext>> States = new();
        protected Dictionary<TStateEnum, Type> StatesTypes = new();
        
        protected AbstractStateMachine(TStateMachineContext stateMachineContext)
        {
            StateMachineContext = stateMachineContext;
        }

        public TStateEnum CurrentState { get; protected set; }
        public TStateEnum NextState { get; protected set; }
        public BaseState<TStateEnum, TStateMachineContext> CurrentBaseState { get; private set; }

        protected TStateMachineContext StateMachineContext { get; }

        public virtual async UniTask SwitchState(TStateEnum nextState)
        {
            await _stateLock.WaitAsync();

            try
            {
                NextState = nextState;

                if (CurrentBaseState != null) await CurrentBaseState.ExitState();
                // An unregistered state throws here after the old state has already exited; the
                // finally block still releases the lock.
                var newState = States[nextState];
                await newState.EnterState();
                
                Debug.Log($"Switched from {CurrentState} to {nextState}");

                // Set only after EnterState completes, so during EnterState CurrentState still
                // reports the previous state.
                CurrentBaseState = newState;
                CurrentState = nextState;
                NextState = default;
            }
            finally
            {
                _stateLock.Release();
            }
        }
    }
}
