/*
 * Wraps the native ValleMex graph calls behind futures and events. Each asynchronous call asks the
 * native layer for a request id, keeps a promise under that id in the container for its kind of
 * request, and returns the promise's future. A request id of -1 rejects the future at once.
 * Completion events later arrive through ProcessEvent, which takes the promise out by id and
 * settles it in HandleEvent. Reads of users, messages, inventory and connection status go straight
 * to the native layer on every call, and message and connection changes are also published through
 * the EventDispatcher and the C# events.
 */
using System;
using System.Collections.Generic;
using King.Core;
using King.Core.Future;
using ValleMex;
using ValleMex.Unity;
using ValleMex.Unity.Util;
using UnityEngine;
using UnityEngine.UI;

namespace ValleMex.Unity
{
    /// <summary>
    /// Promises created here settle only when native events are fed into
    /// IValleMexEventHandler.ProcessEvent, so an instance must be registered to receive them.
    /// </summary>
    public class ValleMexGraph : IValleMexEventHandler
    {
        /// <summary>
        /// Raised from HandleConnectionStatusUpdated with a freshly read status, before the same
        /// status is sent through the EventDispatcher.
        /// </summary>
        public event Action<ConnectionStatus> ConnectionStateChanged;
        /// <summary>
        /// Raised only after a RequestMessages future resolves with a count above zero, and only
        /// after every Received event for that batch has been dispatched.
        /// </summary>
        public event Action<int> NewMessagesAvailable;

        /// <summary>
        /// Receives message, new-message and connection events; it is set once by the constructor.
        /// </summary>
        private EventDispatcher eventDispatcher;

        /// <summary>
        /// There is one container per request kind, so a completion event looks up its request id
        /// only in the container that matches its event type.
        /// </summary>
        private SharedPromiseContainer connectPromises = new SharedPromiseContainer();
        private SharedPromiseContainer requestAppFriendsPromises = new SharedPromiseContainer();
        private SharedPromiseContainer requestNonAppFriendsPromises = new SharedPromiseContainer();
        private SharedPromiseContainer sendMessagePromises = new SharedPromiseContainer();
        private SharedPromiseContainer requestMessagesPromises = new SharedPromiseContainer();
        private SharedPromiseContainer requestCurrentUserPromises = new SharedPromiseContainer();
        private SharedPromiseContainer refreshBalancePromises = new SharedPromiseContainer();
        private SharedPromiseContainer getBalancePromises = new SharedPromiseContainer();
        private SharedPromiseContainer consumeItemPromises = new SharedPromiseContainer();

        public ValleMexGraph(EventDispatcher eventDispatcher)
        {
            this.eventDispatcher = eventDispatcher;
        }

        /// <summary>
        /// No value is cached here: every access calls GraphGetConnectionStatus again.
        /// </summary>
        public ConnectionState ConnectionState { get { return ConnectionStatus.ConnectionState; } }
        public SigninNetwork SigninNetwork { get { return ConnectionStatus.SigninNetwork; } }
        public int SignInSource { get { return ValleMex.GraphGetSignInSource(); } }
        private ConnectionStatus ConnectionStatus { get { return ValleMex.GraphGetConnectionStatus(); } }

        /// <summary>
        /// Builds a new placeholder user with both ids set to -1 on every access.
        /// </summary>
        private UserData invalidUser { get { return new UserData() { UserId = -1, CoreUserId = -1 }; } }

        /// <summary>
        /// There is no connection check here. The future resolves with the status read when
        /// GraphConnectCompleted is handled, not with a status carried in the event.
        /// </summary>
        public Future<ConnectionStatus> Connect(SigninNetwork signinNetwork)
        {
            var requestId = ValleMex.GraphConnect(signinNetwork);
            var promise = connectPromises.Create<ConnectionStatus>(requestId);
            // A request id of -1 means the native call never started. The promise just registered
            // under -1 is taken back out of the container, and the future is rejected before it is
            // returned.
            if (requestId == -1)
            {
                connectPromises.Remove(requestId);
                promise.Reject(0, "Failed connecting to graph");
            }
            return promise.Future;
        }

        public Future<VoidResult> RequestCurrentUser()
        {
            // Throws synchronously instead of returning a rejected future, so callers must check
            // ConnectionState first. RefreshBalance handles the same case by returning a rejected
            // future.
            if (ConnectionState != ConnectionState.Connected)
            {
                throw new InvalidOperationException("Can't update user data unless connected");
            }
            var requestId = ValleMex.GraphRequestCurrentUser();
            var promise = requestCurrentUserPromises.Create<VoidResult>(requestId);
            if (requestId == -1)
            {
                requestCurrentUserPromises.Remove(requestId);
                promise.Reject(0, "Failed getting current user");
            }
            return promise.Future;
        }

