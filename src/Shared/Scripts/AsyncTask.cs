using UnityEngine;

namespace Shared.Scripts
{
    public abstract class AsyncTaskStatus : CustomYieldInstruction
    {
        public abstract bool IsComplete { get; }
    }

    public class AsyncTask : AsyncTaskStatus
    {
        private bool _isComplete;
        public readonly string Name;

        public AsyncTask()
        {
            Name = string.Empty;
        }

        public AsyncTask(string name)
        {
            Name = name;
        }

        public override bool IsComplete { get { return _isComplete; } }

        public void Complete()
        {
            _isComplete = true;
        }

        //YieldInstruction
        public override bool keepWaiting { get { return !IsComplete; } }
    }

    public abstract class AsyncTaskStatusT<T>: CustomYieldInstruction
    {
        public T Result { get; protected set; }
        public bool Cancelled { get; protected set; }

        public abstract bool IsComplete { get; }
    }
}
