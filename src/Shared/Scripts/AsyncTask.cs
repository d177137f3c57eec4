/*
 * Completion flags that coroutines can yield on. A coroutine yielding one of these tasks resumes
 * once keepWaiting turns false, which happens when the code producing the result calls Complete or
 * Cancel. The status base classes expose only the read side, so holders of those types can wait
 * and read but not complete.
 */
using UnityEngine;

namespace Shared.Scripts
{
    public abstract class AsyncTaskStatus : CustomYieldInstruction
    {
        public abstract bool IsComplete { get; }
    }

    public class AsyncTask : AsyncTaskStatus
    {
        /// <summary>
        /// Starts false and only Complete sets it, so the task never goes back to pending.
        /// </summary>
        private bool _isComplete;
        public readonly string Name;

        public AsyncTask()
        {
            // Name is empty when the task is built without one.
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
        /// <summary>
        /// Result keeps its type's default value until Complete is called, and also after a cancel.
        /// </summary>
        public T Result { get; protected set; }
        public bool Cancelled { get; protected set; }

        public abstract bool IsComplete { get; }
    }

    /// <summary>
    /// Awaitable task usable as a coroutine yield instruction; it stays pending until Complete or
    /// Cancel is called, and then IsComplete stays true.
    /// </summary>
    public class AsyncTask<T> : AsyncTaskStatusT<T>
    {
        public readonly string Name;
        private bool _isComplete;

        public AsyncTask() : this(string.Empty)
        {
        }

        public AsyncTask(string name)
        {
            Name = name;
        }

        public override bool IsComplete => _isComplete;

        public void Complete(T result)
        {
            Result = result;
            _isComplete = true;
        }
        
        /// <summary>
        /// Cancelling also counts as complete, so anything waiting on this task resumes; callers
        /// must check Cancelled before reading Result.
        /// </summary>
        public void Cancel()
        {
            Cancelled = true;
            _isComplete = true;
        }

        public override bool keepWaiting => !IsComplete;
    }

    public class DialogAsyncTask<T> : AsyncTask<T>
    {
        /// <summary>
        /// True only after RequestBack has been called.
        /// </summary>
        public bool GoBack { get; private set; }

        /// <summary>
        /// Marks the request as a back navigation and cancels, so a waiter sees both GoBack and
        /// Cancelled as true.
        /// </summary>
        public void RequestBack()
        {
            GoBack = true;
            Cancel();
        }
    }
}
