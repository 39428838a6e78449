// The device host of the Android stand-in: runs the app's UI thread (the host's main thread) until
// the app's work settles: nothing due on the UI queue, no HTTP request in flight, no busy pool thread.
using System.Diagnostics;
using Android.Host;

namespace DeviceHost
{
    public static class Settling
    {
        public static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(200);
        public static readonly TimeSpan CommandBound = TimeSpan.FromSeconds(10);

        private static int _requestsInFlight;

        /// <summary>Counts the app's HTTP requests in flight (HttpClient and HttpWebRequest report them).</summary>
        public static void Start() => DiagnosticListener.AllListeners.Subscribe(new ListenerObserver());

        /// <summary>Runs the UI work that is due now (before a command acts on the screen).</summary>
        public static void PumpDue()
        {
            try
            {
                UiThread.Pump();
            }
            catch (Exception e)
            {
                Commands.Crash(e);
            }
        }

        /// <summary>
        /// Pumps the UI thread until the app has been idle for <paramref name="quiet"/>, or until
        /// <paramref name="bound"/> has passed; with <paramref name="delayed"/> it also waits for UI
        /// work posted to run later within the bound. Says so when the bound cut it short.
        /// </summary>
        public static void Settle(TimeSpan quiet, TimeSpan bound, bool delayed)
        {
            var start = DateTime.UtcNow;
            var deadline = start + bound;
            DateTime? idleSince = null;
            while (true)
            {
                var ran = 0;
                try
                {
                    ran = UiThread.Pump();
                }
                catch (Exception e)
                {
                    ran = 1;
                    Commands.Crash(e);
                }
                var now = DateTime.UtcNow;
                var next = UiThread.NextDue;
                ThreadPool.GetMaxThreads(out var maxThreads, out _);
                ThreadPool.GetAvailableThreads(out var freeThreads, out _);
                var requests = Volatile.Read(ref _requestsInFlight);
                var busy = ran > 0 || requests > 0 || maxThreads - freeThreads > 0 || ThreadPool.PendingWorkItemCount > 0
                    || next == TimeSpan.Zero || (delayed && next != null && now + next.Value < deadline);
                if (busy)
                {
                    idleSince = null;
                }
                else if ((idleSince ??= now) + quiet <= now)
                {
                    return;
                }
                if (now >= deadline)
                {
                    Console.WriteLine($"(still busy after {(now - start).TotalSeconds:0} s: {requests} HTTP requests in flight, {maxThreads - freeThreads} background threads working)");
                    return;
                }
                UiThread.WaitForWork(TimeSpan.FromMilliseconds(20));
            }
        }

        private sealed class ListenerObserver : IObserver<DiagnosticListener>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(new HttpObserver());
                }
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }

        private sealed class HttpObserver : IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(KeyValuePair<string, object> value)
            {
                if (value.Key == "System.Net.Http.HttpRequestOut.Start")
                {
                    Interlocked.Increment(ref _requestsInFlight);
                }
                else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
                {
                    Interlocked.Decrement(ref _requestsInFlight);
                }
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }
    }
}
