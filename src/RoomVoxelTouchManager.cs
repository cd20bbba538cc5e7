using UnityEngine;

/// <summary>
/// Deco touch handling of the voxel sandbox room: as RoomDecoTouchManager, but decos dragged out of
/// the inventory are voxel decos.
/// </summary>
public class RoomVoxelTouchManager : RoomDecoTouchManager
{
	protected override IDecoController CreateDecoController(DecoStaticData staticData, int roomId)
	{
		DecoVoxelController prefab = Resources.Load<DecoVoxelController>(staticData.prefabName);
		if (null == prefab)
		{
			Debug.LogWarning("Missing prefab = " + staticData.prefabName);
			return null;
		}

		DecoVoxelController instance = Instantiate<DecoVoxelController>(prefab);
		// A new decoration starts at the origin facing down and is placed later.
		instance.Initialize(new DecoData(0, staticData.typeId, roomId, Vector3.zero, 0));
		return instance;
	}
}
