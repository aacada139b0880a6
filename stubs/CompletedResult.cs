// Stand-in helper: an IAsyncResult that is already complete, for the Begin/End pairs below.
using System;
using System.Threading;

namespace Stubs
{
    /// <summary>
    /// The result of an operation that finished before its Begin call returned.
    /// </summary>
    internal class CompletedResult : IAsyncResult
    {
        private static readonly ManualResetEvent signalled = new ManualResetEvent(true);

        public CompletedResult(object state, object value)
        {
            AsyncState = state;
            Value = value;
        }

        /// <summary>
        /// What the matching End call returns.
        /// </summary>
        public object Value { get; private set; }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return signalled; } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }

        /// <summary>
        /// Makes a completed result and runs the callback with it.
        /// </summary>
        public static IAsyncResult Complete(AsyncCallback callback, object state, object value)
        {
            CompletedResult result = new CompletedResult(state, value);
            if (callback != null)
                callback(result);
            return result;
        }
    }
}
