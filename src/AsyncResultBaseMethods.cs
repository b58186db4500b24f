/*
 * Finishes an asynchronous operation. SetAsCompleted stores the outcome, marks the operation done,
 * wakes any waiter and then runs the callback. EndInvoke blocks until that has happened and
 * rethrows a stored failure.
 */
using System;
using System.Threading;

internal abstract partial class AsyncResultBase {
    #region METHODS
    public void SetAsCompleted(Exception exception, bool completedSynchronously) {
        this.exception = exception;
        // 1 records a synchronous completion and 2 an asynchronous one, and the exception is
        // stored before this flag is set.
        Interlocked.Exchange(ref isCompleted, completedSynchronously ? 1 : 2);
        if (manualResetEvent != null) {
            manualResetEvent.Set();
        }
        if (asyncCallback != null) {
            asyncCallback(this);
        }
    }

    public void Fail(Exception exception, bool completedSynchronously) {
        SetAsCompleted(exception, completedSynchronously);
    }

    /// <summary>
    /// Waits for complete, then throws the exception the operation failed with, if any.
    /// </summary>
    public void EndInvoke() {
        if (!IsCompleted) {
            AsyncWaitHandle.WaitOne();
        }
        if (exception != null) {
            throw exception;
        }
    }
    #endregion
}
