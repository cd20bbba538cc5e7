using UnityEngine;

/// <summary>
/// Deco of the voxel sandbox: its size in cells is measured from its box collider in voxels of
/// GameConfig.GRID_WIDTH (rounded up) instead of being set by hand.
/// </summary>
public class DecoVoxelController : DecoController
{
	private static float s_VoxelSize = 0f;

	/// <summary> Must run before any voxel deco is initialized. </summary>
	public static void StaticInit()
	{
		s_VoxelSize = GameConfig.GRID_WIDTH;
	}

	protected override Vector3 GetBaseGridSize()
	{
		BoxCollider box = GetComponentInChildren<BoxCollider>();
		if (null == box || 0f >= s_VoxelSize)
		{
			return base.GetBaseGridSize();
		}

		Vector3 size = Vector3.Scale(box.size, box.transform.localScale) / s_VoxelSize;
		return new Vector3(Mathf.Max(1, Mathf.CeilToInt(size.x)), Mathf.Max(1, Mathf.CeilToInt(size.y)), Mathf.Max(1, Mathf.CeilToInt(size.z)));
	}
}
