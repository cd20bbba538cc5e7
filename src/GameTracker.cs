/*
 * Sends gameplay analytics events through the ValleMex SDK. The Track methods pass their
 * arguments, in order, to TrackCustom under one EventID. TrackCustom has ParamsHelper put the core
 * user id, install id and current epoch time in front of them, turns the array into JSON and sends
 * it under the enum's numeric value. When loggingEnabled is set it also logs the SDK result.
 * TrackFunnel adds tutorial-funnel rules: nothing above level 6, ids offset by FTUE variant, and a
 * running checkpoint kept in PlayerPrefs.
 */
using King.Core;
using King.Core.Json;
using ValleMex;
using UnityEngine;

public static class GameTracker
{
	/// <summary>
	/// AnalyticsTrackEvent receives the integer value, not the name, so changing a number changes
	/// which event the backend records. Several events exist in numbered variants
	/// (LevelUp2/LevelUp3, BonusRewardCollect2/3, XpFlow2/3), and each Track method below picks
	/// one: TrackLevelUp sends LevelUp3, while TrackXPFlow sends XpFlow2.
	/// </summary>
	public enum EventID
	{
		SCFlow = 37034,
		HCFlow = 37035,
		XpFlow2 = 37036,
		BonusRewardProgress2 = 37037,
		BonusRewardCollect2 = 37038,
		OrderRewardAvail2 = 37039,
		EnterRoom = 37040,
		LeaveRoom = 37041,
		DecoPick = 37042,
		DecoPlace = 37043,
		DecoScroll = 37044,
		Funnel = 37081,
		Feedback = 37080,
		BuildingOpen = 37046,
		BuildingClose = 37047,
		LevelUp2 = 37048,
		LevelUp3 = 37049,
		OrderCreate2 = 37050,
		OrderComplete2 = 37051,
		OrderCollect2 = 37052,
		OrderCompleteFail2 = 37053,
		OrderRefresh2 = 37054,
		OrderDelete2 = 37055,
		ItemRequest2 = 37056,
		ItemRequestFail2 = 37057,
		ItemCollect2 = 37058,
		ItemCollectFail2 = 37059,
		ItemUnlock2 = 37060,
		ItemSpeedUp2 = 37061,
		ItemSpeedUpFail2 = 37062,
		ItemSpend2 = 37063,
		BuildingUpdateStart2 = 37064,
		BuildingUpdateFail2 = 37065,
		BuildingUpdateUnlock2 = 37066,
		BuildingUpdateSpeedUp2 = 37067,
		BuildingUpdateSpeedUpFail2 = 37068,
		BonusRewardCollect3 = 37069,
		CheckIn2 = 37070,
		CheckOut2 = 37071,
		TelegramReceive2 = 37072,
		TelegramOpen2 = 37073,
		TelegramAcceptFail2 = 37074,
		DecoRotate = 37075,
		XpFlow3 = 37076,
		Settigns = 37083,
		SoundToggle = 37077,
		Notifications = 37078,
		Hints = 37079,
		DecoPosition = 37082,
		Max = 37083,
		/// <summary>
		/// int.MaxValue, far outside the 37034–37083 block the other members use.
		/// </summary>
		Invalid = 2147483647
	}

	/// <summary>
	/// Funnel ids of the first unlock of each guest's room (the funnel step before decorating it).
	/// </summary>
	public enum EventCategory
	{
		GuestUnlockTired = 2,
		GuestUnlockBusy = 9,
		GuestUnlockBye = 24
	}

	/// <summary>
	/// Funnel ids of steps outside the tutorial's own numbering.
	/// </summary>
	public enum GameFunnelSteps
	{
		EXIT_POPUP = 5,
		START_EDIT_HOTEL_NAME = 9,
		END_EDIT_HOTEL_NAME = 10,
		EXIT_EDIT_HOTEL_NAME = 11
	}

	/// <summary>
	/// Checkpoints of the GameFunnelSteps steps (never 0, which means the next automatic one).
	/// </summary>
	public enum GameFunnelStepsUD
	{
		START_EDIT_HOTEL_NAME = 15,
		END_EDIT_HOTEL_NAME = 16,
		EXIT_EDIT_HOTEL_NAME = 17,
		EXIT_POPUP = 32
	}

