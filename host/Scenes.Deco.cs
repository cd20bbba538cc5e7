// The decorations' prefabs (decorations prefab_name), as the project's Resources hold one for each placed deco: a
// DecoController over a collider the room's touch ray picks it by (DecoController puts it on its deco layer). A
// painted deco (surface "paint") is a texture, not a prefab. Set on the prefab templates themselves, so every copy
// has them. The room structures' walls get the colliders a released wallpaper hits.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using static Host.Wire;

namespace Host
{
	static partial class Scenes
	{
		static void DecoPrefabs()
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", "CSV", "decorations.csv");
			if (!File.Exists(file))
				return;
			string[] lines = File.ReadAllLines(file);
			string[] header = lines[0].Split(',');
			int prefabColumn = Array.IndexOf(header, "prefab_name"), surfaceColumn = Array.IndexOf(header, "surface");
			foreach (string[] cells in lines.Skip(1).Select(l => l.Split(',')))
			{
				if (prefabColumn < 0 || surfaceColumn < 0 || cells.Length <= prefabColumn || cells[surfaceColumn].Trim() == "paint")
					continue;
				GameObject prefab = Prefab("DecoController", cells[prefabColumn].Trim());
				if (prefab != null && prefab.GetComponent<Collider>() == null)
				{
					var collider = Add<BoxCollider>(prefab);
					collider.center = new Vector3(0.5f, 0.5f, 0.5f);
				}
			}

			// The room structures' walls (RoomPieceRefs' wall renderers) take the wallpaper where a finger lets it go:
			// each has a collider on its wall layer.
			for (int i = 1; i <= 5; i++)
			{
				GameObject structure = Prefab("RoomPieceRefs", "room_structure" + i);
				if (structure == null || !(Get(Comp(structure, "RoomPieceRefs"), "m_WallRenderers") is MeshRenderer[] walls))
					continue;
				foreach (MeshRenderer wall in walls.Where(w => w != null && w.GetComponent<Collider>() == null))
					Add<BoxCollider>(wall.gameObject).size = new Vector3(5f, 3.5f, 0.1f);
			}
		}
	}
}
