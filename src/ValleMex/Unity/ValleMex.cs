/*
 * Defines events raised for graph connection changes, graph messages and purchases, and wraps an
 * incoming graph message. IncomingMessage reads the id, type and timestamp straight from the
 * wrapped struct and fetches the data, sender and extras through static ValleMex calls keyed by
 * the message id. Event payloads sit in readonly fields, except in PurchaseEvent, whose fields can
 * be reassigned.
 */
namespace ValleMex.Unity
{
    using UnityEngine;
    using King.Core;

    public class GraphConnectionStateChanged : IGameEvent
    {
        public readonly ConnectionStatus Status;

        public GraphConnectionStateChanged(ConnectionStatus status)
        {
            this.Status = status;
        }
    }

    /// <summary>
    /// The MessageEventType is handed to the SubTypeGameEvent base as the event's subtype.
    /// </summary>
    public class GraphMessageEvent : SubTypeGameEvent<MessageEventType>
    {
        public readonly GraphMessageIncoming Message;

        public GraphMessageEvent(MessageEventType type, GraphMessageIncoming message)
            : base(type)
        {
            this.Message = message;
        }
    }

    public class GraphNewMessagesEvent : IGameEvent
    {
        public readonly int NewMessageCount;

        public GraphNewMessagesEvent(int newMessageCount)
        {
            this.NewMessageCount = newMessageCount;
        }
    }

    public class PurchaseEvent : SubTypeGameEvent<PurchaseEventType>
    {
        public uint ProductId;
        public PurchaseStatus Status;

        public PurchaseEvent(PurchaseEventType type, uint productId, PurchaseStatus status)
            : base(type)
        {
            this.ProductId = productId;
            this.Status = status;
        }
    }

    public class IncomingMessage
    {
        private GraphMessageIncoming message;

        public IncomingMessage(GraphMessageIncoming graphMessage)
        {
            this.message = graphMessage;
        }

        public uint MessageId { get { return this.message.MessageId; } }
        public GraphMessageType GraphMessageType { get { return this.message.MessageType; } }
        public long Timestamp { get { return this.message.Timestamp; } }
        /// <summary>
        /// Data and SenderId query the library on every read, and the results are not cached.
        /// </summary>
        public string Data { get { return ValleMex.GraphGetMessageData(this.message.MessageId); } }
        public int SenderId { get { return ValleMex.GraphGetMessageSender(this.message.MessageId); } }

        public UserData GetSender()
        {
            // Looks up the sender id and then that user's data, returning the Value of the lookup.
            var senderUserId = ValleMex.GraphGetMessageSender(this.MessageId);
            var senderUserData = ValleMex.GraphGetUserData(senderUserId);
            return senderUserData.Value;
        }

        /// <summary>
        /// A string obtained from the library by message id, separate from the GraphMessageType
        /// enum stored in the struct.
        /// </summary>
        public string MessageType { get { return ValleMex.GraphGetMessageType(this.message.MessageId); } }
        public string GetExtra(string key) { return ValleMex.GraphGetMessageExtra(this.message.MessageId, key); }
    }
}
