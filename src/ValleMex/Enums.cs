namespace ValleMex
{
	using System;

	// The native library's enums. The values are the ones stubs/vallemex/vallemex.c uses; the
	// enums only passed through to the library list no members.

	public enum Result
	{
		Success = 0,
		Fail = 1,
		Error = 2
	}

	/// <summary>
	/// The first four bytes of a polled event.
	/// </summary>
	public enum EventType
	{
		GraphConnectCompleted = 1,
		GraphConnectionStatusUpdated = 2,
		GraphRequestCurrentUserCompleted = 3,
		GraphRequestAppFriendsCompleted = 4,
		GraphRequestNonAppFriendsCompleted = 5,
		GraphSendMessageCompleted = 6,
		GraphRequestMessagesCompleted = 7,
		GraphRefreshBalanceCompleted = 8,
		GraphGetBalanceCompleted = 9,
		GraphConsumeItemCompleted = 10,
		JsonRpcInvokeCompleted = 11,
		ServicePropertyMessageAvailable = 12,
		ServicePropertyMessageInvalidated = 13,
		StoreProductsRequestCompleted = 14,
		StorePurchaseStatusUpdated = 15,
		StorePurchaseCompleted = 16
	}

	public enum ConnectionState
	{
		Connected = 2
	}

	public enum SigninNetwork
	{
		Kingdom = 0
	}

	public enum GraphMessageType
	{
		MessageTypeAppMessage = 0,
		MessageTypeAppLink = 1
	}

	/// <summary>
	/// The success values of the event result enums equal Result.Success.
	/// </summary>
	public enum ConnectResult
	{
		Success = 0
	}

	public enum ConsumeItemResult { }

	public enum PurchaseStatus
	{
		Success = 0,
		Error = 1,
		ErrorPurchaseInProgress = 2
	}

	public enum ProductsStatus
	{
		ProductsSuccess = 0
	}

	public enum JsonRpcResult
	{
		Ok = 0,
		RpcError = 1,
		Error = 2,
		TimedOut = 3
	}

	[Flags]
	public enum UserFlag
	{
	}

	public enum ConfigKey
	{
		ServerUrl = 0,
		KingAppId = 1,
		FacebookAppId = 2,
		ClientVersion = 3,
		RatkoServerUrl = 4,
		ServiceBuildVariation = 5,
		ServiceWhitelistInstallid = 6,
		ProfilePictureSizeHints = 7,
		AppStoreProducts = 8,
		GooglePlayPublicKey = 9,
		AbTestNames = 10,
		/// <summary>
		/// The folder where the library keeps its files (the app's persistent data path).
		/// </summary>
		PersistentDataPath = 11
	}

	public enum AnalyticsCrashInfoIdentifier { }
	public enum GraphCapability { }
	public enum UserRelationship { }
	public enum FriendMedium { }
	public enum FriendRemovalReason { }
	public enum GraphFacebookPermission { }
	public enum ServiceActionUiBehaviour { }
	public enum LogLevel { }
	public enum GiftingRetryStrategy { }
	public enum GiftingIconState { }
	public enum GiftingInsertGiftResult { }
	public enum MultiplayerConnectionState { }
}
