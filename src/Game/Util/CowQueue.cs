using System.Collections.Generic;
using System.Linq;

namespace Game.Util
{
    /// <summary>
    /// Queue implementation based on the Copy-on-Write pattern.
    /// This allows you to clone/copy the queue on notify for listeners without worrying about race conditions (at least as long as you stay single threaded)
    /// </summary>
    public class CowQueue<T>
    {
        private bool isShared;
        private Queue<T> queue = new Queue<T>();

        public CowQueue()
        {
            isShared = false;
            queue = new Queue<T>();
        }

        public CowQueue(IEnumerable<T> items)
        {
            isShared = false;
            queue = new Queue<T>(items);
        }

        /// <summary>
        /// As with CowList, both sides are marked shared, so the first to mutate takes its own
        /// copy.
        /// </summary>
        private CowQueue(CowQueue<T> other)
        {
            isShared = true;
            other.isShared = true;
            queue = other.queue;
        }

        public CowQueue<T> Clone()
        {
            return new CowQueue<T>(this);
        }

        /// <summary>
        /// Dequeue copies before removing so the original instance keeps its item; an empty queue
        /// throws InvalidOperationException from Queue.
        /// </summary>
        public T Dequeue()
        {
            if(isShared) 
            {
                queue = new Queue<T>(queue);
                isShared = false;
            }
            return queue.Dequeue();
        }

        public void Enqueue(T item)
        {
            if(isShared) 
            {
                queue = new Queue<T>(queue);
                isShared = false;
            }
            queue.Enqueue(item);
        }

        /// <summary>
        /// Returns a fresh list in dequeue order, so callers can modify it without affecting this
        /// queue.
        /// </summary>
        public List<T> ToList() => queue.ToList();

        public int Count { get => queue.Count; }
    }
}
