using System;
using Lean;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Wallpaper of a room's three walls. StartPaintingWithTexture picks up a wallpaper: its icon
/// follows the finger, and releasing the finger over a wall (off the GUI) puts it on all three
/// walls and raises OnPaintingDone. UndoPainting puts back the wallpaper the walls had before.
/// Touches are handled only while the component is enabled (the room UI is shown).
/// </summary>
public class PaintingManager : MonoBehaviour
{
	[SerializeField] private Material m_DefaultWallMaterial;

	private MeshRenderer[] m_WallRenderers = new MeshRenderer[0];
	private Material m_WallMaterial;

	private Texture2D m_PaintTexture;
	private Texture m_TextureBeforePainting;
	private int m_WallpaperTypeIdBeforePainting;

	public event Action<Texture2D> OnPaintingDone = delegate { };

	/// <summary> The icon shown under the finger while a wallpaper is picked up. </summary>
	public Image brushIcon { get; set; }

	/// <summary> The material on the walls; its mainTexture is the wallpaper (null or the default material's = default wall). </summary>
	public Material wallMaterial { get { return m_WallMaterial; } }

	private bool isPainting { get { return null != m_PaintTexture; } }

	#region MonoBehaviour events

	private void OnEnable()
	{
		LeanTouch.OnFingerUp += HandleFingerUp;
	}

	private void OnDisable()
	{
		LeanTouch.OnFingerUp -= HandleFingerUp;
	}

	private void Update()
	{
		if (!isPainting || null == brushIcon || 0 == LeanTouch.Fingers.Count)
		{
			return;
		}

		brushIcon.transform.position = LeanTouch.Fingers[0].ScreenPosition;
	}

	#endregion

	#region Public methods

	/// <summary> Order as RoomMeshController hands them over: left, back, right. </summary>
	public void SetWallRenderers(MeshRenderer leftWall, MeshRenderer backWall, MeshRenderer rightWall)
	{
		m_WallRenderers = new MeshRenderer[] { leftWall, backWall, rightWall };
		ApplyWallMaterial();
	}

	public void ClearWallRenderers()
	{
		m_WallRenderers = new MeshRenderer[0];
	}

	public void SetWallpaperToDefaultMaterial()
	{
		m_WallMaterial = CreateWallMaterial(null);
		ApplyWallMaterial();
	}

	/// <summary> Puts the wallpaper texture (null = default wall) on the walls, ending any painting. </summary>
	public void Initialize(Texture wallTexture)
	{
		EndPainting();
		m_WallMaterial = CreateWallMaterial(wallTexture);
		ApplyWallMaterial();
	}

	public void StartPaintingWithTexture(Texture2D texture)
	{
		if (null == texture)
		{
			Debug.LogWarning("Missing painting texture.");
			return;
		}

		m_TextureBeforePainting = null == m_WallMaterial ? null : m_WallMaterial.mainTexture;
		m_WallpaperTypeIdBeforePainting = GetWallpaperTypeId();
		m_PaintTexture = texture;

		if (brushIcon)
		{
			DecoStaticData staticData = DecoStaticData.Get(DecoStaticData.GetPaintingTypeIdFromTextureName(texture.name));
			if (null != staticData)
			{
				brushIcon.sprite = Resources.Load<Sprite>(staticData.iconName);
			}
			brushIcon.gameObject.SetActive(true);
		}
	}

	/// <summary> Puts back the wallpaper the walls had when the last painting started. </summary>
	public void UndoPainting()
	{
		EndPainting();
		m_WallMaterial = CreateWallMaterial(m_TextureBeforePainting);
		ApplyWallMaterial();
	}

	/// <summary> The wallpaper type id the walls had when the last painting started; 0 = default wall. </summary>
	public int GetWallpaperTypeIdBeforePainting()
	{
		return m_WallpaperTypeIdBeforePainting;
	}

	/// <summary> The wallpaper type id on the walls now; 0 = default wall. </summary>
	public int GetWallpaperTypeId()
	{
		Texture texture = null == m_WallMaterial ? null : m_WallMaterial.mainTexture;
		if (null == texture || (null != m_DefaultWallMaterial && texture == m_DefaultWallMaterial.mainTexture))
		{
			return 0;
		}
		return DecoStaticData.GetPaintingTypeIdFromTextureName(texture.name);
	}

	#endregion

	#region Private methods

	private void HandleFingerUp(LeanFinger finger)
	{
		if (!isPainting || finger.IsOverGui)
		{
			return;
		}

		// Only a release over one of this room's walls paints.
		IRoomController room = GetComponent<IRoomController>();
		if (null == room || null == room.roomCamera)
		{
			return;
		}

		RaycastHit hit;
		Direction wallDirection;
		if (!room.RaycastWall(finger.GetRay(room.roomCamera), out hit, out wallDirection))
		{
			return;
		}

		Texture2D texture = m_PaintTexture;
		EndPainting();
		m_WallMaterial = CreateWallMaterial(texture);
		ApplyWallMaterial();

		OnPaintingDone(texture);
	}

	private void EndPainting()
	{
		m_PaintTexture = null;
		if (brushIcon)
		{
			brushIcon.gameObject.SetActive(false);
		}
	}

	private Material CreateWallMaterial(Texture texture)
	{
		Material material = null == m_DefaultWallMaterial ? new Material() : new Material(m_DefaultWallMaterial);
		if (null != texture)
		{
			material.mainTexture = texture;
		}
		return material;
	}

	private void ApplyWallMaterial()
	{
		if (null == m_WallMaterial)
		{
			return;
		}

		for (int i = 0; i < m_WallRenderers.Length; ++i)
		{
			if (m_WallRenderers[i])
			{
				m_WallRenderers[i].sharedMaterial = m_WallMaterial;
			}
		}
	}

	#endregion
}
