using System;
using System.Threading;
using System.Threading.Tasks;
namespace Branelor.Multiwell.Utilities
{
    /// <summary>
    /// Awaitable manual-reset event whose tasks complete with true on Set() or false when a
    /// WaitAsync timeout fires first.
    /// </summary>
    public class AsyncManualResetEvent : IDisposable
    {
        volatile TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

        private Timer timer;

        public Task<bool> WaitAsync()
        {
            return tcs.Task;
        }

        public Task<bool> WaitAsync(int timeout)
        {
            // Each call replaces the timer without disposing the previous one; a pending earlier
            // timer completes only the task it was started for.
            var source = tcs;
            timer = new Timer(OnTimerElapsed, source, timeout, -1);
            return source.Task;
        }

        private void OnTimerElapsed(object state)
        {
            // TrySetResult is used, so a timeout after Set leaves the true result in place.
            var source = (TaskCompletionSource<bool>)state;
            if (!source.Task.IsCompleted)
            {
                source.TrySetResult(false);
            }
        }

        public void Set(bool result = true)
        {
            tcs.TrySetResult(result);
        }

        public void Reset()
        {
            while (true)
            {
                var t = tcs;
                // Only a completed source is swapped; the compare-exchange retries if another
                // thread replaced it meanwhile, so waiters never lose an unsignalled task.
                if (!t.Task.IsCompleted ||
                    Interlocked.CompareExchange(ref tcs, new TaskCompletionSource<bool>(), t) == t)
                    return;
            }
        }

        public void Dispose()
        {
            timer?.Dispose();
        }
    }
}
