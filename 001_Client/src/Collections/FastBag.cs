using System;
using UnityEngine;

namespace Client.Collections
{
    /// <summary>
    /// An unordered list over a plain array: adding and removing cost no allocation, and removing
    /// moves the last element into the freed slot.
    /// </summary>
    public class FastBag<T>
    {
        private readonly string name;
        private T[] items;

        public FastBag(int capacity, string name)
        {
            items = new T[capacity];
            this.name = name;
        }

        public int Count { get; private set; }

        public T this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// A full bag doubles its array and says so in the log, since its capacity was meant to
        /// be enough.
        /// </summary>
        public void Add(T item)
        {
            if (Count == items.Length)
            {
                Array.Resize(ref items, items.Length * 2);
                Debug.LogWarning(name + ": capacity raised to " + items.Length);
            }
            items[Count++] = item;
        }

        /// <summary>
        /// Removes the element at the index by moving the last one into its place. An index
        /// outside the bag removes nothing and gives false.
        /// </summary>
        public bool TryReplaceByLastElement(int index)
        {
            if (index < 0 || index >= Count)
            {
                return false;
            }
            Count--;
            items[index] = items[Count];
            items[Count] = default(T);
            return true;
        }

        /// <summary>
        /// Empties the bag; with clearItems the slots are reset too, so they hold no references.
        /// </summary>
        public void Clear(bool clearItems)
        {
            if (clearItems)
            {
                Array.Clear(items, 0, Count);
            }
            Count = 0;
        }
    }
}
