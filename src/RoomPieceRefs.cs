/*
 * Holds inspector-assigned references to a room's pieces: walls, objects shown at visibility
 * states 0 to 4, unlock animations, selection renderers and transforms, collider, extensions and
 * frame. It has no logic; each property returns its field as is, so it is null when unassigned,
 * and arrays are the stored instances rather than copies.
 */
using UnityEngine;

public class RoomPieceRefs : MonoBehaviour
{

	[SerializeField] MeshRenderer[] m_WallRenderers = null;
	
	/// <summary>
	/// Five separate arrays, one per visibility state, numbered 0 to 4.
	/// </summary>
	[SerializeField] GameObject[] m_GameObjectsVisibleState0 = null;
	[SerializeField] GameObject[] m_GameObjectsVisibleState1 = null;
	[SerializeField] GameObject[] m_GameObjectsVisibleState2 = null;
	[SerializeField] GameObject[] m_GameObjectsVisibleState3 = null;
	[SerializeField] GameObject[] m_GameObjectsVisibleState4 = null;

	/// <summary>
	/// Unlock animation managers assigned in the inspector.
	/// </summary>
	[SerializeField] RoomUnlockAnimationManager[] m_AnimationOnState = null;

	[SerializeField] MeshRenderer m_SelectionRenderer = null; //Used to get the bounds when selecting a room

	[SerializeField] Transform    m_SelectionTransform = null; //Used to specify a different transform for the selection element
	[SerializeField] MeshRenderer m_SelectionCeilRenderer = null; //Used to get the bounds when selecting a room using the ceiling
	[SerializeField] Transform    m_SelectionCeilTransform = null; //Used to specify a different transform for the selection element


	/// <summary>
	/// Collider for the room, exposed through roomCollider.
	/// </summary>
	[SerializeField] BoxCollider m_RoomCollider = null;

	/// <summary>
	/// Objects that form the room's extension.
	/// </summary>
	[SerializeField] GameObject[] m_RoomExtension = null; 

	[SerializeField] GameObject m_NiceRoomFrame = null;

	public MeshRenderer[] wallRenderers
	{
		get
		{
			return m_WallRenderers;
		}
	}

	public GameObject[] gameObjectsVisibleState0
	{
		get
		{
			return m_GameObjectsVisibleState0;
		}
	}

	public GameObject[] gameObjectsVisibleState1
	{
		get
		{
			return m_GameObjectsVisibleState1;
		}
	}

	public GameObject[] gameObjectsVisibleState2
	{
		get
		{
			return m_GameObjectsVisibleState2;
		}
	}

	public GameObject[] gameObjectsVisibleState3
	{
		get
		{
			return m_GameObjectsVisibleState3;
		}
	}

	public GameObject[] gameObjectsVisibleState4
	{
		get
		{
			return m_GameObjectsVisibleState4;
		}
	}

	public RoomUnlockAnimationManager[] animationOnState
	{
		get
		{
			return m_AnimationOnState;
		}
	}

	public MeshRenderer selectionRenderer
	{
		get
		{
			return m_SelectionRenderer;
		}
	}

	public Transform selectionTransform
	{
		get
		{
			return m_SelectionTransform;
		}
	}

	public MeshRenderer selectionCeilRenderer
	{
		get
		{
			return m_SelectionCeilRenderer;
		}
	}

	public Transform selectionCeilTransform
	{
		get
		{
			return m_SelectionCeilTransform;
		}
	}

	public BoxCollider roomCollider
	{
		get
		{
			return m_RoomCollider;
		}
	}

	public GameObject[] roomExtension
	{
		get
		{
			return m_RoomExtension;
		}
	}

	public GameObject niceRoomFrame
	{
		get 
		{
			return m_NiceRoomFrame;	
		}
	}
}
