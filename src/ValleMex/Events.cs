/*
 * Gives each polled event type's payload as a plain struct, so a handler can pick the struct that
 * matches the EventType and read it from the native pointer. The field order and types are the
 * layout: StructMarshal reads them in declaration order with no padding, so reordering or resizing
 * a field shifts every field after it.
 */
namespace ValleMex
{
	// Payloads of polled events, read with As<T> from just after the event's type.

	public struct ConnectCompletedEvent
	{
		public int RequestId;
		public ConnectResult Result;
	}

	public struct RequestCurrentUserCompletedEvent
	{
		public int RequestId;
		public Result Result;
	}

	public struct RequestAppFriendsCompletedEvent
	{
		public int RequestId;
		public Result Result;
	}

	public struct RequestNonAppFriendsCompletedEvent
	{
		public int RequestId;
		public Result Result;
	}

	public struct SendMessageCompletedEvent
	{
		public int RequestId;
		public Result Result;
	}

	public struct RefreshBalanceCompletedEvent
	{
		public int RequestId;
		public Result Result;
	}

	public struct RequestMessagesCompletedEvent
	{
		public int RequestId;
		public Result Result;
		public int NewMessageCount;
	}

	public struct GetBalanceCompletedEvent
	{
		public int RequestId;
		public Result Result;
		public uint Balance;
	}

	public struct ConsumeItemCompletedEvent
	{
		public int RequestId;
		public ConsumeItemResult Result;
	}

	public struct JsonRpcInvokeCompletedEvent
	{
		public int RequestId;
		public JsonRpcResult Result;
		public int JsonRpcErrorCode;
		public string JsonRpcErrorMessage;
		public string ResponseData;
	}

	/// <summary>
	/// These two carry no payload fields, so only their event type tells anything.
	/// </summary>
	public struct ServicePropertyMessageAvailableEvent { }
	public struct ServicePropertyMessageInvalidatedEvent { }

	public struct RequestProductsCompletedEvent
	{
		public int RequestId;
		public ProductsStatus Status;
	}

	public struct PurchaseStatusUpdatedEvent
	{
		/// <summary>
		/// The purchase events key on a long PurchaseId rather than an int RequestId, so each takes
		/// eight bytes before Status.
		/// </summary>
		public long PurchaseId;
		public PurchaseStatus Status;
	}

	public struct PurchaseCompletedEvent
	{
		public long PurchaseId;
		public PurchaseStatus Status;
	}
}
