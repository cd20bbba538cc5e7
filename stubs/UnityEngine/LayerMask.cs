// Stand-in for UnityEngine.LayerMask: a fixed layer table. Unity's built-in layers, then the project's layers
// under the names the game looks up (literals in the code and StringConsts.Layers).
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] s_Layers =
		{
			"Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
			"wall", "Kitchen", "RoomWall", "RoomFloor", "RoomCeiling", "RoomDoor", "RoomWallOuter",
			"basement_slot", "deco_grid", "deco_wall", "deco_carpet", "deco_ceil", "prop_box",
		};

		int m_Mask;

		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

		/// <summary>The layer's index, or -1 for an unknown name.</summary>
		public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(s_Layers, layerName);

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer != -1)
					mask |= 1 << layer;
			}
			return mask;
		}
	}
}