	/// <summary>
	/// Builds the payload array for TrackCustom: three identity and time slots followed by the
	/// caller's arguments. Arrays are cached per argument count in pool, so every call with the
	/// same count returns and overwrites the same array. A caller must be done with the result
	/// before the next Set of that count.
	/// </summary>
	public static class ParamsHelper
	{
		/// <summary>
		/// Largest argument count accepted. pool has MAX_PARAM + 1 entries so a count can index it
		/// directly; index 0 is never filled because empty calls are rejected.
		/// </summary>
		private const int MAX_PARAM = 50;

		private static object[][] pool = new object[51][];

		public static object[] Set(params object[] args)
		{
			int count = args.Length;
			// Zero arguments, or more than 50, give null instead of an array, and TrackCustom
			// hands that null on to the JSON mapper.
			if (MAX_PARAM < count || count == 0)
			{
				return null;
			}
			if (pool[count] == null)
			{
				// Three extra slots hold user id, install id and timestamp. For example, 5
				// arguments give an 8-element array with the arguments at indexes 3–7.
				pool[count] = new object[count + 3];
			};
			// Identity and time are read on every call, so a reused array always carries current
			// values in slots 0–2.
			long coreUserId = ValleMex.ValleMex.GetCoreUserId();
			string installId = ValleMex.ValleMex.GetInstallId();
			long timestamp = Epoch.Current();
			object[] array = pool[count];
			array[0] = coreUserId;
			array[1] = installId;
			array[2] = timestamp;
			for (int i = 0; i < count; i++)
			{
				array[i + 3] = args[i];
			}
			return array;
		}
	}

	/// <summary>
	/// Last automatic funnel checkpoint, loaded from PlayerPrefs when the class is first used. It
	/// defaults to 1, so the first automatic step is numbered 2.
	/// </summary>
	private static int _checkpoint = PlayerPrefs.GetInt("tutorialCheckpoint", 1);

	/// <summary>
	/// Off by default. It gates only HandleLog; events are sent either way.
	/// </summary>
	public static bool loggingEnabled = false;

	private static void HandleCommonError(int code, string message, object data)
	{
		// Only code and message are written to the Tracker channel; data is ignored.
		UberDebug.LogWarningChannel("Tracker", string.Format("Error [{0}]: {1}", code, message));
	}

	private static void HandleLog(EventID eventId, Result result, string message)
	{
		if (!loggingEnabled)
		{
			return;
		}
		// Non-success SDK results are logged as warnings and successes as plain entries, both with
		// the JSON that was sent.
		if (result != Result.Success)
		{
			UberDebug.LogWarningChannel("Tracker", string.Format("[{0}] res={1} msg={2}", eventId.ToString(), result.ToString(), message));
		}
		else
		{
			UberDebug.LogChannel("Tracker", string.Format("[{0}] res={1} msg={2}", eventId.ToString(), result.ToString(), message));
		}
	}

	/// <summary>
	/// Common sink for every event. For example, TrackSettings(4, 1) produces [coreUserId,
	/// installId, timestamp, 4, 1] as JSON, sent under 37083. ToJson runs right after Set, while
	/// the pooled array still holds this call's values.
	/// </summary>
	public static void TrackCustom(EventID eventId, params object[] args)
	{
		object[] value = ParamsHelper.Set(args);
		string text = JsonMapper.ToJson(value);
		Result arg = ValleMex.ValleMex.AnalyticsTrackEvent((int)eventId, text);
		HandleLog(eventId, arg, text);
	}

	/// <summary>
	/// XP, soft- and hard-currency flow share one layout: level, delta, new balance, reason, and a
	/// caller-supplied id. That id travels in the payload as a value, not as the analytics event
	/// id.
	/// </summary>
	public static void TrackXPFlow(int playerLevel, int xpDelta, int xpBalanceUpdated, string reason, long eventId)
	{
		TrackCustom(EventID.XpFlow2, playerLevel, xpDelta, xpBalanceUpdated, reason, eventId);
	}

