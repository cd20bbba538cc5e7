using System.Collections.Generic;

/// <summary> Names shared between code and project settings: layers and local notifications. </summary>
public static class StringConsts
{
	/// <summary> Layer names as the project's tag manager names them. </summary>
	public static class Layers
	{
		public const string DEFAULT = "Default";
		public const string TRANSPARENT_FX = "TransparentFX";
		public const string UI = "UI";
		public const string KITCHEN = "Kitchen";
		public const string ROOM_WALL = "RoomWall";
		public const string ROOM_FLOOR = "RoomFloor";
		public const string ROOM_CEILING = "RoomCeiling";
		public const string ROOM_DOOR = "RoomDoor";
		public const string ROOM_WALL_OUTER = "RoomWallOuter";
	}

	public static class Notifications
	{
		/// <summary> The name, without its _A/_B variant suffix, is the notification's title. </summary>
		public enum NotificationType
		{
			GUESTS_ARE_WAITING_A,
			GUEST_LEAVING_A,
			GUEST_LEAVING_B,
			REFINMENT_READY_A,
			REFINMENT_READY_B,
		}

		/// <summary> PlayerPrefs keys holding the ids of the scheduled notifications. </summary>
		public const string PRODUCTION_NOTIFICATION_ID = "production_notification_id";
		public const string GUEST_CHEKOUT_NOTIFICATION_ID = "guest_checkout_notification_id";

		/// <summary> Message of each type; "Guest_name" is replaced by the guest's name. </summary>
		public static readonly IDictionary<NotificationType, string> Texts = new Dictionary<NotificationType, string>
		{
			{ NotificationType.GUESTS_ARE_WAITING_A, "Guests are waiting at your hotel!" },
			{ NotificationType.GUEST_LEAVING_A, "Guest_name is about to check out." },
			{ NotificationType.GUEST_LEAVING_B, "Guest_name is leaving soon, say goodbye!" },
			{ NotificationType.REFINMENT_READY_A, "Your production is ready." },
			{ NotificationType.REFINMENT_READY_B, "Fresh goods are ready to collect." },
		};
	}
}
