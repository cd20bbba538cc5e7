/*
 * Pools plain class instances with the same array layout as ObjectPool: the first head slots are
 * in use, later slots are idle or null. Get always grows the array when it is full. Return runs
 * the optional reset callback and then IResetable.Reset before swapping the item out of the used
 * region. New items come from the factory if given, otherwise ScriptableObject.CreateInstance for
 * ScriptableObject types, otherwise new T(). A typed WeakReference wrapper follows.
 */
using System;
using UnityEngine;

namespace King.Core.Memory
{
#region Pool

    public class Pool<T> where T : class, new()
    {
        /// <summary>
        /// Type checks are computed once in the constructor and stored as bits, so Return and
        /// Allocate do not repeat reflection.
        /// </summary>
        [Flags]
        private enum PoolFlags : byte
        {
            None             = 0,
            ScriptableObject = 1 << 0,
            Resetable        = 1 << 1,
        }

        T[] pool;
        int head;
        Action<T> resetFunc;
        Func<T> factoryFunc;
        PoolFlags flags;

        /// <summary>
        /// preAllocateCount must not exceed capacity, or filling the array throws
        /// IndexOutOfRangeException. A capacity of 0 is allowed because Get grows the array.
        /// </summary>
        public Pool(int capacity, Action<T> reset = null, Func<T> factory = null, int preAllocateCount = 0)
        {
            pool = new T[capacity];
            head = 0;
            resetFunc = reset;
            factoryFunc = factory;

            flags = PoolFlags.None;
            if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)))
            {
                flags |= PoolFlags.ScriptableObject;
            }

            if (typeof(IResetable).IsAssignableFrom(typeof(T)))
            {
                flags |= PoolFlags.Resetable;
            }

            for (int i = 0; i < preAllocateCount; ++i)
            {
                pool[i] = Allocate();
            }
        }

        public int Capacity { get { return pool.Length; } }

        public int UsedCount { get { return head; } }

        public int AllocatedCount { get; private set; }

        public T Get()
        {
            if (UsedCount >= Capacity)
            {
                // Doubles with a minimum of one (0 to 1, 8 to 16). Unlike ObjectPool, this pool
                // always grows and never returns null.
                var newPool = new T[Mathf.Max(pool.Length * 2, 1)];
                for (int i = 0; i < pool.Length; ++i)
                {
                    newPool[i] = pool[i];
                }
                pool = newPool;
            }

            // A slot is still null if it was never preallocated.
            var item = pool[head];
            if (item == null)
            {
                item = Allocate();
                pool[head] = item;
            }

            ++head;

            return item;
        }

        public void Return(T item)
        {
            if (item == null)
            {
                return;
            }

            for (int i = 0;i < head; ++i)
            {
                if (pool[i] == item)
                {
                    // The callback runs before IResetable.Reset, so both apply when T implements
                    // IResetable.
                    if (resetFunc != null)
                    {
                        resetFunc(item);
                    }

                    if ((flags & PoolFlags.Resetable) != 0)
                    {
                        ((IResetable)item).Reset();
                    }

                    // Maintain the pool
                    pool[i] = pool[head - 1];
                    pool[head - 1] = item;
                    --head;

                    return;
                }
            }

            // Finding the item past head means it was already returned; it is only logged.
            for (int i = head; i < pool.Length; ++i)
            {
                if (pool[i] == item)
                {
                    Debug.LogWarning("Returning already returned item to pool: " + item);
                    return;
                }
            }

            Debug.LogWarning("Returning unpooled item to pool: " + item);
        }

        /// <summary>
        /// A factory, when supplied, takes priority even for ScriptableObject types.
        /// </summary>
        T Allocate()
        {
            T item = null;
            if (factoryFunc != null)
            {
                item = factoryFunc();
            }
            else if ((flags & PoolFlags.ScriptableObject) != 0)
            {
                item = ScriptableObject.CreateInstance(typeof(T)) as T;
            }
            else
            {
                item = new T();
            }

            AllocatedCount += 1;

            return item;
        }
    }

#endregion

#region WeakReference

    /// <summary>
    /// Gives WeakReference a typed Target plus implicit conversions both ways.
    /// </summary>
    [System.Serializable]
    public class WeakReference<T> : WeakReference where T:class
    {
        public WeakReference(T target) : base(target) {}
        public WeakReference(T target, bool trackResurrection) : base(target, trackResurrection) {}

        protected WeakReference(System.Runtime.Serialization.SerializationInfo info,
                                System.Runtime.Serialization.StreamingContext context) :
        base(info, context)
        {
        }

        public new T Target
        {
            get
            {
                return (T) base.Target;
            }

            set
            {
                base.Target = value;
            }
        }

        /// <summary>
        /// Yields null once the target has been collected.
        /// </summary>
        public static implicit operator T (WeakReference<T> weakRef)
        {
            return weakRef.Target;
        }

        public static implicit operator WeakReference<T> (T obj)
        {
            return new WeakReference<T>(obj);
        }
    }

#endregion
}