	public static void TrackSCFlow(int playerLevel, int scDelta, int scBalanceUpdated, string reason, long eventId)
	{
		TrackCustom(EventID.SCFlow, playerLevel, scDelta, scBalanceUpdated, reason, eventId);
	}

	public static void TrackHCFlow(int playerLevel, int hcDelta, int hcBalanceUpdated, string reason, long eventId)
	{
		TrackCustom(EventID.HCFlow, playerLevel, hcDelta, hcBalanceUpdated, reason, eventId);
	}

	/// <summary>
	/// roomRatings is passed through as an already formatted string.
	/// </summary>
	public static void TrackLevelUp(int levelUpdated, int scBalance, int hcBalance, string roomRatings)
	{
		TrackCustom(EventID.LevelUp3, levelUpdated, scBalance, hcBalance, roomRatings);
	}

	/// <summary>
	/// After the prefix the payload holds 24 values: level, guest, order, two rewards, six item
	/// id/count pairs, orderIdDB, then the six counts the player already has. Fields are known only
	/// by their position in the JSON array, so argument order must not change.
	/// </summary>
	public static void TrackOrderCreate(int playerLevel, int guestId, int orderId, int xpReward, int coinsReward, int orderItemId1, int orderItemCount1, int orderItemId2, int orderItemCount2, int orderItemId3, int orderItemCount3, int orderItemId4, int orderItemCount4, int orderItemId5, int orderItemCount5, int orderItemId6, int orderItemCount6, int orderIdDB, int orderItemCount1have, int orderItemCount2have, int orderItemCount3have, int orderItemCount4have, int orderItemCount5have, int orderItemCount6have)
	{
		TrackCustom(EventID.OrderCreate2, playerLevel, guestId, orderId, xpReward, coinsReward, orderItemId1, orderItemCount1, orderItemId2, orderItemCount2, orderItemId3, orderItemCount3, orderItemId4, orderItemCount4, orderItemId5, orderItemCount5, orderItemId6, orderItemCount6, orderIdDB, orderItemCount1have, orderItemCount2have, orderItemCount3have, orderItemCount4have, orderItemCount5have, orderItemCount6have);
	}

	public static void TrackOrderComplete(int playerLevel, int guestId, int orderId, int orderIdDB, string inventory, int storageAmount)
	{
		TrackCustom(EventID.OrderComplete2, playerLevel, guestId, orderId, orderIdDB, inventory, storageAmount);
	}

	public static void TrackOrderCollect(int playerLevel, int guestId, int orderId, int orderIdDB, int XP, int SC)
	{
		TrackCustom(EventID.OrderCollect2, playerLevel, guestId, orderId, orderIdDB, XP, SC);
	}

	/// <summary>
	/// Like OrderCreate, but each pair is an item id and the amount missing, and orderIdDB comes
	/// last.
	/// </summary>
	public static void TrackOrderCompleteFail(int playerLevel, int guestId, int orderId, int orderItemId1, int orderItemMissing1, int orderItemId2, int orderItemMissing2, int orderItemId3, int orderItemMissing3, int orderItemId4, int orderItemMissing4, int orderItemId5, int orderItemMissing5, int orderItemId6, int orderItemMissing6, int orderIdDB)
	{
		TrackCustom(EventID.OrderCompleteFail2, playerLevel, guestId, orderId, orderItemId1, orderItemMissing1, orderItemId2, orderItemMissing2, orderItemId3, orderItemMissing3, orderItemId4, orderItemMissing4, orderItemId5, orderItemMissing5, orderItemId6, orderItemMissing6, orderIdDB);
	}

	public static void TrackOrderRefresh(int playerLevel, int guestId, int orderId, int orderIdDB)
	{
		TrackCustom(EventID.OrderRefresh2, playerLevel, guestId, orderId, orderIdDB);
	}

	public static void TrackOrderDelete(int playerLevel, int guestId, int orderId, int orderIdDB)
	{
		TrackCustom(EventID.OrderDelete2, playerLevel, guestId, orderId, orderIdDB);
	}

