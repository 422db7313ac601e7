// Stand-in for Cysharp UniTask: awaitable UniTask, UniTask<T> and UniTaskVoid with their async
// method builders, and the timing waits the code uses. Waits are polled by EngineLoop once a frame,
// from the frame after they start; continuations run on the engine's single thread.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum UniTaskStatus
    {
        Pending, Succeeded, Faulted, Canceled
    }

    /// <summary>
    /// Only Update exists here and every timing argument is ignored; UniTask's enum has other
    /// player loop stages, such as FixedUpdate and PostLateUpdate.
    /// </summary>
    public enum PlayerLoopTiming
    {
        Update
    }

    /// <summary>
    /// A Promise keeps its outcome and takes any number of continuations, so a UniTask here can be
    /// awaited more than once; UniTask generally allows a task to be awaited only once.
    /// </summary>
    internal class Promise
    {
        private List<Action> _continuations;
        private ExceptionDispatchInfo _error;

        public UniTaskStatus Status { get; private set; }
        public bool IsDone => Status != UniTaskStatus.Pending;
        public Exception Error => _error?.SourceException;

        public void OnCompleted(Action continuation)
        {
            if (IsDone)
                continuation();
            else
                (_continuations ??= new List<Action>()).Add(continuation);
        }

        public void SetDone() => Finish(UniTaskStatus.Succeeded, null);

        public void SetException(Exception e) =>
            Finish(e is OperationCanceledException ? UniTaskStatus.Canceled : UniTaskStatus.Faulted, ExceptionDispatchInfo.Capture(e));

        public void ThrowIfFailed() => _error?.Throw();

        private void Finish(UniTaskStatus status, ExceptionDispatchInfo error)
        {
            if (IsDone)
                return;
            Status = status;
            _error = error;
            List<Action> continuations = _continuations;
            _continuations = null;
            continuations?.ForEach(c => c());
        }
    }

    internal sealed class Promise<T> : Promise
    {
        public T Result;

        public void SetResult(T result)
        {
            if (IsDone)
                return;
            Result = result;
            SetDone();
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        internal readonly Promise Source;

        internal UniTask(Promise source) => Source = source;

        public UniTaskStatus Status => Source?.Status ?? UniTaskStatus.Succeeded;

        public static UniTask CompletedTask => default;

        public Awaiter GetAwaiter() => new(Source);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Promise _source;

            internal Awaiter(Promise source) => _source = source;

            public bool IsCompleted => _source == null || _source.IsDone;
            public void GetResult() => _source?.ThrowIfFailed();
            public void OnCompleted(Action continuation) => _source.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => _source.OnCompleted(continuation);
        }

        public static UniTask Yield() => Poll(() => true, default);

        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken) => Poll(() => true, cancellationToken);

        /// <summary>
        /// NextFrame does the same as Yield here; in UniTask, Yield may resume later in the same
        /// frame, while NextFrame always waits for the next frame.
        /// </summary>
        public static UniTask NextFrame() => Poll(() => true, default);

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default) => Poll(predicate, cancellationToken);

        public static UniTask WaitUntil<T>(T state, Func<T, bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default) => Poll(() => predicate(state), cancellationToken);

        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default) => Poll(() => !predicate(), cancellationToken);

        public static UniTask WaitUntilCanceled(CancellationToken cancellationToken, PlayerLoopTiming timing = PlayerLoopTiming.Update) =>
            Poll(() => cancellationToken.IsCancellationRequested, default);

        public static UniTask<U> WaitUntilValueChanged<T, U>(T target, Func<T, U> monitorFunction,
            PlayerLoopTiming monitorTiming = PlayerLoopTiming.Update, IEqualityComparer<U> equalityComparer = null,
            CancellationToken cancellationToken = default)
        {
            U initial = monitorFunction(target);
            equalityComparer ??= EqualityComparer<U>.Default;
            var promise = new Promise<U>();
            U current = initial;
            Promise poll = Poll(() => !equalityComparer.Equals(current = monitorFunction(target), initial), cancellationToken).Source;
            poll.OnCompleted(() => Forward(promise, () => current, poll));
            return new UniTask<U>(promise);
        }

        public static UniTask WhenAll(params UniTask[] tasks)
        {
            var promise = new Promise();
            int remaining = tasks.Length;
            if (remaining == 0)
                return CompletedTask;
            foreach (UniTask task in tasks)
            {
                Promise source = task.Source;
                if (source == null)
                    remaining--;
                else
                    source.OnCompleted(() =>
                    {
                        if (source.Status != UniTaskStatus.Succeeded)
                            promise.SetException(source.Error);
                        else if (--remaining == 0)
                            promise.SetDone();
                    });
            }

            if (remaining == 0)
                promise.SetDone();
            return new UniTask(promise);
        }

        private static UniTask Poll(Func<bool> done, CancellationToken cancellationToken)
        {
            var promise = new Promise();
            EngineLoop.AddRunner(() =>
            {
                try
                {
                    if (cancellationToken.IsCancellationRequested)
                        promise.SetException(new OperationCanceledException(cancellationToken));
                    else if (done())
                        promise.SetDone();
                    else
                        return false;
                }
                catch (Exception e)
                {
                    promise.SetException(e);
                }

                return true;
            });
            return new UniTask(promise);
        }

        private static void Forward<T>(Promise<T> target, Func<T> result, Promise source)
        {
            if (source.Status == UniTaskStatus.Succeeded)
                target.SetResult(result());
            else
                target.SetException(source.Error);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly Promise<T> Source;
        private readonly T _result;

        public UniTask(T result)
        {
            Source = null;
            _result = result;
        }

        internal UniTask(Promise<T> source)
        {
            Source = source;
            _result = default;
        }

        public UniTaskStatus Status => Source?.Status ?? UniTaskStatus.Succeeded;

        public static implicit operator UniTask(UniTask<T> task) => new(task.Source);

        public Awaiter GetAwaiter() => new(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask<T> _task;

            internal Awaiter(UniTask<T> task) => _task = task;

            public bool IsCompleted => _task.Source == null || _task.Source.IsDone;

            public T GetResult()
            {
                if (_task.Source == null)
                    return _task._result;
                _task.Source.ThrowIfFailed();
                return _task.Source.Result;
            }

            public void OnCompleted(Action continuation) => _task.Source.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => _task.Source.OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }

    public static class UniTaskExtensions
    {
        public static void Forget(this UniTask task)
        {
            Promise source = task.Source;
            source?.OnCompleted(() =>
            {
                if (source.Status == UniTaskStatus.Faulted)
                    Debug.LogException(source.Error);
            });
        }

        public static UniTask AttachExternalCancellation(this UniTask task, CancellationToken cancellationToken)
        {
            Promise source = task.Source;
            if (!cancellationToken.CanBeCanceled || source == null)
                return task;
            var promise = new Promise();
            CancellationTokenRegistration registration =
                cancellationToken.Register(() => promise.SetException(new OperationCanceledException(cancellationToken)));
            source.OnCompleted(() =>
            {
                registration.Dispose();
                if (source.Status == UniTaskStatus.Succeeded)
                    promise.SetDone();
                else
                    promise.SetException(source.Error);
            });
            return new UniTask(promise);
        }

        public static UniTask<bool> SuppressCancellationThrow(this UniTask task)
        {
            Promise source = task.Source;
            if (source == null)
                return new UniTask<bool>(false);
            var promise = new Promise<bool>();
            source.OnCompleted(() => Suppress(source, promise, () => source.Status == UniTaskStatus.Canceled));
            return new UniTask<bool>(promise);
        }

        public static UniTask<(bool IsCanceled, T Result)> SuppressCancellationThrow<T>(this UniTask<T> task)
        {
            Promise<T> source = task.Source;
            if (source == null)
                return new UniTask<(bool, T)>((false, task.GetAwaiter().GetResult()));
            var promise = new Promise<(bool, T)>();
            source.OnCompleted(() => Suppress(source, promise, () => (source.Status == UniTaskStatus.Canceled, source.Result)));
            return new UniTask<(bool, T)>(promise);
        }

        public static async UniTask AsUniTask(this Task task) => await task;

        private static void Suppress<TResult>(Promise source, Promise<TResult> target, Func<TResult> result)
        {
            if (source.Status == UniTaskStatus.Faulted)
                target.SetException(source.Error);
            else
                target.SetResult(result());
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private Promise _promise;
        private IAsyncStateMachine _machine;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task => new(_promise);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine =>
            stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) => _machine = stateMachine;

        public void SetResult() => _promise?.SetDone();

        public void SetException(Exception exception) => (_promise ??= new Promise()).SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new Promise();
            awaiter.OnCompleted(MachineBox.Of(ref _machine, ref stateMachine).MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new Promise();
            awaiter.UnsafeOnCompleted(MachineBox.Of(ref _machine, ref stateMachine).MoveNext);
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private Promise<T> _promise;
        private IAsyncStateMachine _machine;
        private T _result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        public UniTask<T> Task => _promise == null ? new UniTask<T>(_result) : new UniTask<T>(_promise);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine =>
            stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) => _machine = stateMachine;

        public void SetResult(T result)
        {
            if (_promise == null)
                _result = result;
            else
                _promise.SetResult(result);
        }

        public void SetException(Exception exception) => (_promise ??= new Promise<T>()).SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new Promise<T>();
            awaiter.OnCompleted(MachineBox.Of(ref _machine, ref stateMachine).MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new Promise<T>();
            awaiter.UnsafeOnCompleted(MachineBox.Of(ref _machine, ref stateMachine).MoveNext);
        }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        private IAsyncStateMachine _machine;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine =>
            stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) => _machine = stateMachine;

        public void SetResult()
        {
        }

        public void SetException(Exception exception)
        {
            if (exception is not OperationCanceledException)
                Debug.LogException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            awaiter.OnCompleted(MachineBox.Of(ref _machine, ref stateMachine).MoveNext);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            awaiter.UnsafeOnCompleted(MachineBox.Of(ref _machine, ref stateMachine).MoveNext);
    }

    internal static class MachineBox
    {
        /// <summary>Boxes a struct state machine once, so every later resume runs the same copy.</summary>
        public static IAsyncStateMachine Of<TStateMachine>(ref IAsyncStateMachine box, ref TStateMachine stateMachine)
            where TStateMachine : IAsyncStateMachine
        {
            if (box != null)
                return box;
            IAsyncStateMachine boxed = stateMachine;
            boxed.SetStateMachine(boxed);
            return box = boxed;
        }
    }
}
