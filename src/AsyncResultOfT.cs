using System;

internal class AsyncResult<T> : AsyncResultBase {
    private T result;

    public AsyncResult(AsyncCallback callback, object state)
        : base(callback, state) {
    }

    public void SetResult(T result, bool completedSynchronously)
    {
        // The result is stored before completion is signalled, so a waiter woken by the signal
        // reads it set.
        this.result = result;
        SetAsCompleted(null, completedSynchronously);
    }

    /// <summary>
    /// End the operation.  Waits for complete.
    /// </summary>
    /// <returns>The result of the operation</returns>
    public T GetResult()
    {
        EndInvoke();
        return this.result;
    }
}
