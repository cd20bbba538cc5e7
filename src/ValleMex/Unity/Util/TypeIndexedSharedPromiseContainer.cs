namespace ValleMex.Unity.Util
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Pending requests' promises under their request ids, until the completion is popped. One
    /// that is not popped within its timeout is removed and rejected; nothing has to call the
    /// container for that (SharedPromiseTimeouts runs it each frame).
    /// </summary>
    public class TypeIndexedSharedPromiseContainer<TKey> : SharedPromiseTimeouts.IContainer
    {
        public const float DefaultTimeoutInSeconds = 30f;

        private readonly Dictionary<TKey, SharedPromise> m_Promises = new Dictionary<TKey, SharedPromise>();
        private readonly List<TKey> m_Expired = new List<TKey>();

        /// <summary>
        /// A promise already pending under the same id is replaced.
        /// </summary>
        public SharedPromise<T> Create<T>(TKey requestId, float timeoutInSeconds = DefaultTimeoutInSeconds)
        {
            var promise = new SharedPromise<T>();
            promise.Deadline = Time.realtimeSinceStartup + timeoutInSeconds;
            m_Promises[requestId] = promise;
            SharedPromiseTimeouts.Watch(this);
            return promise;
        }

        /// <summary>
        /// Removes and returns the promise pending under the id, or null for an unknown id.
        /// </summary>
        public SharedPromise Pop(TKey requestId)
        {
            SharedPromise promise;
            if (!m_Promises.TryGetValue(requestId, out promise))
            {
                return null;
            }
            m_Promises.Remove(requestId);
            return promise;
        }

        public bool Remove(TKey requestId)
        {
            return m_Promises.Remove(requestId);
        }

        bool SharedPromiseTimeouts.IContainer.ExpireTimeouts(float now)
        {
            m_Expired.Clear();
            foreach (var pair in m_Promises)
            {
                if (pair.Value.Deadline <= now)
                {
                    m_Expired.Add(pair.Key);
                }
            }
            for (int i = 0; i < m_Expired.Count; ++i)
            {
                var promise = Pop(m_Expired[i]);
                promise.Reject(0, "Request " + m_Expired[i] + " timed out");
            }
            return m_Promises.Count > 0;
        }
    }
}
