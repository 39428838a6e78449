// Stand-in of the Android host: the one UI thread. Work posted by Handler, RunOnUiThread,
// await continuations and activity transitions waits in a queue until the device host pumps it.
namespace Android.Host
{
    public static class UiThread
    {
        private static readonly object _lock = new object();
        private static readonly List<(DateTime Due, long Order, Action Work)> _queue = new List<(DateTime, long, Action)>();
        private static long _order;
        private static Thread _thread;

        /// <summary>Makes the calling thread the UI thread (the device host calls this once, first).</summary>
        public static void Attach()
        {
            _thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext());
        }

        public static bool IsUiThread => _thread == null || _thread == Thread.CurrentThread;

        public static void Post(Action work, TimeSpan delay = default)
        {
            lock (_lock)
            {
                _queue.Add((DateTime.UtcNow + delay, _order++, work));
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>Runs on the calling (UI) thread now, or posts it when called from another thread.</summary>
        public static void Run(Action work)
        {
            if (IsUiThread)
            {
                work();
            }
            else
            {
                Post(work);
            }
        }

        /// <summary>Runs every queued item that is due, including items they queue; returns how many ran.</summary>
        public static int Pump()
        {
            var count = 0;
            while (TakeDue(out var work))
            {
                work();
                count++;
            }
            return count;
        }

        /// <summary>Time until the next queued item is due; null when nothing is queued.</summary>
        public static TimeSpan? NextDue
        {
            get
            {
                lock (_lock)
                {
                    if (_queue.Count == 0)
                    {
                        return null;
                    }
                    var due = _queue.Min(q => q.Due) - DateTime.UtcNow;
                    return due < TimeSpan.Zero ? TimeSpan.Zero : due;
                }
            }
        }

        /// <summary>Blocks until work is posted or the timeout passes (for a host waiting on background tasks).</summary>
        public static void WaitForWork(TimeSpan timeout)
        {
            lock (_lock)
            {
                var next = _queue.Count == 0 ? timeout : _queue.Min(q => q.Due) - DateTime.UtcNow;
                if (next > TimeSpan.Zero)
                {
                    Monitor.Wait(_lock, next < timeout ? next : timeout);
                }
            }
        }

        private static bool TakeDue(out Action work)
        {
            lock (_lock)
            {
                var now = DateTime.UtcNow;
                var index = -1;
                for (var i = 0; i < _queue.Count; i++)
                {
                    if (_queue[i].Due <= now && (index < 0 || _queue[i].Due < _queue[index].Due
                        || (_queue[i].Due == _queue[index].Due && _queue[i].Order < _queue[index].Order)))
                    {
                        index = i;
                    }
                }
                work = index < 0 ? null : _queue[index].Work;
                if (index >= 0)
                {
                    _queue.RemoveAt(index);
                }
                return work != null;
            }
        }

        private sealed class UiSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
