namespace ValleMex
{
	using System.Runtime.InteropServices;

	// The native library's structs. Those read from a native pointer (As<T>) are laid out as
	// StructMarshal reads them: fields in declaration order, no padding. Those that only pass
	// through to the library list no fields.

	/// <summary>
	/// Returned by value.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ConnectionStatus
	{
		public ConnectionState ConnectionState;
		public SigninNetwork SigninNetwork;
	}

	public struct UserData
	{
		public int UserId;
		public long CoreUserId;
	}

	public struct GraphMessageIncoming
	{
		public uint MessageId;
		public GraphMessageType MessageType;
		public long Timestamp;
	}

	public struct StoreProductInfo
	{
		public uint ProductId;
		public uint ProductPartCount;
	}

	/// <summary>
	/// An array element passed to the library: { int key; const char *value; }.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct InitParameter
	{
		public ConfigKey Key;
		[MarshalAs(UnmanagedType.LPStr)]
		public string Value;
	}

	public struct InventoryItem { }
	public struct StoreProductPart { }
	public struct DynamicStoreProductSetInfo { }
	public struct DynamicStoreProductInfo { }
	public struct DynamicStoreDisplayProperty { }
	public struct DynamicStoreProductPart { }
	public struct Account { }
	public struct Avatar { }
	public struct ServiceMessage { }
	public struct KeyValuePair { }
	public struct DdsStatePair { }
	public struct GraphMessageOutgoing { }
	public struct GraphAppInvite { }
	public struct MultiplayerDefaultRoomDiscriminator { }
	public struct MultiplayerMessage { }
	public struct PersistenceFileDescriptor { }

	// Filled in by the library.
	[StructLayout(LayoutKind.Sequential)] public class ServiceNextRequestInfo { }
	[StructLayout(LayoutKind.Sequential)] public class ServiceDebugInfo { }
	[StructLayout(LayoutKind.Sequential)] public class ServiceMessageDebugInfo { }
	[StructLayout(LayoutKind.Sequential)] public class ServicePropertyDebugInfo { }
	[StructLayout(LayoutKind.Sequential)] public class ServiceParameters { }
	[StructLayout(LayoutKind.Sequential)] public class GiftingGiftInfo { }
	[StructLayout(LayoutKind.Sequential)] public class MultiplayerConnectionInfo { }
}
