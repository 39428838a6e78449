/*
 * Runs a subclass's JustDoItAsync on one background loop: first after the start delay, then after
 * each interval, or as soon as ForceNext releases the semaphore. State is shared between callers
 * and the loop and is changed only under _stateLock. A suspended worker still wakes on schedule
 * but skips the job. Nothing runs until Start is called, and later calls to Start do nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.Services
{
    /// <summary>
    /// Runs a job in the background: once after a start delay, then every interval, or straight away when forced.
    /// A suspended worker skips its runs until it is resumed or forced.
    /// </summary>
    public abstract class BackgroundWorker
    {
        public enum WorkerStates
        {
            Stopped,
            Waiting,
            Running,
            Suspended
        }

        private readonly string _name;
        private readonly TimeSpan _interval;
        private readonly TimeSpan _startDelay;
        /// <summary>
        /// Starts at zero, so the loop waits out its full delay unless ForceNext releases it.
        /// </summary>
        private readonly SemaphoreSlim _wakeUp = new SemaphoreSlim(0);
        private readonly object _stateLock = new object();
        private Task _loop;

        public WorkerStates State { get; private set; } = WorkerStates.Stopped;

        public event Action Suspended;

        protected BackgroundWorker(string name, TimeSpan interval, int startDelayMilliseconds)
        {
            _name = name;
            _interval = interval;
            _startDelay = TimeSpan.FromMilliseconds(startDelayMilliseconds);
        }

        public abstract Task JustDoItAsync();

        public void Start()
        {
            lock (_stateLock)
            {
                // A second Start neither resets State nor starts a second loop.
                if (_loop != null)
                {
                    return;
                }

                State = WorkerStates.Waiting;
                _loop = Task.Run(RunAsync);
            }
        }

        public virtual void Suspend()
        {
            lock (_stateLock)
            {
                // Set whatever the current state is; if the job is running, the loop's finally
                // keeps Suspended, because it only turns Running back into Waiting.
                State = WorkerStates.Suspended;
            }

            LogHelper.Verbose(_name, "Suspended");
            Suspended?.Invoke();
        }

        public void Resume()
        {
            lock (_stateLock)
            {
                if (State == WorkerStates.Suspended)
                {
                    State = WorkerStates.Waiting;
                }
            }
        }

        /// <summary>
        /// Runs the job now rather than at the end of the interval, resuming the worker if it was suspended.
        /// </summary>
        public void ForceNext()
        {
            Resume();
            _wakeUp.Release();
        }

        private async Task RunAsync()
        {
            var wait = _startDelay;

            while (true)
            {
                await _wakeUp.WaitAsync(wait);
                // Drains the extra releases so that several ForceNext calls made while waiting or
                // running lead to one run, not one run per call.
                while (_wakeUp.CurrentCount > 0)
                {
                    _wakeUp.Wait(0);
                }

                // Only the first wait uses the start delay.
                wait = _interval;

                lock (_stateLock)
                {
                    if (State == WorkerStates.Suspended)
                    {
                        // Skips the job but keeps the loop going; the next wait is the full
                        // interval.
                        continue;
                    }

                    State = WorkerStates.Running;
                }

                try
                {
                    await JustDoItAsync();
                }
                catch (Exception ex)
                {
                    LogHelper.Error(_name, ex);
                }
                finally
                {
                    lock (_stateLock)
                    {
                        if (State == WorkerStates.Running)
                        {
                            State = WorkerStates.Waiting;
                        }
                    }
                }
            }
        }
    }
}