        public Future<VoidResult> RequestAppFriends()
        {
            if (ConnectionState != ConnectionState.Connected)
            {
                throw new InvalidOperationException("Can't update user data unless connected");
            }
            var requestId = ValleMex.GraphRequestAppFriends();
            var promise = requestAppFriendsPromises.Create<VoidResult>(requestId);
            if (requestId == -1)
            {
                requestAppFriendsPromises.Remove(requestId);
                promise.Reject(0, "Failed getting app friends");
            }
            return promise.Future;
        }

        public Future<VoidResult> RequestNonAppFriends()
        {
            if (ConnectionState != ConnectionState.Connected)
            {
                throw new InvalidOperationException("Can't update user data unless connected");
            }
            var requestId = ValleMex.GraphRequestNonAppFriends();
            var promise = requestNonAppFriendsPromises.Create<VoidResult>(requestId);
            if (requestId == -1)
            {
                requestNonAppFriendsPromises.Remove(requestId);
                promise.Reject(0, "Failed getting non app friends");
            }
            return promise.Future;
        }

        /// <summary>
        /// Both requests start at once, and the combined future finishes as a void result once both
        /// do. If there is no connection, RequestAppFriends throws before either request starts.
        /// </summary>
        public Future<VoidResult> RequestAllFriends()
        {
            return Combine.WhenAsVoidResult(RequestAppFriends(), RequestNonAppFriends());
        }

        /// <summary>
        /// Walks the native user list for the flag mask by index, and each index yields an id that
        /// is then resolved to user data. Example: a mask that matches 3 users gives a list of 3 in
        /// native index order.
        /// </summary>
        public List<UserData> GetUsers(UserFlag mask)
        {
            var count = ValleMex.GraphGetUserCount((uint)mask);
            var result = new List<UserData>((int)count);

            for (uint i = 0; i < count; ++i)
            {
                var requestId = ValleMex.GraphGetUserByIndex(i, (uint)mask);
                result.Add(ValleMex.GraphGetUserData(requestId).Value);
            }

            return result;
        }

        /// <summary>
        /// Returns null when the native layer has no data for the id.
        /// </summary>
        public UserData? GetUser(int userId)
        {
            return ValleMex.GraphGetUserData(userId);
        }

        public UserData? GetCurrentUser()
        {
            // A value of -1 from the native layer means no current user is known, so the method
            // returns null.
            int currentUserId = ValleMex.GraphGetCurrentUser();
            if (currentUserId == -1)
            {
                return null;
            }
            UserData? currentUser = ValleMex.GraphGetUserData(currentUserId);
            return currentUser.Value;
        }

        /// <summary>
        /// Copies the messages of one type into a new array sized from GraphGetMessageCount. A type
        /// with no messages gives an empty array.
        /// </summary>
        public GraphMessageIncoming[] GetMessages(GraphMessageType type)
        {
            uint size = ValleMex.GraphGetMessageCount(type);
            GraphMessageIncoming[] messages = new GraphMessageIncoming[size];

            for (uint i = 0; i < size; ++i)
            {
                messages[i] = ValleMex.GraphGetMessageByIndex(i, type).Value;
            }
            return messages;
        }

        public Result DeleteMessage(uint messageId, GraphMessageType type)
        {
            // The message is looked up before deletion so that its data is still at hand for the
            // Consumed event. A Consumed event goes out only when deletion succeeds and the id was
            // found under the given type.
            GraphMessageIncoming? message = GetMessage(messageId, type);
            Result result = ValleMex.GraphDeleteMessage(messageId);
            if (result == Result.Success && message.HasValue)
            {
                eventDispatcher.Dispatch<GraphMessageEvent>(new GraphMessageEvent(MessageEventType.Consumed, message.Value));
            }
            return result;
        }

        public IncomingMessage GetIncomingMessage(GraphMessageIncoming graphMessage)
        {
            return new IncomingMessage(graphMessage);
        }

        public bool CanSendMessageTo(int userId)
        {
            return ValleMex.GraphCanSendMessageTo(userId);
        }

        public Future<VoidResult> SendMessage(GraphMessageOutgoing message, params int[] userIds)
        {
            // A request id of -1 means the native call never started, so the future is rejected
            // at once.
            var requestId = ValleMex.GraphSendMessage(message, userIds, Convert.ToUInt32(userIds.Length));
            var promise = sendMessagePromises.Create<VoidResult>(requestId);
            if (requestId == -1)
            {
                sendMessagePromises.Remove(requestId);
                promise.Reject(0, "Failed sending message");
            }
            return promise.Future;
        }

