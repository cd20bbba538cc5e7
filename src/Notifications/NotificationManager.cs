/*
 * Schedules and cancels local Android notifications by calling static methods of a Java controller
 * class through AndroidJavaClass. Send builds a NotificationParams from a notification type,
 * taking the title from the enum name and the default text from StringConsts. SendCustom passes
 * those fields to the Java side in a fixed order and reports the notification to GameTracker. The
 * random id Send returns is the value Cancel takes.
 */
namespace Notifications
{
	using UnityEngine;
	using System.Collections.Generic;
	using System;
	using System.Globalization;

	public static class NotificationManager
	{
		static string FullClassName = "com.hippogames.simpleandroidnotifications.Controller";
		static string MainActivityClassName = Application.bundleIdentifier + ".UnityGameActivity";

		public static int Send(double delay, StringConsts.Notifications.NotificationType type, string message = "", string ticker = "")
		{
			// Random.Range with ints excludes the upper bound, so ids fall in 0..int.MaxValue-1.
			int systemID = UnityEngine.Random.Range(0, int.MaxValue);

			NotificationParams notificationParams = new NotificationParams
			{
				Id = systemID,
				Delay = TimeSpan.FromSeconds(delay),
				Title = GetTitleCase(Enum.GetName(typeof(StringConsts.Notifications.NotificationType), type)),
				Message = string.IsNullOrEmpty(message) ? StringConsts.Notifications.Texts[type] : message,
				Ticker = ticker,
				Sound = true,
				Vibrate = true,
				Light = true,
				SmallIcon = NotificationIcon.Event,
				SmallIconColor = Color.blue,
				LargeIcon = "app_icon"
			};
			SendCustom(notificationParams);
			return systemID;
		}

		private static int SendCustom(NotificationParams notificationParams)
		{
			var notificationParamsCopy = notificationParams;

			// The Java side receives the delay in whole milliseconds; 1.5 seconds becomes 1500.
			long delay = (long)notificationParamsCopy.Delay.TotalMilliseconds;

			var notificationManager = new AndroidJavaClass(FullClassName);

			notificationManager.CallStatic("SetNotification",
				notificationParamsCopy.Id,
				delay,
				notificationParamsCopy.Title,
				notificationParamsCopy.Message,
				notificationParamsCopy.Ticker,
				notificationParamsCopy.Sound ? 1 : 0,
				notificationParamsCopy.Vibrate ? 1 : 0,
				notificationParamsCopy.Light ? 1 : 0,
				notificationParamsCopy.LargeIcon,
				GetSmallIconName(notificationParamsCopy.SmallIcon),
				ColotToInt(notificationParamsCopy.SmallIconColor),
				MainActivityClassName);

			GameTracker.TrackNotification(ProgressionModel.Instance.currentLevel, notificationParamsCopy.Title, "android");
			return notificationParams.Id;
		}

		public static void Cancel(int id)
		{
			var notificationManager = new AndroidJavaClass(FullClassName);
			notificationManager.CallStatic("CancelNotification", id);
		}

		public static void CancelAll()
		{
			var notificationManager = new AndroidJavaClass(FullClassName);
			notificationManager.CallStatic("CancelAllNotifications");
		}

		private static int ColotToInt(Color color)
		{
			var color32 = (Color32)color;
			// Packs the 8-bit channels as 0xRRGGBB and drops alpha; Color.blue gives 255.
			var iconColor = color32.r * 256 * 256 + color32.g * 256 + color32.b;
			return iconColor;
		}

		private static string GetSmallIconName(NotificationIcon icon)
		{
			// NotificationIcon.Event, for example, becomes "anp_event".
			return "anp_" + icon.ToString().ToLower();
		}

		static string GetTitleCase(string title)
		{
			TextInfo textInfo = new CultureInfo("en-US", false).TextInfo;
			// A fixed en-US culture keeps casing independent of the device. Replace keeps the
			// length, so the raw name's last underscore index cuts off the final word:
			// DAILY_BONUS_READY becomes "Daily Bonus". Names must contain an underscore, since
			// otherwise LastIndexOf returns -1 and Remove throws.
			return textInfo.ToTitleCase(title.Replace("_", " ").ToLower()).Remove(title.LastIndexOf('_'));
		}
	}

	public class NotificationParams
	{
		public int Id;
		public System.TimeSpan Delay;
		public string Title;
		public string Message;
		public string Ticker;
		public bool Sound = true;
		public bool Vibrate = true;
		public bool Light = true;
		public NotificationIcon SmallIcon;
		public Color SmallIconColor;
		public string LargeIcon;
	}
}
