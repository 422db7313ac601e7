/*
 * Tracks a countdown of pending loading steps and reports when all of them have finished. The
 * count starts at the number of external steps, and each attached async process adds one more
 * step. Each finished step, whether external or an attached process, calls DoProgress, which
 * lowers the count and fires the progress callback. At zero it marks the loading complete, fires
 * the completion callback and disposes the shared cancellation source. FreezeTillDone lets callers
 * await that moment.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace Code.Infrastructure.Loadings
{
    public class Loading
    {
        private int _progress;
        private Action _completed;
        private Action<Loading> _loadProgress;
        private CancellationTokenSource _cts;
        
        public Loading(int externalMaxProgress, Action completed, Action<Loading> loadProgress = null)
        {
            // The count starts at the external total and falls to zero. For example, new
            // Loading(2, ...) followed by one AttachProcess gives 3, so two external DoProgress
            // calls plus the finished process complete it.
            _progress = externalMaxProgress;
            MaxProgress = externalMaxProgress;
            _completed = completed;
            _loadProgress = loadProgress;
        }

        public int CurrentProgress => _progress;
        public int MaxProgress { get; private set; }
        public bool Completed { get; private set; }

        public void DoProgress()
        {
            _progress--;
            _loadProgress?.Invoke(this);
            if (_progress == 0)
            {
                Completed = true;
                _completed?.Invoke();
                _cts?.Dispose();
                _cts = null;
            }
        }

        public async UniTask FreezeTillDone()
        {
            // The token source is created lazily by whichever of this method or AddLoadProcess
            // runs first, and both share it.
            _cts ??= new CancellationTokenSource();
            try
            {
                await UniTask.WaitUntil(this, c => Completed)
                    .AttachExternalCancellation(_cts.Token)
                    .SuppressCancellationThrow();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                throw;
            } 
        }

        public Loading AttachProcess(Func<UniTask> process)
        {
            AddLoadProcess(process).Forget();
            return this;
        }

        public async UniTaskVoid AddLoadProcess(Func<UniTask> loader)
        {
            _cts ??= new CancellationTokenSource();
            
            // Both counters are raised before the loader runs, so the step is counted even when
            // the loader finishes in the same frame.
            MaxProgress++;
            _progress++;
            
            try
            {
                await loader().AttachExternalCancellation(_cts.Token);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                throw;
            } 
            finally
            {
                // Runs on success, failure and cancellation alike, so a failed loader still counts
                // as a finished step.
                DoProgress();
            }
        }
    }
}
