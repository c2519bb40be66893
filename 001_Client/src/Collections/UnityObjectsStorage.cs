/*
 * Keeps Unity objects cloned from one prefab, split into an indexed list of active objects and a
 * stack of pooled ones. Pooled objects are reused before new ones are instantiated. Nothing here
 * activates, deactivates or destroys an object; the three events let callers react when an object
 * is instantiated, made active or pooled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Client.Collections
{
    public class UnityObjectsStorage<T> where T: UnityEngine.Object
    {
        public int Count => activeObjects.Count;
        public event Action<T> OnPlacedIntoPool;
        public event Action<T> OnActiveObjectAdded;
        public event Action<T> OnObjectInstantiated;
        public T this[int index]
        {
            get
            {
                return activeObjects[index];
            }
        }
        
        private T prefab;
        private Stack<T> pool = new Stack<T>();
        private List<T> activeObjects = new List<T>();

        public UnityObjectsStorage(T prefab)
        {
            SetPrefab(prefab);
        }

        public void SetPrefab(T prefab)
        {
            this.prefab = prefab;
        }

        public T AddActiveObject()
        {
            T obj = null;
            // Pooled entries that Unity has destroyed compare equal to null. They are popped and
            // discarded until a live one is found or the pool is empty.
            while (obj == null && pool.Count != 0)
            {
                obj = pool.Pop();
            }

            if (obj == null)
            {
                obj = GameObject.Instantiate(prefab);
                OnObjectInstantiated?.Invoke(obj);
            }

            activeObjects.Add(obj);

            OnActiveObjectAdded?.Invoke(obj);

            return obj;
        }

        public void SetActiveObjectsCount(int newCount)
        {
            // Grows by adding at the end and shrinks by pooling from the end, so the remaining
            // objects keep their indexes. With 5 active and newCount 3, index 4 and then index 3
            // are pooled.
            if (Count < newCount)
            {
                for (int i = Count; i < newCount; ++i)
                {
                    AddActiveObject();
                }
            }
            else
            {
                while (Count > newCount)
                {
                    MoveObjToPool(Count-1);
                }
            }
        }

        public void MoveObjToPool(int index)
        {
            pool.Push(activeObjects[index]);
            activeObjects.RemoveAt(index);

            OnPlacedIntoPool?.Invoke(pool.Peek());
        }

        public void AddObjToPool(T obj)
        {
            // Objects already pooled are ignored. Objects that were not active are still pushed
            // into the pool.
            if (pool.Contains(obj)) return;
            int index = activeObjects.IndexOf(obj);
            if (index > -1)
            {
                activeObjects.RemoveAt(index);
            }
            pool.Push(obj);
            OnPlacedIntoPool?.Invoke(obj);
        }
    }
}
