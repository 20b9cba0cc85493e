// Stand-in for Unity's resource manager (UnityEngine.ResourceManagement), not the real library: the
// handle of a load that completes later.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    /// <summary>A copyable view of one load; every copy sees the same operation.</summary>
    public struct AsyncOperationHandle<T>
    {
        private readonly Operation operation;

        internal AsyncOperationHandle(Operation operation)
        {
            this.operation = operation;
        }

        public AsyncOperationStatus Status => operation.Status;

        public T Result => operation.Result;

        public event Action<AsyncOperationHandle<T>> Completed
        {
            add => operation.Completed += value;
            remove => operation.Completed -= value;
        }

        internal sealed class Operation
        {
            public AsyncOperationStatus Status;
            public T Result;

            public event Action<AsyncOperationHandle<T>> Completed;

            public void Complete(T result)
            {
                Result = result;
                Status = result != null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
                Completed?.Invoke(new AsyncOperationHandle<T>(this));
            }
        }
    }
}
