/*
 * Positions and tints a translucent selection quad over a block of room grid cells on a wall, the
 * floor or the ceiling: green when the block is free, red when it collides. Initialize or
 * SetRoomReferences must run first, because they give the floor and ceiling renderers their own
 * material copies, which the Set methods then tint. The Show and Hide methods toggle the floor and
 * ceiling objects, and Update counts down a pending delayed hide.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class RoomGridRenderer : MonoBehaviour
{
	[SerializeField] private Material m_SelectionMaterial;
	[SerializeField] private Material m_SelectionOutlineMaterial;
	[SerializeField] private MeshRenderer m_SelectionRenderer;
	[SerializeField] private Transform m_SelectionTransform;
	[SerializeField]
	private MeshRenderer m_SelectionCeilRenderer;
	[SerializeField]
	private Transform m_SelectionCeilTransform;
	[SerializeField]
	private Vector3 m_GridOriginOffset = Vector3.zero;
	private float m_ColorAlpha = 0.4f;
	private IRoomController m_Room;
	private Material m_SelectionMaterialInstance;
	private Material m_SelectionCeilMaterialInstance;

	/// <summary>
	/// Seconds left before Update hides the rect; zero or less means no hide is pending.
	/// </summary>
	private float m_HideSelectionTimeSeconds;

	public void Initialize(IRoomController roomController)
	{
		m_Room = roomController;

		//HACK: Get instances for the selected materials, fixes a problem with changing the grid color for affecting all older grid instances
		m_SelectionRenderer.materials = new[] { m_SelectionMaterial };
		m_SelectionCeilRenderer.materials = new[] { m_SelectionMaterial };

		m_SelectionMaterialInstance = m_SelectionRenderer.materials[0];
		m_SelectionCeilMaterialInstance = m_SelectionCeilRenderer.materials[0];
	}

	/*
	 * parameter direction is the normal from where the wall is facing to
	 * we assume the wall is alined to the normal in -90 degrees clockwise
	 */

	public void SetSelectionRectWall(Vector3 gridPoint, Vector2 gridSize, Vector3 dir, float gridWith, bool collides)
	{
		// Here the origin offset is scaled by the cell width on all three axes, whereas
		// SetSelectionRect scales only x and z.
		var gridPivot = m_Room.GridToWorldPoint(gridPoint) + m_GridOriginOffset * gridWith;
		m_SelectionTransform.position = gridPivot;
		// Points the transform's forward axis up and turns its up axis toward the opposite of dir.
		m_SelectionTransform.LookAt(gridPivot + Vector3.up, -dir);

		var scaledSize = gridSize * gridWith;
		m_SelectionRenderer.transform.localScale = scaledSize;
		// Shifts the quad by half its size so the pivot sits at the block's corner, and lifts it
		// slightly along local y. For example, gridSize (2,3) with width 0.5 gives scale (1,1.5)
		// and local position (0.5,0.02,0.75).
		var localPos = new Vector3(0.5f * scaledSize.x, 0.02f, 0.5f * scaledSize.y);
		m_SelectionRenderer.transform.localPosition = localPos;
		// Sets the texture tiling to the cell counts, so the texture repeats gridSize times across
		// the quad.
		m_SelectionMaterialInstance.SetTextureScale("_MainTex", gridSize);
		var grid_color = collides ? Color.red : Color.green;
		grid_color.a = m_ColorAlpha;
		m_SelectionMaterialInstance.SetColor("_TintColor", grid_color);
	}

	public void SetSelectionRect(Vector3 gridPoint, Vector2 gridSize, float gridWidth, bool collides)
	{
		var pos = m_Room.GridToWorldPoint(gridPoint);
		pos.x += m_GridOriginOffset.x * gridWidth;
		pos.z += m_GridOriginOffset.z * gridWidth;
		// The height comes straight from gridPoint.y rather than from the world conversion.
		pos.y = gridPoint.y;
		m_SelectionTransform.position = pos;
		m_SelectionTransform.up = Vector3.up;
		var scaledSize = gridSize * gridWidth;
		var localPos = new Vector3(0.5f * scaledSize.x, 0.04f, 0.5f * scaledSize.y);
		m_SelectionRenderer.transform.localScale = scaledSize;
		m_SelectionRenderer.transform.localPosition = localPos;
		m_SelectionMaterialInstance.SetTextureScale("_MainTex", gridSize);
		var grid_color = collides ? Color.red : Color.green;
		grid_color.a = m_ColorAlpha;
		m_SelectionMaterialInstance.SetColor("_TintColor", grid_color);

		// The ceiling copy is updated only while its object is active. It sits at the top of the
		// room bounds and reuses the floor quad's scale, offset and color.
		if (m_SelectionCeilTransform.gameObject.activeSelf)
		{
			pos.y = m_Room.roomBounds.max.y;
			m_SelectionCeilTransform.position = pos;
			m_SelectionCeilRenderer.transform.localScale = scaledSize;
			m_SelectionCeilRenderer.transform.localPosition = localPos;
			m_SelectionCeilMaterialInstance.SetTextureScale("_MainTex", gridSize);
			m_SelectionCeilMaterialInstance.SetColor("_TintColor", grid_color);
		}
	}

	public void HideSelectionRect()
	{
		ShowSelectionRect(false);
	}


	public void HideSelectionRectWithDelay(float delaySeconds)
	{
		// Only a floor rect that is already visible can be scheduled to hide.
		if (!m_SelectionTransform.gameObject.activeSelf)
		{
			return;
		}

		m_HideSelectionTimeSeconds = delaySeconds;
	}

	public void ShowSelectionRect(bool onFloor, bool onCeiling = false)
	{
		// Clearing the timer means any show or hide call cancels a pending delayed hide.
		m_HideSelectionTimeSeconds = 0f;
		m_SelectionTransform.gameObject.SetActive(onFloor);
		m_SelectionCeilTransform.gameObject.SetActive(onCeiling);
	}

	private void Update()
	{
		if (0 < m_HideSelectionTimeSeconds)
		{
			// For example, a 0.5 second delay at 60 frames per second hides the rect after about
			// 30 frames.
			m_HideSelectionTimeSeconds -= Time.deltaTime;
			if (0 >= m_HideSelectionTimeSeconds)
			{
				ShowSelectionRect(false);
			}
		}
	}


	public void SetRoomReferences(RoomPieceRefs refs)
	{
		// On null, the previous references and material instances stay in use.
		if (null == refs)
		{
			Debug.LogWarning("Missing RoomPieceRefs, cannot update references");
			return;
		}

		// Swaps to the selection objects of a newly loaded structure and creates material
		// instances for the new renderers, as Initialize does.
		m_SelectionRenderer = refs.selectionRenderer;
		m_SelectionTransform = refs.selectionTransform;
		m_SelectionCeilRenderer = refs.selectionCeilRenderer;
		m_SelectionCeilTransform = refs.selectionCeilTransform;

		m_SelectionRenderer.materials = new[] { m_SelectionMaterial };
		m_SelectionCeilRenderer.materials = new[] { m_SelectionMaterial };
		m_SelectionMaterialInstance = m_SelectionRenderer.materials[0];
		m_SelectionCeilMaterialInstance = m_SelectionCeilRenderer.materials[0];
	}

	public void CleanReferences()
	{
		// After this call, the Set, Show and Hide methods dereference null fields until
		// SetRoomReferences supplies new ones.
		m_SelectionRenderer = null;
		m_SelectionTransform = null;
		m_SelectionCeilRenderer = null;
		m_SelectionCeilTransform = null;
	}
}
