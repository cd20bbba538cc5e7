/*
 * Forwards native service property message events to C# events and reads the sub-messages of a
 * service message. ProcessEvent copies each event's data out of its pointer and hands it to a
 * handler. That handler logs the data and raises the matching event if anyone has subscribed.
 */
using System;
using System.Collections.Generic;
using ValleMex.Unity.Util;
using UnityEngine;

namespace ValleMex.Unity
{
    public class ValleMexService : IValleMexEventHandler
    {
        public event Action<ServicePropertyMessageAvailableEvent> PropertyMessageAvailable;
        public event Action<ServicePropertyMessageInvalidatedEvent> PropertyMessageInvalidated;

        public ValleMexService() { }

        /// <summary>
        /// Events with a zero Data pointer are dropped before any copy is made.
        /// </summary>
        void IValleMexEventHandler.ProcessEvent(ValleMexEvent e)
        {
            if(e.Data == IntPtr.Zero)
            {
                return;
            }

            switch (e.Type)
            {
                case EventType.ServicePropertyMessageAvailable:
                {
                    var result = e.Data.As<ServicePropertyMessageAvailableEvent>().Value;
                    HandlePropertyMessageAvailable(result);
                    break;
                }
                case EventType.ServicePropertyMessageInvalidated:
                {
                    var result = e.Data.As<ServicePropertyMessageInvalidatedEvent>().Value;
                    HandlePropertyMessageInvalidated(result);
                    break;
                }
            }
        }

        /// <summary>
        /// Sub-message ids are fetched by index and resolved one at a time. Ids with no message
        /// data are skipped, so the list can be shorter than the native count. Example: 4
        /// sub-messages with one that cannot be resolved give a list of 3.
        /// </summary>
        public List<ServiceMessage> GetSubMessages(uint messageId)
        {
            var numberOfSubMessages = ValleMex.ServiceGetSubMessageCount(messageId);
            var subMessages = new List<ServiceMessage>((int)numberOfSubMessages);

            for(uint i=0; i < numberOfSubMessages; i++)
            {
                var subMessage = ValleMex.ServiceGetMessage(ValleMex.ServiceGetSubMessageByIndex(messageId, i));
                if (subMessage != null)
                {
                    subMessages.Add(subMessage.Value);
                }
            }

            return subMessages;
        }

        /// <summary>
        /// Logs the event even when nothing is subscribed.
        /// </summary>
        private void HandlePropertyMessageAvailable(ServicePropertyMessageAvailableEvent result)
        {
            Debug.Log(result);
            if (PropertyMessageAvailable != null)
            {
                PropertyMessageAvailable(result);
            }
        }

        private void HandlePropertyMessageInvalidated(ServicePropertyMessageInvalidatedEvent result)
        {
            Debug.Log(result);
            if (PropertyMessageInvalidated != null)
            {
                PropertyMessageInvalidated(result);
            }
        }
    }
}
