using System;
using Newtonsoft.Json;

/// <summary>
/// Upgrade data container for mill slots.
/// </summary>
[Serializable]
public class MillData
{
	/// <summary>
	/// Upgrade refuses to go beyond this many slots.
	/// </summary>
	public const int MAX_SLOT = 10;
	
	[JsonConstructor()]
	public MillData(string typeId, int instanceId, int slotCount, bool isNew)
	{
		this.typeId = typeId;
		this.instanceId = instanceId;
		this.slotCount = slotCount;
		this.isNew = isNew;
	}

	public event Action<MillData> OnUpgraded = (a) => {};

	[Persister.CloudSerialized()]
	public string typeId { get; private set; }
	[Persister.CloudSerialized()]
	public int instanceId { get; private set; }
	[Persister.CloudSerialized()]
	public int slotCount { get; private set; }
	[Persister.CloudSerialized()]
	public bool isNew { get; set; }

	//=============================================================
	// Getter Properties
	//=============================================================

	public string uniqueId { get { return MakeUniqueId(typeId, instanceId); } }

	//=============================================================
	// Public Methods
	//=============================================================

	public static string MakeUniqueId(string typeId, int instanceId)
	{
		// Concatenation with no separator, e.g. "parallel_kitchen2"; the same string is used for
		// progression lookups and warning logs.
		return typeId + instanceId;
	}
	
	/// <summary>
	/// Adds one slot to the mill.
	/// </summary>
	/// <returns><c>true</c>, if upgrade was successful, <c>false</c> otherwise.</returns>
	public bool Upgrade()
	{
		// At the limit the upgrade fails, slotCount stays the same and no event is raised.
		if(MAX_SLOT <= slotCount) {
			return false;
		}

		slotCount++;
	
		OnUpgraded(this);
		return true;
	}

	/// <summary>
	/// Gets the mill category.
	/// </summary>
	/// <returns>The category.</returns>
	public MillStaticData.Category GetCategory()
	{
		// Any typeId outside these three gives Invalid instead of throwing.
		switch(typeId) {
		case "parallel_kitchen":
			return MillStaticData.Category.Parallel;
		case "serial_kitchen":
			return MillStaticData.Category.Serial;
		case "base_kitchen":
			return MillStaticData.Category.Base;
		default:
			return MillStaticData.Category.Invalid;
		}
	}

	/// <summary>
	/// Gets the static data.
	/// </summary>
	/// <returns>The static data.</returns>
	public MillStaticData GetStaticData()
	{
		var data = MillStaticData.Get(GetCategory(), instanceId);
		if(null == data) {
			// Callers get MillStaticData.Empty instead of null, so tracking calls can chain
			// straight onto the result.
			return MillStaticData.Empty;
		}

		return data;
	}
	
	public override string ToString()
	{
		return string.Format("[MillSlotUpgradeData: typeId={0}, instanceId={1}, slotCount={2}, uniqueId={3}]", typeId, instanceId, slotCount, uniqueId);
	}
}
