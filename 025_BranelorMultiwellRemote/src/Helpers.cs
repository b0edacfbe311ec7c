using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Remote
{
    /// <summary>
    /// Extension methods that carry a per-request timeout inside HttpRequestMessage.Properties,
    /// where TimeoutHandler reads it back.
    /// </summary>
    public static class HttpRequestExtensions
    {
        static string TimeoutPropertyKey = "RequestTimeout";
        
        /// <summary>
        /// Set the timeout override to use for this message. If a timeout is set
        /// to null, then the timeout will be set using HttpClient instead
        /// </summary>
        /// <param name="request"></param>
        /// <param name="timeout"></param>
        public static void SetTimeout(this HttpRequestMessage request, TimeSpan? timeout)
        {
            if (null == request)
            {
                throw new ArgumentNullException("request");
            }

            // Storing null still adds the key, but GetTimeout ignores it because null fails the
            // "is TimeSpan" test, so the handler falls back to its default.
            request.Properties[TimeoutPropertyKey] = timeout;
        }

        /// <summary>
        /// Get the message timeout. Note that this may return null, so use null coalescing
        /// when applying the timeout in a handler
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static TimeSpan? GetTimeout(this HttpRequestMessage request)
        {
            if (null == request) { throw new ArgumentNullException("request"); }

            object value;
            // Only a boxed TimeSpan counts; a missing key or a value of another type both yield
            // null.
            if (request.Properties.TryGetValue(TimeoutPropertyKey, out value) && (value is TimeSpan))
            {
                TimeSpan timeout = (TimeSpan)value;
                return timeout;
            }

            return null;
        }
    }

    /// <summary>
    /// Handler to simulate a request/response timeout
    /// </summary>
    class TimeoutHandler : DelegatingHandler
    {
        /// <summary>
        /// The default timeout is 100 seconds
        /// </summary>
        public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(100);

        /// <summary>
        /// Applies a per-request timeout so that HttpClient.Timeout can stay infinite and each call
        /// can pick its own limit.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The linked source is disposed after the await, which also stops its pending
            // CancelAfter timer.
            using (CancellationTokenSource cts = GetCancellationTokenSource(request, cancellationToken))
            {
                try
                {
                    // A null source means an infinite timeout, so the caller's token is passed
                    // through unchanged.
                    return await base.SendAsync(request, (cts != null) ? cts.Token : cancellationToken);
                }
                catch (OperationCanceledException)  // cancellation was caused by timeout
                                                    when (!cancellationToken.IsCancellationRequested)
                {
                    // Only a cancellation the caller did not request is turned into a
                    // TimeoutException; a caller's cancel still surfaces as
                    // OperationCanceledException.
                    throw new TimeoutException();
                }
            }
        }
        private CancellationTokenSource GetCancellationTokenSource(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // See if we have a request override
            TimeSpan timeout = request.GetTimeout() ?? DefaultTimeout;
            // No token needed if timeout is infinite, the request will
            // used the default HttpClient timeout
            if (timeout == System.Threading.Timeout.InfiniteTimeSpan) { return null; }

            // Linking keeps caller cancellation working while CancelAfter adds the deadline, e.g.
            // a 5 s override cancels after 5 s even if the caller never cancels.
            CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(timeout);
            return cts;
        }
    }
}