        /// <summary>
        /// There is no connection check here. The resolved value is the number of new messages
        /// reported by the completion event.
        /// </summary>
        public Future<int> RequestMessages()
        {
            var requestId = ValleMex.GraphRequestMessages();
            var promise = requestMessagesPromises.Create<int>(requestId);
            if (requestId == -1)
            {
                requestMessagesPromises.Remove(requestId);
                promise.Reject(0, "Failed requesting messages");
            }
            Future<int> requestMessagesFuture = promise.Future;
            // Runs only on resolution. Example: a count of 2, with 3 app messages and 1 app link
            // held natively, dispatches one GraphNewMessagesEvent, then four Received events, then
            // NewMessagesAvailable(2). Every held message of the two types is dispatched, not only
            // the new ones. A count of 0 dispatches nothing.
            requestMessagesFuture.Done += (int newMessageCount) =>
            {
                if (newMessageCount > 0)
                {
                    eventDispatcher.Dispatch<GraphNewMessagesEvent>(new GraphNewMessagesEvent(newMessageCount));
                    GraphMessageIncoming[] incomingBroadcasts = GetMessages(GraphMessageType.MessageTypeAppMessage);
                    for (int i = 0; i < incomingBroadcasts.Length; ++i)
                    {
                        eventDispatcher.Dispatch<GraphMessageEvent>(new GraphMessageEvent(MessageEventType.Received, incomingBroadcasts[i]));
                    }
                    incomingBroadcasts = GetMessages(GraphMessageType.MessageTypeAppLink);
                    for (int i = 0; i < incomingBroadcasts.Length; ++i)
                    {
                        eventDispatcher.Dispatch<GraphMessageEvent>(new GraphMessageEvent(MessageEventType.Received, incomingBroadcasts[i]));
                    }
                    if (NewMessagesAvailable != null)
                    {
                        NewMessagesAvailable(newMessageCount);
                    }
                }
            };
            return requestMessagesFuture;
        }

