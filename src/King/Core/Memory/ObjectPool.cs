/*
 * Keeps reusable instances of Prefab in one array whose first head slots are handed out and whose
 * remaining slots are idle or still null. Get takes the slot at head, instantiating lazily. Return
 * finds the item among the used slots, optionally resets it, deactivates and reparents it to the
 * pool, and swaps it to the end of the used region. Awake builds the array, so Get and Return need
 * Awake to have run first.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace King.Core.Memory
{
    public abstract class ObjectPool : MonoBehaviour
    {
        #region Public

        [Header("Pool")]
        public GameObject Prefab;

        public int Capacity
        {
            get
            {
                return pool.Length;
            }
        }

        public int InitialCapacity
        {
            get
            {
                return initialCapacity;
            }
        }

        public bool PreAllocate
        {
            get
            {
                return preAllocate;
            }
        }

        public bool AllowGrowth
        {
            get
            {
                return allowGrowth;
            }
        }

        public bool ExecuteReset
        {
            get
            {
                return executeReset;
            }
        }

        public int UsedCount
        {
            get
            {
                return head;
            }
        }

        public int AllocatedCount { get; private set; }

        public GameObject Get(Transform parent = null)
        {
            if (UsedCount >= Capacity)
            {
                if (allowGrowth)
                {
                    // Capacity doubles, with a minimum of one: 0 becomes 1 and 4 becomes 8. New
                    // slots stay null until used.
                    var newPool = new GameObject[Mathf.Max(pool.Length * 2, 1)];
                    for (int i = 0;i < pool.Length; ++i)
                    {
                        newPool[i] = pool[i];
                    }
                    pool = newPool;
                }
                else
                {
                    Debug.LogWarning("Allocating beyond object pool size (" + pool.Length + ")");
                    // Without growth, a full pool returns null, which callers must handle.
                    return null;
                }
            }

            var item = pool[head];
            // A slot is null when preAllocate is off or the array has just grown.
            if (item == null)
            {
                item = Allocate();
                pool[head] = item;
            }

            // A null parent puts the item at the scene root. The local transform is reset because
            // a reused item keeps whatever it had when returned.
            item.transform.SetParent(parent, false);
            item.transform.localPosition = Vector3.zero;
            item.transform.localRotation = Quaternion.identity;
            item.transform.localScale = Vector3.one;

            item.SetActive(true);

            ++head;

            return item;
        }

        public void Return(GameObject item)
        {
            if (item == null)
            {
                return;
            }

            // Linear search over the used region, so Return costs time in proportion to UsedCount.
            for (int i = 0;i < head; ++i)
            {
                if (pool[i] == item)
                {
                    // Execute the cleanup over this gameobject which includes all the children
                    if (executeReset)
                    {
                        foreach (var child in item.GetComponentsInChildren<Transform>())
                        {
                            // Calls Reset on every IResetable component on the item and all of its
                            // children.
                            ExecuteEvents.Execute<IResetable>(child.gameObject, null, (obj, eventData) => obj.Reset());
                        }
                    }

                    item.SetActive(false);
                    item.transform.SetParent(transform, false);

                    // Maintain the pool
                    pool[i] = pool[head - 1];
                    pool[head - 1] = item;
                    --head;

                    return;
                }
            }

            // An item in the idle region has already been returned, so it only produces a warning.
            for (int i = head; i < pool.Length; ++i)
            {
                if (pool[i] == item)
                {
                    Debug.LogWarning("Returning already returned object to pool: " + item);
                    return;
                }
            }

            Debug.LogWarning("Returning unpooled object to pool: " + item);
        }

        #endregion

        #region Private

        [SerializeField]
        private bool preAllocate = true;

        [SerializeField]
        private int initialCapacity;

        [SerializeField]
        private bool allowGrowth;

        [Header("Callbacks")]
        [SerializeField]
        private bool executeReset = true;

        private GameObject[] pool;
        private int head;

        /// <summary>
        /// New instances start inactive under the pool object, and AllocatedCount counts every
        /// instantiation.
        /// </summary>
        private GameObject Allocate()
        {
            var go = Instantiate(Prefab) as GameObject;
            go.SetActive(false);
            go.transform.SetParent(transform, false);

            AllocatedCount++;

            return go;
        }

        private void Awake()
        {
            // If initialCapacity is 0, the array is empty and the first Get either grows it to one
            // slot or returns null.
            pool = new GameObject[initialCapacity];
            head = 0;

            if (preAllocate)
            {
                for (int i = 0;i < pool.Length; ++i)
                {
                    pool[i] = Allocate();
                }
            }
        }

        #endregion
    }
}