	public static void TrackTelegramReceive(int guestId, int guestRoomRequirement, int telegramId, int playerLevel, int stayTimeSec, int expireTimeSec, int checkoutRewardXp, int checkOutRewardSC, string roomRatings)
	{
		TrackCustom(EventID.TelegramReceive2, guestId, guestRoomRequirement, telegramId, playerLevel, stayTimeSec, expireTimeSec, checkoutRewardXp, checkOutRewardSC, roomRatings);
	}

	public static void TrackTelegramOpen(long telegramId, int playerLevel, string roomRatings)
	{
		TrackCustom(EventID.TelegramOpen2, telegramId, playerLevel, roomRatings);
	}

	public static void TrackTelegramAcceptFail(long telegramId, string reason, int playerLevel, string roomRatings)
	{
		TrackCustom(EventID.TelegramAcceptFail2, telegramId, reason, playerLevel, roomRatings);
	}

	public static void TrackCheckIn(long telegramId, int roomId, int playerLevel, string roomRatings)
	{
		TrackCustom(EventID.CheckIn2, telegramId, roomId, playerLevel, roomRatings);
	}

	public static void TrackCheckOut(long telegramId, int roomId, int playerLevel, string roomRatings)
	{
		TrackCustom(EventID.CheckOut2, telegramId, roomId, playerLevel, roomRatings);
	}

	public static void TrackBuildingUpdateStart(int playerLevel, int buildingId, int slotId, int timeLeftSec, int sc)
	{
		TrackCustom(EventID.BuildingUpdateStart2, playerLevel, buildingId, slotId, timeLeftSec, sc);
	}

	/// <summary>
	/// Both shortfalls and the reason are sent together with the current sc value exactly as given.
	/// </summary>
	public static void TrackBuildingUpdateFail(int playerLevel, int buildingId, int slotId, string reason, int hcMissing, int scMissing, int sc)
	{
		TrackCustom(EventID.BuildingUpdateFail2, playerLevel, buildingId, slotId, reason, hcMissing, scMissing, sc);
	}

	public static void TrackBuildingUpdateUnlock(int playerLevel, int buildingId, int slotId, int sc, int hc)
	{
		TrackCustom(EventID.BuildingUpdateUnlock2, playerLevel, buildingId, slotId, sc, hc);
	}

	/// <summary>
	/// An unlock that cost nothing and took no slot.
	/// </summary>
	public static void TrackBuildingUpdateUnlock(int level, int buildingId)
	{
		TrackBuildingUpdateUnlock(level, buildingId, 0, 0, 0);
	}

	/// <summary>
	/// Level, target and seconds remaining are sent by position; unlike the other building events,
	/// no slot is included.
	/// </summary>
	public static void TrackBuildingUpdateSpeedUp(int level, int target, int secondsRemaining)
	{
		TrackCustom(EventID.BuildingUpdateSpeedUp2, level, target, secondsRemaining);
	}

	public static void TrackBuildingUpdateSpeedUpFail(int level, int target, int secondsRemaining, string reason, int insufficient)
	{
		TrackCustom(EventID.BuildingUpdateSpeedUpFail2, level, target, secondsRemaining, reason, insufficient);
	}

	public static void TrackGrandBuildingOpen(int playerlevel, int buildingId, int funnelid, int slots)
	{
		// The caller's funnel id is sent directly, without the variant offset TrackFunnel applies.
		TrackCustom(EventID.BuildingOpen, playerlevel, buildingId, funnelid, slots);
	}

	public static void TrackGrandBuildingClose(int playerlevel, int buildingId, int funnelid, int slots)
	{
		TrackCustom(EventID.BuildingClose, playerlevel, buildingId, funnelid, slots);
	}

	public static void TrackBonusRewardProgress(int playerLevel, int guestId, int pointsRequired, int pointsUpdated)
	{
		TrackCustom(EventID.BonusRewardProgress2, playerLevel, guestId, pointsRequired, pointsUpdated);
	}

