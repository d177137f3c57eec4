using System;
using System.Collections.Generic;

namespace Game.Util
{
    /// <summary>
    /// Copy-on-write list: Clone is cheap and shares storage until either side writes.
    /// </summary>
    public class CowList<T> where T : class
    {
        /// <summary>
        /// True while the list may still be shared with a clone or the instance it was cloned
        /// from; the first mutation takes a private copy.
        /// </summary>
        private bool isShared;
        private List<T> list = new List<T>();

        public CowList()
        {
            isShared = false;
            list = new List<T>();
        }

        /// <summary>
        /// Both sides are flagged, so whichever writes first takes its own copy and the other
        /// keeps the shared list unchanged.
        /// </summary>
        private CowList(CowList<T> other)
        {
            isShared = true;
            other.isShared = true;
            list = other.list;
        }

        public void Add(T item)
        {
            if(isShared)
            {
                list = new List<T>(list);
                isShared = false;
            }
            list.Add(item);
        }

        public void Remove(T item)
        {
            if(isShared)
            {
                list = new List<T>(list);
                isShared = false;
            }
            list.Remove(item);
        }

        public bool Contains(T item)
        {
            return list.Contains(item);
        }

        public T this[int key]
        {
            // Reads never copy, so indexers and enumeration see the shared storage.
            get => list[key];
        }

        public T Get(int index)
        {
            return list[index];
        }

        public CowList<T> Clone()
        {
            return new CowList<T>(this);
        }

        public int Count { get => list.Count; }

        /// <summary>
        /// Exposed so foreach works.
        /// </summary>
        public IEnumerator<T> GetEnumerator()=> list.GetEnumerator(); 
    }
}
