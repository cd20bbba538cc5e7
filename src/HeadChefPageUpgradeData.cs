/*
 * Holds the persisted page count of one head chef book, identified by a type id and an instance
 * id. The three cloud-serialized properties are restored through the JSON constructor. Upgrade is
 * the only member that changes pageCount: it adds one page up to MAX_PAGE_SECTIONS and raises
 * OnUpgraded.
 */
using System;
using Newtonsoft.Json;

/// <summary>
/// Upgrade data container for the head chef pages.
/// </summary>
public class HeadChefPageUpgradeData
{
	public const int MAX_PAGE_SECTIONS = 14;
	
	[JsonConstructor()]
	public HeadChefPageUpgradeData(string typeId, int instanceId, int pageCount)
	{
		this.typeId = typeId;
		this.instanceId = instanceId;
		this.pageCount = pageCount;
	}

	public event Action<HeadChefPageUpgradeData> OnUpgraded = (a) => {};

	[Persister.CloudSerialized()]
	public string typeId { get; private set; }
	[Persister.CloudSerialized()]
	public int instanceId { get; private set; }
	[Persister.CloudSerialized()]
	public int pageCount { get; private set; }

	//=============================================================
	// Getter Properties
	//=============================================================

	public string uniqueId { get { return MakeUniqueId(typeId, instanceId); } }

	//=============================================================
	// Public Methods
	//=============================================================

	public static string MakeUniqueId(string typeId, int instanceId)
	{
		// Plain concatenation with no separator, e.g. "base_kitchen" and 3 give "base_kitchen3".
		return typeId + instanceId;
	}
	
	/// <summary>
	/// Adds one page section.
	/// </summary>
	/// <returns><c>true</c>, if upgrade was successful, <c>false</c> otherwise.</returns>
	public bool Upgrade()
	{
		// Once 14 pages exist it returns false and neither changes pageCount nor raises
		// OnUpgraded.
		if(MAX_PAGE_SECTIONS <= pageCount) {
			return false;
		}

		pageCount++;
	
		OnUpgraded(this);
		return true;
	}

	public override string ToString()
	{
		return string.Format("[HeadChefPageUpgradeData: typeId={0}, instanceId={1}, slotCount={2}, uniqueId={3}]", typeId, instanceId, pageCount, uniqueId);
	}
}