        /// <summary>
        /// Scans the messages of one type in index order and returns null if no message with that
        /// id is held under that type.
        /// </summary>
        public GraphMessageIncoming? GetMessage(uint messageId, GraphMessageType type)
        {
            uint numberOfMessages = ValleMex.GraphGetMessageCount(type);
            for (uint i = 0; i < numberOfMessages; i++)
            {
                GraphMessageIncoming message = ValleMex.GraphGetMessageByIndex(i, type).Value;
                if (message.MessageId == messageId)
                {
                    return message;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the user and friend requests, a missing connection here yields an already
        /// rejected future rather than an exception. That promise is never stored in a container.
        /// </summary>
        public Future<VoidResult> RefreshBalance()
        {
            if (ConnectionState != ConnectionState.Connected)
            {
                var error = "Can't request balance unless connected";
                Promise<VoidResult> promise = new Promise<VoidResult>();
                promise.Reject(0, error);
                return promise.Future;
            }
            var requestId = ValleMex.GraphRefreshBalance();
            var sharedPromise = refreshBalancePromises.Create<VoidResult>(requestId);
            if (requestId == -1)
            {
                refreshBalancePromises.Remove(requestId);
                sharedPromise.Reject(0, "Failed getting current user");
            }
            return sharedPromise.Future;
        }

        /// <summary>
        /// Resolves with the balance carried in the GraphGetBalanceCompleted event.
        /// </summary>
        public Future<uint> RequestBalanceForCurrency(string currency)
        {
            var requestId = ValleMex.GraphGetBalance("KHC");
            var promise = getBalancePromises.Create<uint>(requestId);
            if (requestId == -1)
            {
                getBalancePromises.Remove(requestId);
                promise.Reject(0, "Failed getting current user");
            }
            return promise.Future;
        }

        /// <summary>
        /// Copies the native inventory into a new array in index order.
        /// </summary>
        public InventoryItem[] GetInventoryItems()
        {
            uint size = ValleMex.GraphGetInventoryItemCount();
            InventoryItem[] items = new InventoryItem[size];

            for (uint i = 0; i < size; ++i)
            {
                InventoryItem? item = ValleMex.GraphGetInventoryItemByIndex(i);
                items[i] = item.Value;
            }
            return items;
        }

        /// <summary>
        /// details defaults to an empty string. The future resolves with the result value from the
        /// completion event.
        /// </summary>
        public Future<ConsumeItemResult> ConsumeItem(string itemType, uint amount, string details = "")
        {
            if (ConnectionState != ConnectionState.Connected) {
                throw new InvalidOperationException("Can't consume item unless connected");
            }
            var requestId = ValleMex.GraphConsumeItem(itemType, amount, details);
            var promise = consumeItemPromises.Create<ConsumeItemResult>(requestId);
            if (requestId == -1)
            {
                consumeItemPromises.Remove(requestId);
                promise.Reject(0, "Failed getting consuming item");
            }
            return promise.Future;
        }

        public bool GraphHasCapbility(GraphCapability graphCapability)
        {
            return ValleMex.GraphHasCapability(graphCapability);
        }

        public Account? GetAccount()
        {
            return ValleMex.GraphGetAccount();
        }

        /// <summary>
        /// Events whose Data pointer is zero are ignored entirely. This includes connection status
        /// updates, even though that case reads nothing from Data.
        /// </summary>
        void IValleMexEventHandler.ProcessEvent(ValleMexEvent e)
        {
            if(e.Data == IntPtr.Zero)
            {
                return;
            }

            switch (e.Type)
            {
                // Connect results use their own enum, so they are mapped onto Result before the
                // shared success check.
                case EventType.GraphConnectCompleted:
                {
                    var result = e.Data.As<ConnectCompletedEvent>().Value;
                    HandleEvent(e.Type, result.RequestId, result.Result == ConnectResult.Success ? Result.Success : Result.Fail, connectPromises, ConnectionStatus);
                    break;
                }
                case EventType.GraphConnectionStatusUpdated:
                {
                    HandleConnectionStatusUpdated();
                    break;
                }
                case EventType.GraphRequestCurrentUserCompleted:
                {
                    var result = e.Data.As<RequestCurrentUserCompletedEvent>().Value;
                    // Void requests resolve with null.
                    HandleEvent<VoidResult>(e.Type, result.RequestId, result.Result, requestCurrentUserPromises, null);
                    break;
                }
                case EventType.GraphRequestAppFriendsCompleted:
                {
                    var result = e.Data.As<RequestAppFriendsCompletedEvent>().Value;
                    HandleEvent<VoidResult>(e.Type, result.RequestId, result.Result, requestAppFriendsPromises, null);
                    break;
                }
                case EventType.GraphRequestNonAppFriendsCompleted:
                {
                    var result = e.Data.As<RequestNonAppFriendsCompletedEvent>().Value;
                    HandleEvent<VoidResult>(e.Type, result.RequestId, result.Result, requestNonAppFriendsPromises, null);
                    break;
                }
                case EventType.GraphSendMessageCompleted:
                {
                    var result = e.Data.As<SendMessageCompletedEvent>().Value;
                    HandleEvent<VoidResult>(e.Type, result.RequestId, result.Result, sendMessagePromises, null);
                    break;
                }
                case EventType.GraphRequestMessagesCompleted:
                {
                    var result = e.Data.As<RequestMessagesCompletedEvent>().Value;
                    // Carries the new message count into the resolved future, which triggers the
                    // Received dispatching set up in RequestMessages.
                    HandleEvent(e.Type, result.RequestId, result.Result, requestMessagesPromises, result.NewMessageCount);
                    break;
                }
                case EventType.GraphRefreshBalanceCompleted:
                {
                    var result = e.Data.As<RefreshBalanceCompletedEvent>().Value;
                    HandleEvent<VoidResult>(e.Type, result.RequestId, result.Result, refreshBalancePromises, null);
                    break;
                }
                case EventType.GraphGetBalanceCompleted:
                {
                    var result = e.Data.As<GetBalanceCompletedEvent>().Value;
                    HandleEvent(e.Type, result.RequestId, result.Result, getBalancePromises, result.Balance);
                    break;
                }
                case EventType.GraphConsumeItemCompleted:
                {
                    var result = e.Data.As<ConsumeItemCompletedEvent>().Value;
                    HandleEvent(e.Type, result.RequestId, result.Result, consumeItemPromises, result.Result);
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the status twice, once for the C# event and once for the dispatcher.
        /// </summary>
        private void HandleConnectionStatusUpdated()
        {
            if (ConnectionStateChanged != null)
            {
                ConnectionStateChanged(ConnectionStatus);
            }
            eventDispatcher.Dispatch<GraphConnectionStateChanged>(new GraphConnectionStateChanged(ConnectionStatus));
        }

        /// <summary>
        /// Takes the promise out by request id and settles it. The success test compares numeric
        /// values, so each event's result enum must use the same number for success as
        /// Result.Success. Example: a send-message event with request id 7 and a successful result
        /// resolves the promise stored under 7 with null. Any other result rejects it with the
        /// event type and the result name in the message. An unknown id is only logged.
        /// </summary>
        private void HandleEvent<TReturnValue>(EventType eventType, int requestId, Enum result, SharedPromiseContainer promiseContainer, TReturnValue returnVal)
        {
            var promise = promiseContainer.Pop(requestId);
            if(promise == null)
            {
                Debug.LogError("No Promise Found : " + requestId);
                return;
            }
            if (Convert.ToInt32(result) == (int)Result.Success)
            {
                promise.Resolve(returnVal);
            }
            else
            {
                promise.Reject(0, "Event Failed for " + eventType + " with error " + result);
            }
        }
    }
}
