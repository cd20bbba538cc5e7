namespace ValleMex.Unity
{
    using System;
    using King.Core;
    using UnityEngine;
    using global::ValleMex.Unity.Util;
    using King.Core.Json;

    public class ValleMexAnalytics : IValleMexEventHandler
    {
        public ValleMexAnalytics()
        {
        }

        /// <summary>
        /// Track a custom game analytics event.
        /// </summary>
        /// <param name="method">A unique string identifying the event.</param>
        /// <param name="parameters">A variable list of event parameter objects.</param>
        public void TrackCustom(string method, params object[] parameters)
        {
            // All parameters are serialized as one JSON array in argument order.
            string parametersJson = JsonMapper.ToJson(parameters);
            // An error result is only logged, never thrown, so callers can't tell the event was
            // dropped.
            Result res = ValleMex.AnalyticsTrackCustom(method, parametersJson);
            if (res == Result.Error)
            {
                Debug.LogError("Plataforma returned error status trying to track the custom analytics method: " + method + " with parameters: " + parametersJson);
            }
        }

        /// <summary>
        /// Track a game analytics event.
        /// </summary>
        /// <param name="eventData">The analytics event to track.</param>
        public void TrackEvent(IEventType eventData)
        {
            // The event's ToArray output sets the JSON parameter order sent under the event's Id.
            string json = JsonMapper.ToJson(eventData.ToArray());
            Result res =  ValleMex.AnalyticsTrackEvent(eventData.Id, json);
            if (res == Result.Error)
            {
                Debug.LogError("Plataforma returned error status trying to track the event: " + eventData.Id + " with parameters: " + json);
            }
        }

        void IValleMexEventHandler.ProcessEvent(ValleMexEvent e)
        {
            // Every event is ignored here; only the null-data check runs.
            if (e.Data == IntPtr.Zero)
            {
                return;
            }
        }
    }
}
