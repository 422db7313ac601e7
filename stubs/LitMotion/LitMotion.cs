// Stand-in for LitMotion: a float tween driven by the engine's frames (LMotion.Create, WithOnComplete,
// WithOnCancel, Bind, MotionHandle) and its UniTask bridge (ToUniTask, which cancels the motion).
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace LitMotion
{
    public static class LMotion
    {
        public static MotionBuilder Create(float from, float to, float duration) => new(from, to, duration);
    }

    public sealed class MotionBuilder
    {
        private readonly float _from, _to, _duration;
        private Action _onComplete, _onCancel;

        internal MotionBuilder(float from, float to, float duration)
        {
            _from = from;
            _to = to;
            _duration = duration;
        }

        public MotionBuilder WithOnComplete(Action callback)
        {
            _onComplete = callback;
            return this;
        }

        public MotionBuilder WithOnCancel(Action callback)
        {
            _onCancel = callback;
            return this;
        }

        /// <summary>Starts the motion: each frame the value moves on by Time.deltaTime and is handed to action.</summary>
        public MotionHandle Bind(Action<float> action)
        {
            var handle = new MotionHandle(new Promise());
            float elapsed = 0f;
            EngineLoop.AddRunner(() =>
            {
                if (handle.CancelRequested)
                {
                    _onCancel?.Invoke();
                    handle.Completion.SetException(new OperationCanceledException());
                    return true;
                }

                elapsed += Time.deltaTime;
                action(_from + (_to - _from) * Mathf.Clamp01(elapsed / _duration));
                if (elapsed < _duration)
                    return false;
                _onComplete?.Invoke();
                handle.Completion.SetDone();
                return true;
            });
            return handle;
        }
    }

    /// <summary>
    /// LitMotion's MotionHandle is a struct that can be completed or cancelled directly; this one
    /// offers neither, and a motion stops early only through the token given to ToUniTask.
    /// </summary>
    public sealed class MotionHandle
    {
        internal readonly Promise Completion;
        internal bool CancelRequested;

        internal MotionHandle(Promise completion) => Completion = completion;
    }
}

namespace LitMotion.Extensions
{
    public static class MotionHandleExtensions
    {
        public static UniTask ToUniTask(this MotionHandle handle, CancellationToken cancellationToken = default)
        {
            cancellationToken.Register(() => handle.CancelRequested = true);
            return new UniTask(handle.Completion);
        }
    }
}