	/// <summary>
	/// Uses the six-value BonusRewardCollect3 layout: hard currency, then FC, then Fragment.
	/// </summary>
	public static void TrackBonusRewardCollect(int playerLevel, int guestId, int pointsRequired, int HC, int FC, int Fragment)
	{
		TrackCustom(EventID.BonusRewardCollect3, playerLevel, guestId, pointsRequired, HC, FC, Fragment);
	}

	/// <summary>
	/// For rewards paying only hard currency; FC and Fragment go out as 0.
	/// </summary>
	public static void TrackBonusRewardCollect(int playerLevel, int guestId, int pointsRequired, int HC)
	{
		TrackBonusRewardCollect(playerLevel, guestId, pointsRequired, HC, 0, 0);
	}

	public static void TrackOrderRewardAvail(int playerLevel, int guestId, int orderId, int xp, int sc)
	{
		TrackCustom(EventID.OrderRewardAvail2, playerLevel, guestId, orderId, xp, sc);
	}

	public static void TrackItemRequest(int playerLevel, int requestItemId, int timeLeftSec, int buildingId)
	{
		TrackCustom(EventID.ItemRequest2, playerLevel, requestItemId, timeLeftSec, buildingId);
	}

	public static void TrackItemRequestFail(int playerLevel, int requestItemId, string reason, int buildingId)
	{
		TrackCustom(EventID.ItemRequestFail2, playerLevel, requestItemId, reason, buildingId);
	}

	public static void TrackItemCollect(int playerLevel, int collectItemId, int buildingId, string reason)
	{
		TrackCustom(EventID.ItemCollect2, playerLevel, collectItemId, buildingId, reason);
	}

	public static void TrackItemCollectFail(int playerLevel, int collectItemId, string reason, int buildingId)
	{
		TrackCustom(EventID.ItemCollectFail2, playerLevel, collectItemId, reason, buildingId);
	}

	public static void TrackItemUnlock(int playerLevel, int unlockItemId, string reason, int buildingId)
	{
		TrackCustom(EventID.ItemUnlock2, playerLevel, unlockItemId, reason, buildingId);
	}

	public static void TrackItemSpeedUp(int playerLevel, int speedUpItemId, int timeLeftSec, int buildingId)
	{
		TrackCustom(EventID.ItemSpeedUp2, playerLevel, speedUpItemId, timeLeftSec, buildingId);
	}

	public static void TrackItemSpeedUpFail(int playerLevel, int speedUpItemId, string reason, int gemsMissing, int buildingId, int timeLeftSec)
	{
		TrackCustom(EventID.ItemSpeedUpFail2, playerLevel, speedUpItemId, reason, gemsMissing, buildingId, timeLeftSec);
	}

	public static void TrackItemSpend(int playerLevel, int spendItemId, int spendItemCount, string reason, int reasonId, int buildingId, long orderId)
	{
		TrackCustom(EventID.ItemSpend2, playerLevel, spendItemId, spendItemCount, reason, reasonId, buildingId, orderId);
	}

	/// <summary>
	/// Spending that belongs to no order.
	/// </summary>
	public static void TrackItemSpend(int playerLevel, int spendItemId, int spendItemCount, string reason, int reasonId, int buildingId)
	{
		// Sends 0 in the order-id position, the last value of the payload.
		TrackItemSpend(playerLevel, spendItemId, spendItemCount, reason, reasonId, buildingId, 0);
	}

	public static void TrackSettings(int playerLevel, int state)
	{
		TrackCustom(EventID.Settigns, playerLevel, state);
	}

	public static void TrackSoundToggle(int playerLevel, int toggle, string effect)
	{
		TrackCustom(EventID.SoundToggle, playerLevel, toggle, effect);
	}

	/// <summary>
	/// NotificationManager calls this with the notification title as reason and "android" as
	/// deviceType.
	/// </summary>
	public static void TrackNotification(int playerLevel, string reason, string deviceType)
	{
		TrackCustom(EventID.Notifications, playerLevel, reason, deviceType);
	}

	public static void TrackFeedback(int playerLevel, string deviceType)
	{
		TrackCustom(EventID.Feedback, playerLevel, deviceType);
	}

	public static void TrackHint(int playerLevel, string hintId, string hintText, int hint)
	{
		TrackCustom(EventID.Hints, playerLevel, hintId, hintText, hint);
	}

