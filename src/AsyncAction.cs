using System;

/// <summary>
/// Async result with no value; End rethrows the exception passed to Fail.
/// </summary>
internal class AsyncAction : AsyncResultBase {
    public AsyncAction(AsyncCallback callback, object state)
        : base(callback, state) {
    }

    public void Complete(bool completedSynchronously) {
        SetAsCompleted(null, completedSynchronously);
    }

    /// <summary>
    /// End the operation.  Waits for complete.
    /// </summary>
    public void End() {
        EndInvoke();
    }
}
