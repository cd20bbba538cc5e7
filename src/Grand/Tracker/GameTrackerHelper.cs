/*
 * Gathers the values the room and decoration tracking events need, from the room controller, deco
 * static data, progression level and currency, and returns them as RoomTrackerInfo or
 * DecoTrackerInfo. It also keeps two pieces of static interaction state between calls. One is a
 * rotation counter that the controller-based deco overload reads. The other is scroll state for
 * the deco list, which callers open with BeginDecoScroll, update with DragDecoScroll and close
 * with EndDecoScroll.
 */
using Grand.Tracker;
using UnityEngine;


namespace Grand.Tracker
{
	public static class GameTrackerHelper
	{
		public static RoomTrackerInfo GetRoomTrackerInfo(IRoomController roomController)
		{
			// A null controller yields a RoomTrackerInfo with no field set, never null.
			if (roomController == null)
			{
				return new RoomTrackerInfo();
			}

			RoomTrackerInfo info = new RoomTrackerInfo();
			info.playerLevel = ProgressionModel.Instance.currentLevel;
			info.roomId = roomController.roomId;
			info.roomSize = roomController.GetRoomMaxDecoCount();
			info.decoAmount = roomController.GetDecoCount();
			info.roomRating = roomController.GetCurrentStarRating();
			// 1 when a guest id above 0 is assigned to this room, otherwise 0.
			info.guestOccupy = GuestRoom.GuestIdForRoom(roomController.roomId) > 0 ? 1 : 0;
			return info;
		}

		public static DecoTrackerInfo GetDecoTrackerInfo(int decoTypeId, DecoTrackerPlaceResult result)
		{
			DecoStaticData staticData = DecoStaticData.Get(decoTypeId);
			// An unknown type id gives an empty info rather than null.
			if (staticData == null)
			{
				return new DecoTrackerInfo();
			}
			return GetDecoTrackerInfo(staticData, result);
		}

		public static DecoTrackerInfo GetDecoTrackerInfo(DecoStaticData staticData, DecoTrackerPlaceResult result)
		{
			DecoTrackerInfo info = new DecoTrackerInfo();
			info.playerLevel = ProgressionModel.Instance.currentLevel;
			info.decoId = staticData.typeId;
			// The result is stored as its enum name. This overload never sets rotation and never
			// reports Move placement.
			info.result = result.ToString();
			info.hc = 0;
			info.sc = 0;
			info.placement = DecoTrackerPlaceType.NA.ToString();

			switch (result)
			{
				case DecoTrackerPlaceResult.Buy:
					info.sc = staticData.softCost;
					break;

				case DecoTrackerPlaceResult.Fail:
					// On Fail, sc is the balance left after the cost, negative when the player is
					// short: 300 coins against a 500 cost gives -200. Results other than Buy and
					// Fail keep sc at 0.
					info.sc = Currency.Instance.SoftCurrency1 - staticData.softCost;
					break;
			};

			return info;
		}

		public static DecoTrackerInfo GetDecoTrackerInfo(IDecoController decoController, IRoomController roomController, DecoTrackerPlaceResult result)
		{
			DecoTrackerInfo info = new DecoTrackerInfo();
			info.playerLevel = ProgressionModel.Instance.currentLevel;
			info.decoId = decoController.staticData.typeId;
			info.result = result.ToString();
			info.hc = 0;
			info.sc = 0;
			info.placement = DecoTrackerPlaceType.NA.ToString();
			// The counter holds all rotations since the last ResetDecoRotateCount, whichever deco
			// they were made on.
			info.rotation = GetDecoRotateCount();

			switch (result)
			{
				case DecoTrackerPlaceResult.Buy:
					info.sc = decoController.staticData.softCost;
					break;

				case DecoTrackerPlaceResult.Fail:
					info.sc = Currency.Instance.SoftCurrency1 - decoController.staticData.softCost;
					break;

				case DecoTrackerPlaceResult.Move:
					// Move reports whether HasChangedPosition sees the deco somewhere other than
					// where it was in this room.
					info.placement = decoController.HasChangedPosition(roomController) ? DecoTrackerPlaceType.DifferentLocation.ToString() : DecoTrackerPlaceType.SamePlace.ToString();
					break;
			};

			return info;
		}

		#region Rotation
		/// <summary>
		/// Shared by all decorations; within this class only the three methods below read or write
		/// it.
		/// </summary>
		static int s_RotateCount = 0;

		public static void ResetDecoRotateCount()
		{
			s_RotateCount = 0;
		}

		public static void AddDecoRotateCount()
		{
			s_RotateCount++;
		}

		public static int GetDecoRotateCount()
		{
			return s_RotateCount;
		}
		#endregion

		#region DecoScroll

		/// <summary>
		/// Holds the highest normalized position reached and whether a drag happened since
		/// BeginDecoScroll.
		/// </summary>
		static DecoScrollInfo s_DecoScrollInfo;

		public static void BeginDecoScroll(float normalizedPos)
		{
			s_DecoScrollInfo.maxNormalizedPosition = normalizedPos;
			s_DecoScrollInfo.didScroll = false;
		}

		public static void DragDecoScroll(float normalizedPos)
		{
			// Only Drag sets didScroll. A session with no drag reports false even if the end
			// position is higher.
			if (!s_DecoScrollInfo.didScroll)
			{
				s_DecoScrollInfo.didScroll = true;
			}

			if (normalizedPos > s_DecoScrollInfo.maxNormalizedPosition)
			{
				s_DecoScrollInfo.maxNormalizedPosition = normalizedPos;
			}
		}

		/// <summary>
		/// Example: Begin(0.2), Drag(0.5), Drag(0.4), End(0.3) returns max 0.5 and didScroll true.
		/// The state stays as it is until the next Begin.
		/// </summary>
		public static DecoScrollInfo EndDecoScroll(float normalizedPos)
		{
			if (normalizedPos > s_DecoScrollInfo.maxNormalizedPosition)
			{
				s_DecoScrollInfo.maxNormalizedPosition = normalizedPos;
			}
			return s_DecoScrollInfo;
		}
		#endregion
	}
}
