namespace ValleMex.Unity.Util
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Rejects timed-out promises of every container with pending ones, once a frame. It makes
    /// its own GameObject the first time a container needs it (and again if that was destroyed).
    /// </summary>
    public class SharedPromiseTimeouts : MonoBehaviour
    {
        internal interface IContainer
        {
            /// <summary>
            /// Rejects the promises due by now; false when none is left pending.
            /// </summary>
            bool ExpireTimeouts(float now);
        }

        private static SharedPromiseTimeouts s_Instance;
        private static readonly List<IContainer> s_Containers = new List<IContainer>();

        internal static void Watch(IContainer container)
        {
            if (!s_Containers.Contains(container))
            {
                s_Containers.Add(container);
            }
            if (s_Instance == null)
            {
                var go = new GameObject("SharedPromiseTimeouts");
                DontDestroyOnLoad(go);
                s_Instance = go.AddComponent<SharedPromiseTimeouts>();
            }
        }

        void Update()
        {
            float now = Time.realtimeSinceStartup;
            // A rejection handler may create new requests, so the list is walked by index from
            // the end and containers added meanwhile wait for the next frame.
            for (int i = s_Containers.Count - 1; i >= 0; --i)
            {
                if (i < s_Containers.Count && !s_Containers[i].ExpireTimeouts(now))
                {
                    s_Containers.RemoveAt(i);
                }
            }
        }
    }
}
