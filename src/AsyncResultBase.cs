/*
 * Holds the state behind an IAsyncResult: the caller's callback and state, a completion flag and a
 * lazily made wait handle. isCompleted is 0 while pending and 1 when completed synchronously, and
 * any other nonzero value means completed asynchronously.
 */
using System;
using System.Threading;

internal abstract partial class AsyncResultBase : IAsyncResult {
    private readonly AsyncCallback asyncCallback;
    private readonly object asyncState;
    private int isCompleted;
    private ManualResetEvent manualResetEvent;
    private Exception exception;

    public AsyncResultBase(AsyncCallback callback, object state) {
        asyncCallback = callback;
        asyncState = state;
    }

    public object AsyncState {
        get { return asyncState; }
    }

    public WaitHandle AsyncWaitHandle {
        get {
            if (manualResetEvent == null) {
                bool done = IsCompleted;
                var mre = new ManualResetEvent(done);
                if (Interlocked.CompareExchange(ref manualResetEvent, mre, null) != null) {
                    mre.Close();
                } else if (!done && IsCompleted) {
                    manualResetEvent.Set();
                }
            }
            return manualResetEvent;
        }
    }

    public bool CompletedSynchronously {
        get { return isCompleted == 1; }
    }

    public bool IsCompleted {
        get { return isCompleted != 0; }
    }
}