	/// <summary>
	/// A hint tapped open: the first of its hint steps.
	/// </summary>
	public static void TrackHint(int playerLevel, string hintId, string hintText)
	{
		TrackHint(playerLevel, hintId, hintText, 1);
	}

	/// <summary>
	/// Takes the same six values that GameTrackerHelper.GetRoomTrackerInfo fills in
	/// RoomTrackerInfo.
	/// </summary>
	public static void TrackEnterRoom(int playerLevel, int roomId, int roomSize, int decoAmount, int roomRating, int guestOccupy)
	{
		TrackCustom(EventID.EnterRoom, playerLevel, roomId, roomSize, decoAmount, roomRating, guestOccupy);
	}

	public static void TrackLeaveRoom(int playerLevel, int roomId, int roomSize, int decoAmount, int roomRating, int guestOccupy)
	{
		TrackCustom(EventID.LeaveRoom, playerLevel, roomId, roomSize, decoAmount, roomRating, guestOccupy);
	}

	public static void TrackFunnel(string name, int funnelid, string description, int checkpoint = 0, bool ftue2only = false)
	{
		// Variant 1 when GameConfig.FTUEKey is null or empty, otherwise variant 2.
		int ftueVariant = string.IsNullOrEmpty(GameConfig.FTUEKey) ? 1 : 2;
		// Nothing is sent above level 6, nor for a variant-2-only step while variant 1 runs. In
		// both cases neither the checkpoint nor PlayerPrefs changes.
		if (ProgressionModel.Instance.currentLevel > 6 || (ftueVariant == 1 && ftue2only))
		{
			return;
		}
		// The offset keeps the variants apart in the data: funnel id 5 becomes 105 under variant 1
		// and 205 under variant 2.
		int variantOffset = (ftueVariant == 1) ? 100 : 200;
		int checkpointNumber;
		// An explicit checkpoint (see GameFunnelStepsUD) is used as is and does not move
		// _checkpoint. 0 takes the next number: a stored 7 gives 8, and 8 is kept for the
		// following call.
		if (checkpoint != 0)
		{
			checkpointNumber = checkpoint;
		}
		else
		{
			checkpointNumber = _checkpoint + 1;
			_checkpoint = checkpointNumber;
		}
		// The checkpoint is offset and then sent as a string: automatic checkpoint 8 under variant
		// 2 goes out as "208".
		TrackCustom(EventID.Funnel, name, ftueVariant, funnelid + variantOffset, (checkpointNumber + variantOffset).ToString(), description);
		// Saved even for an explicit checkpoint. After a restart _checkpoint resumes from that
		// saved value, while within this run automatic numbering continues from _checkpoint.
		PlayerPrefs.SetInt("tutorialCheckpoint", checkpointNumber);
	}

	public static void TrackFunnel(string funnelName, EventCategory eventCategory, string eventName)
	{
		// For guest-unlock steps the enum value becomes the funnel id; the checkpoint is automatic
		// and ftue2only is false.
		TrackFunnel(funnelName, (int)eventCategory, eventName);
	}

	public static void TrackDecoPick(int playerLevel, int decoId, int result)
	{
		TrackCustom(EventID.DecoPick, playerLevel, decoId, result);
	}

	public static void TrackDecoPosition(int playerLevel, int decoId, string result, string placement, int sc, int hc, int rotation)
	{
		// Takes the fields that GameTrackerHelper.GetDecoTrackerInfo fills, in this payload order:
		// level, deco id, result, placement, sc, hc, rotation.
		TrackCustom(EventID.DecoPosition, playerLevel, decoId, result, placement, sc, hc, rotation);
	}

	public static void TrackDecoRotate(int playerLevel, int decoId, int rotation, int placed)
	{
		TrackCustom(EventID.DecoRotate, playerLevel, decoId, rotation, placed);
	}

	public static void TrackDecoScroll(int playerLevel, int decoId, int decoSeen)
	{
		// decoSeen is sent as given after the deco id.
		TrackCustom(EventID.DecoScroll, playerLevel, decoId, decoSeen);
	}
}
