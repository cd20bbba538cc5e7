/*
 * Each Query answers one yes/no question, either from named facts on a Context blackboard or from
 * game singletons for progression, currency, orders and room unlocks. Verify is the only entry
 * point. Some queries also write a fact or set blackboard.cameraTarget for the first item that
 * matches. The HintTextFormatter classes read those facts back, so the matching Verify must run
 * before Format for the text to name the right item. Stored timestamps are numbers turned into
 * DateTime with FromUnixTime and compared with DateTime.UtcNow in seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CollectionExtensions;
using TimeExtensions;

public abstract class Query
{
	/// <summary>
	/// Returns whether the condition holds now. Implementations may change the blackboard as a side
	/// effect, so calling Verify is not always free of effects.
	/// </summary>
	public abstract bool Verify( Context blackboard );
}


internal class FactWithinRange : Query
{
	double min;
	double max;
	string factname;
	/// <summary>
	/// The bounds arrive as floats and are widened to doubles.
	/// </summary>
	public FactWithinRange( string _factname, float _min, float _max )
	{
		factname = _factname;
		min = _min;
		max = _max;
	}

	public override bool Verify( Context blackboard )
	{
		var fact = blackboard.getFactAsNumber( factname );
		// Both bounds are inclusive: with min 2 and max 5, a fact of 5 passes and 5.1 fails.
		return fact >= min && fact <= max;
	}
}

internal class FactIsGreaterThan : Query
{
	public FactIsGreaterThan( string _factname, double _threshold )
	{
		factname = _factname;
		threshold = _threshold;
	}
	double threshold;
	string factname;
	public override bool Verify( Context blackboard )
	{
		var fact = blackboard.getFactAsNumber( factname );
		// The comparison is strict, so a fact equal to the threshold fails.
		return fact > threshold;
	}
}

internal class FactIsLessThan : Query
{
	public FactIsLessThan( string _factname, double _threshold )
	{
		factname = _factname;
		threshold = _threshold;
	}
	double threshold;
	string factname;
	public override bool Verify( Context blackboard )
	{
		// A fact that is not stored as a number counts as below any threshold, so the query
		// passes.
		if( blackboard.FactExistsAsNumber( factname ) )
		{
			var fact = blackboard.getFactAsNumber( factname );
			return fact < threshold;
		}
		return true;
	}
}

internal class FactIs : Query
{
	public FactIs( string _factname )
	{
		factname = _factname;
	}
	string factname;
	public override bool Verify( Context blackboard )
	{
		return blackboard.getFactAsBool( factname );
	}
}

internal class FactIsNot : Query
{
	public FactIsNot( string _factname )
	{
		factname = _factname;
	}

	string factname;
	public override bool Verify( Context blackboard )
	{
		// This is the exact negation of FactIs on the same name, so for any given fact one of the
		// two always passes.
		return !blackboard.getFactAsBool( factname );
	}
}

internal class FactIsValue : Query
{
	public FactIsValue( string _factname, float _fvalue )
	{
		factname = _factname;
		fvalue = _fvalue;
	}

	/// <summary>
	/// valueIsString is set only by this overload; the float overload leaves svalue null and
	/// compares numbers instead.
	/// </summary>
	public FactIsValue( string _factname, string _svalue )
	{
		factname = _factname;
		svalue = _svalue;
		valueIsString = true;
	}

	string factname;
	string svalue;
	float fvalue;
	bool valueIsString;

	public override bool Verify( Context blackboard )
	{
		if( valueIsString )
		{
			// svalue is the receiver of CompareTo, and a result of 0 means the two strings are
			// equal.
			return svalue.CompareTo( blackboard.getFactAsString( factname ) ) == 0;
		}
		// This is exact equality with no tolerance.
		return fvalue == blackboard.getFactAsNumber( factname );
	}
}

internal class TimeElapsedGreaterThan : Query
{
	public TimeElapsedGreaterThan( string _factname, double _elapse )
	{
		factname = _factname;
		elapse = _elapse;
	}

	string factname;
	double elapse;

	public override bool Verify( Context blackboard )
	{
		// If no timestamp was recorded, no time can have elapsed, so the query fails.
		if (!blackboard.FactExistsAsNumber( factname ))
		{
			return false;
		}

		DateTime currentTime = DateTime.UtcNow;
		var lastEventTime = blackboard.getFactAsNumber( factname );
		var lastCheckoutDate = lastEventTime.FromUnixTime();
		// With elapse 60 and a timestamp 90 seconds old, 90 > 60 passes; a timestamp exactly 60
		// seconds old fails.
		return (currentTime - lastCheckoutDate).TotalSeconds > elapse;
	}
}

internal class HintCooldownTimeGreaterThan : Query
{
	public HintCooldownTimeGreaterThan( string _factname, double _elapse )
	{
		factname = _factname;
		elapse = _elapse;
	}

	string factname;
	double elapse;

	public override bool Verify( Context blackboard )
	{
		// This default is the reverse of TimeElapsedGreaterThan: with no recorded hint time the
		// cooldown never started, so the query passes.
		if( !blackboard.FactExistsAsNumber( factname ) )
		{
			return true;
		}

		DateTime currentTime = DateTime.UtcNow;
		var lastEventTime = blackboard.getFactAsNumber( factname );
		var lastCheckoutDate = lastEventTime.FromUnixTime();
		return (currentTime - lastCheckoutDate).TotalSeconds > elapse;
	}
}

internal class FillableOrderExists: Query
{
	public FillableOrderExists() {}

	public override bool Verify( Context blackboard )
	{
		var slots = OrderManagerModel.Instance.GetOrderSlots();
		foreach( var slot in slots )
		{
			// A slot qualifies only if its order is ready, it is not delivered, and its deletion
			// timer is exactly zero. The first qualifying slot wins and later slots are not
			// examined.
			if( slot.order.IsReadyToBeFilled() && !slot.isDelivered && slot.deletionTimer.timeLeft == 0 )
			{
				int roomId = GuestRoom.RoomIdforGuest(slot.order.guestId);
				var guestRoom = GuestRoom.RoomById(roomId);
				// The camera is pointed at the room of the order's guest, found from the guest id.
				blackboard.cameraTarget = guestRoom.roomTransform;
				return true;
			}
		}

		return false;
	}
}

internal class PlayerLevelEquals: Query
{
	int targetLevel;

	public PlayerLevelEquals( int level )
	{
		targetLevel = level;
	}

	public override bool Verify( Context blackboard )
	{
		// The blackboard is ignored; only the ProgressionModel singleton is read.
		return ProgressionModel.Instance.currentLevel == targetLevel;
	}
}

internal class PlayerLevelLessThanOrEquals: Query
{
	int targetLevel;

	public PlayerLevelLessThanOrEquals( int level )
	{
		targetLevel = level;
	}

	public override bool Verify( Context blackboard )
	{
		return ProgressionModel.Instance.currentLevel <= targetLevel;
	}
}

internal class UnlockableGuestRoomExists: Query
{
	public UnlockableGuestRoomExists() { }

	public override bool Verify( Context blackboard )
	{
		var unlockableGuestRooms = UnlockRoomManager.GetUnlockableGuestRooms();
		return unlockableGuestRooms.Any();
	}
}

internal class TelegramIsAvailable : Query
{
	public TelegramIsAvailable() { }

	public override bool Verify( Context blackboard )
	{
		return TelegramController.Instance.telegrams.Any();
	}
}

internal class EmptyGuestRoomExists : Query
{
	public EmptyGuestRoomExists() { }

	public override bool Verify( Context blackboard )
	{
		// The query passes when at least one room is returned.
		return GuestRoom.GetAvailableRooms().Length > 0;
	}
}

internal class MillToUnveilExists : Query
{
	public MillToUnveilExists() { }

	public override bool Verify( Context blackboard )
	{
		var readyToUnlockMills = UnlockRoomManager.GetReadyToUnlockMills();
		// The loop returns on its first iteration, so only the first ready mill is used.
		foreach( var mill in readyToUnlockMills )
		{
			var millStaticData = UnlockRoomManager.GetMillsStaticData( mill.roomType, mill.roomLocalId );
			// If the mill has no "text_key" entry, an empty string is stored.
			var millNameKey = millStaticData.GetAs<string, object, string>( "text_key", string.Empty );
			blackboard.addFact( "ready_to_unlock_mill_name", millNameKey );
			blackboard.cameraTarget = mill.transform;
			return true;
		}

		return false;
	}
}

/// <summary>
/// Reads back the fact written by MillToUnveilExists. The same constant serves as the fact name and
/// the value returned by GetTextKey.
/// </summary>
internal class MillToUnveilHintTextFormatter : HintTextFormatter
{
	private Context blackboard;
	private const string _textKey = "ready_to_unlock_mill_name";
	public MillToUnveilHintTextFormatter( Context _blackboard )
	{
		blackboard = _blackboard;
	}

	public string GetTextKey()
	{
		return _textKey;
	}
	public string Format( string template )
	{
		var m_Key = blackboard.getFactAsString( _textKey );
		var m_RoomName = TextManager.Instance.GetText( m_Key );
		// The template's {0} receives the localized mill name.
		return string.Format( template, m_RoomName );
	}
}

internal class AffordableMillUnlockExists : Query
{
	/// <summary>
	/// The list is filled once in the constructor with every non-Base mill. It is not refreshed on
	/// later Verify calls.
	/// </summary>
	private List< MillStaticData > m_AllMillList = new List< MillStaticData >();

	public AffordableMillUnlockExists()
	{
		m_AllMillList.Clear ();
		MillStaticData.GetAllNonAlloc( m_AllMillList );
		m_AllMillList.RemoveAll(x => x.category == MillStaticData.Category.Base);
	}

	bool HasUnlockedMill( MillStaticData data )
	{
		var hasUnlockedMill = ProgressionModel.Instance.LevelIsUnlocked( data.unlockLevel );
		return hasUnlockedMill;
	}

	/// <summary>
	/// Maps a purchased mill into the same id space as MillStaticData.GetUniqueId. Room types other
	/// than the parallel and serial mills map to 0.
	/// </summary>
	uint GetMillUniqueId( UnlockRoomManager urm )
	{
		var result = 0u;

		switch( urm.roomType )
		{
			case UnlockRoomManager.RoomType.PARALLEL_MILL:
				result = MillStaticData.MakeUniqueId( MillStaticData.Category.Parallel, urm.roomLocalId );
				break;
			case UnlockRoomManager.RoomType.SERIAL_MILL:
				result = MillStaticData.MakeUniqueId( MillStaticData.Category.Serial, urm.roomLocalId );
				break;
		}

		return result;
	}

	public override bool Verify( Context blackboard )
	{
		// ToLookup tolerates duplicate ids, and Contains only checks membership.
		var ownedMillsDict = UnlockRoomManager.GetPurchasedMills()
			.ToLookup( x => GetMillUniqueId( x ) );

		foreach( var data in m_AllMillList )
		{
			uint uniqId = data.GetUniqueId();

			// A mill needs its level unlocked, must not be owned, and must be affordable. The
			// first match in list order wins. No camera target is set here.
			if( HasUnlockedMill( data ) && 
				!ownedMillsDict.Contains( uniqId ) && 
				Currency.Instance.CanAffordSoft1( data.costSoftCurrency ) )
			{
				var m_Key = data.nameKey;
				blackboard.addFact( "affordable_mill_name", m_Key );
				return true;
			}
		}

		return false;
	}
}

internal class AffordableMillUnlockHintTextFormatter : HintTextFormatter
{
	private Context blackboard;
	private const string _textKey = "affordable_mill_name";
	public AffordableMillUnlockHintTextFormatter( Context _blackboard )
	{
		blackboard = _blackboard;
	}

	public string GetTextKey()
	{
		return _textKey;
	}
	public string Format( string template )
	{
		var m_Key = blackboard.getFactAsString( _textKey );
		var m_RoomName = TextManager.Instance.GetText( m_Key );
		return string.Format( template, m_RoomName );
	}
}

internal class AffordableGuestRoomExists : Query
{
	public AffordableGuestRoomExists() { }

	public override bool Verify( Context blackboard )
	{
		var unlockableGuestRooms = UnlockRoomManager.GetUnlockableGuestRooms();
		// Rooms are checked in the order the manager returns them, and the first affordable one is
		// reported and framed by the camera.
		foreach( var urm in unlockableGuestRooms )
		{
			var roomData = RoomStaticData.Get( urm.roomLocalId );
			var cost = roomData.unlockCost;
			if( Currency.Instance.CanAffordSoft1( cost ) )
			{
				var roomNameKey = roomData.nameKey;
				blackboard.addFact( "affordable_guest_room_name", roomNameKey );
				blackboard.cameraTarget = urm.transform;
				return true;
			}
		}

		return false;
	}
}

internal class AffordableGuestRoomHintTextFormatter : HintTextFormatter
{
	private Context blackboard;
	private const string _textKey = "affordable_guest_room_name";
	public AffordableGuestRoomHintTextFormatter( Context _blackboard )
	{
		blackboard = _blackboard;
	}

	public string GetTextKey()
	{
		return _textKey;
	}
	public string Format( string template )
	{
		var m_Key = blackboard.getFactAsString( _textKey );
		var m_RoomName = TextManager.Instance.GetText( m_Key );
		return string.Format( template, m_RoomName );
	}
}

/// <summary>
/// The next floor can be built now: one is left, the player has its level and star rating, and
/// its cost is affordable.
/// </summary>
internal class UnlockableFloorExists : Query
{
	public UnlockableFloorExists() { }

	public override bool Verify( Context blackboard )
	{
		var progression = ProgressionModel.Instance;
		int nextFloor = progression.currentHotelLevel + 1;
		// With totalFloors 5 and currentHotelLevel 5 there is no next floor, so the query fails. A
		// returned int.MaxValue is also treated as "no unlock defined" for the next floor.
		if( GameConfig.Instance.totalFloors <= progression.currentHotelLevel || int.MaxValue == progression.GetFloorUnlockLevel( nextFloor ) )
		{
			return false;
		}

		int coinCost, requiredLevel, requiredRating;
		progression.GetNextFloorUnlockCostAndLevel( out coinCost, out requiredLevel, out requiredRating );
		// Without a HotelManager the rating counts as 0, so any positive required rating fails.
		int currentRating = null == HotelManager.Instance ? 0 : HotelManager.Instance.GetCurrentTotalStarRating();
		return requiredLevel <= progression.currentLevel
			&& requiredRating <= currentRating
			&& Currency.Instance.CanAffordSoft1( coinCost );
	}
}

/// <summary>
/// An unlocked guest room whose next level the player has reached and can pay for. The first one
/// leaves its name and transform for the formatter and the camera pan.
/// </summary>
internal class UpgradableGuestRoomExists : Query
{
	public UpgradableGuestRoomExists() { }

	public override bool Verify( Context blackboard )
	{
		foreach( var urm in UnlockRoomManager.GetUnlockedGuestRooms() )
		{
			var room = urm.GetComponent<IRoomController>();
			// Rooms without an IRoomController, or that cannot upgrade, are skipped.
			if( null == room || !room.CanUpgrade() )
			{
				continue;
			}
			// The cost checked is the one stored on the level after the current one.
			var nextLevelData = room.staticData.GetLevelData( room.level + 1 );
			if( Currency.Instance.CanAffordSoft1( nextLevelData.upgradeCost ) )
			{
				blackboard.addFact( "upgradable_guest_room_name", room.staticData.nameKey );
				blackboard.cameraTarget = urm.transform;
				return true;
			}
		}

		return false;
	}
}

internal class UpgradableGuestRoomHintTextFormatter : HintTextFormatter
{
	private Context blackboard;
	private const string _textKey = "upgradable_guest_room_name";
	public UpgradableGuestRoomHintTextFormatter( Context _blackboard )
	{
		blackboard = _blackboard;
	}

	public string GetTextKey()
	{
		return _textKey;
	}
	public string Format( string template )
	{
		var m_Key = blackboard.getFactAsString( _textKey );
		var m_RoomName = TextManager.Instance.GetText( m_Key );
		return string.Format( template, m_RoomName );
	}
}

/// <summary>
/// An unlocked guest room whose next level the player has reached but which is not full of
/// decorations yet: the goal is to fill it. Verify keeps the room's name and how many decorations
/// are missing, and Format puts them in the template as {0} and {1}.
/// </summary>
internal class GuestRoomUpgradeGoalExists : Query, HintTextFormatter
{
	private const string _textKey = "guest_room_upgrade_goal";
	private string m_RoomNameKey = string.Empty;
	private int m_MissingDecoCount;

	public GuestRoomUpgradeGoalExists() { }

	/// <summary>
	/// The match is kept in this object's own fields rather than on the blackboard, so Format shows
	/// the last successful Verify. A failing Verify leaves the earlier values in place.
	/// </summary>
	public override bool Verify( Context blackboard )
	{
		foreach( var urm in UnlockRoomManager.GetUnlockedGuestRooms() )
		{
			var room = urm.GetComponent<IRoomController>();
			if( null == room || !room.CanUpgrade() || room.IsFull() )
			{
				continue;
			}
			m_RoomNameKey = room.staticData.nameKey;
			// With a room maximum of 8 decorations and 5 placed, the missing count is 3.
			m_MissingDecoCount = room.GetRoomMaxDecoCount() - room.GetDecoCount();
			blackboard.cameraTarget = urm.transform;
			return true;
		}

		return false;
	}

	public string GetTextKey()
	{
		return _textKey;
	}
	public string Format( string template )
	{
		var m_RoomName = TextManager.Instance.GetText( m_RoomNameKey );
		return string.Format( template, m_RoomName, m_MissingDecoCount );
	}
}

/// <summary>
/// A finished product has waited to be collected for more than the given seconds, counted from the
/// "SLOTID_ready_time" fact HintSystem records when a refinement completes. The first one leaves
/// its product name for the formatter.
/// </summary>
internal class CollectibleProductExistsTimeGreaterThan : Query
{
	double elapse;

	public CollectibleProductExistsTimeGreaterThan( int seconds )
	{
		elapse = seconds;
	}

	public override bool Verify( Context blackboard )
	{
		// Now is read once, so every slot is compared against the same instant.
		DateTime currentTime = DateTime.UtcNow;
		foreach( var refinement in Refinements.Contents.Values )
		{
			// For a slot id "A3" the fact name is "A3_ready_time".
			string factname = refinement.SlotId + "_ready_time";
			if( !refinement.isCompleted || !blackboard.FactExistsAsNumber( factname ) )
			{
				continue;
			}
			var readyTime = blackboard.getFactAsNumber( factname ).FromUnixTime();
			if( (currentTime - readyTime).TotalSeconds > elapse )
			{
				var product = ProductStaticData.Get( refinement.ProductId );
				// If the product has no static data, an empty key is stored so the formatter still
				// gets a string.
				blackboard.addFact( "collectible_product_name", null == product ? string.Empty : product.nameKey );
				return true;
			}
		}

		return false;
	}
}

internal class CollectibleProductHintTextFormatter : HintTextFormatter
{
	private Context blackboard;
	private const string _textKey = "collectible_product_name";
	public CollectibleProductHintTextFormatter( Context _blackboard )
	{
		blackboard = _blackboard;
	}

	public string GetTextKey()
	{
		return _textKey;
	}
	public string Format( string template )
	{
		var m_Key = blackboard.getFactAsString( _textKey );
		var m_ProductName = TextManager.Instance.GetText( m_Key );
		// The template's {0} receives the localized product name.
		return string.Format( template, m_ProductName );
	}
}
