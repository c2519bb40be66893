/*
 * Pools AnimatedBush instances cloned from one prefab loaded from Resources under
 * Prefabs/AnimatedBush. The constructor pre-creates initialSize inactive clones. Pop takes one
 * from the stack, or instantiates a fresh inactive clone when the stack is empty, so the pool
 * grows instead of failing. Push stores an instance without changing its active state.
 */
using System.Collections.Generic;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    public class BushPool
    {
        private readonly Stack<AnimatedBush> pool;
        private readonly AnimatedBush prefab;

        /// <summary>
        /// initialSize is a byte, so at most 255 clones are pre-created.
        /// </summary>
        internal BushPool(byte initialSize, string prefabName)
        {
            pool = new Stack<AnimatedBush>(initialSize);
            prefab = Resources.Load<AnimatedBush>("Prefabs/AnimatedBush/" + prefabName);

            for (var i = 0; i < initialSize; i++)
            {
                Push(Create());
            }
        }

        private AnimatedBush Create()
        {
            var animatedBush = Object.Instantiate(prefab);
            animatedBush.gameObject.SetActive(false);

            return animatedBush;
        }

        internal void Push(AnimatedBush animatedBush)
        {
            pool.Push(animatedBush);
        }

        internal AnimatedBush Pop()
        {
            if (pool.Count == 0) return Create();

            return pool.Pop();
        }

        
    }
}
