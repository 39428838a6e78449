/*
 * Runs an action only after a set delay passes with no newer request, so a burst of calls runs
 * just its last action once. Each Debounce cancels pending delays and starts its own; when none is
 * left pending, the run ends and an action queued through QueueDebounce starts as a fresh
 * debounce.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    public class DebounceDispatcher
    {
        private int MillisecondsToWait = 0;

        public bool IsRunning { get; private set;}
        private Action CallQueue {get; set;}
        private List<CancellationTokenSource> StepperCancelTokens = new List<CancellationTokenSource>();
        private readonly object _lockThis = new object();
        /// <summary>
        /// Example: with the default 300, calls at 0 and 100 ms cancel the first delay and run only
        /// the second action at about 400 ms.
        /// </summary>
        public DebounceDispatcher(int millisecondsToWait = 300)
        {
            MillisecondsToWait = millisecondsToWait;
        }

        public void Debounce(Action func)
        {
            IsRunning = true;
            CancelAllStepperTokens(true);
            var newTokenSrc = new CancellationTokenSource();
            lock (_lockThis)
            {
                StepperCancelTokens.Add(newTokenSrc);
            }
            // The continuation runs whether the delay finished or was cancelled, so both paths are
            // handled inside it.
            Task.Delay(MillisecondsToWait, newTokenSrc.Token).ContinueWith(
                task =>
                {
                    if (!newTokenSrc.IsCancellationRequested)
                    {
                        // Cancels every source, this call's own included, then starts an empty
                        // list so the check below sees only debounces added after this point.
                        CancelAllStepperTokens(true);
                        StepperCancelTokens = new List<CancellationTokenSource>();
                        lock (_lockThis)
                        {
                            func.Invoke();
                        }
                    }
                    // A newer debounce that is still waiting finishes the run and calls the queue itself.
                    if (!StepperCancelTokens.Exists(token => !token.IsCancellationRequested))
                    {
                        IsRunning = false;
                        CallQueue?.Invoke();
                    }
                });
        }
        
        public void CancelAllStepperTokens(bool shouldContinue = true)
        {
            foreach (var cancelToken in StepperCancelTokens)
            {
                if(!cancelToken.IsCancellationRequested)
                    cancelToken.Cancel();
            }

            // Passing false marks the dispatcher idle.
            IsRunning = shouldContinue;
        }

        public void RestartDebounce(Action func)
        {
            Debounce(func);
        }

        private Action _queueAction = null;
        private bool _activeListener;

        public void QueueDebounce(Action func)
        {
            // If already running, start a queued debounce listener so that it reruns after we finish
            if (IsRunning)
            {
                // Only one queued action is held; while a listener is registered, later calls here
                // are ignored.
                if (!_activeListener)
                {
                    _queueAction = func;
                    _activeListener = true;
                    CallQueue += QueueListener;
                }
            }
            else
            {
                // If we're not running, just run it
                Debounce(func);
            }
        }

        /// <summary>
        /// Runs when a debounce run ends, restarting the queued action as a new debounce, then
        /// unregisters itself so it fires once.
        /// </summary>
        private void QueueListener()
        {
            if (_queueAction != null)
            {
                // No need to listen again, remove and run
                Debounce(_queueAction);
            }

            _activeListener = false;
            CallQueue -= QueueListener;
        }
    }
}
