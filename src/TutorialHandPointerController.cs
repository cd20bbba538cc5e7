using UnityEngine;

/// <summary>
/// The tutorial's hand pointer for world objects. It lives on ResourceIconsManager's icon canvas,
/// which keeps it over its target's position (plus the offset, in world units) every frame.
/// </summary>
public class TutorialHandPointerController : MonoBehaviour, IconCanvasElement
{
	[SerializeField]
	private float m_ScaleMultiplier = 1f;

	/// <summary>
	/// Seconds the hide animation plays before the pointer is switched off.
	/// </summary>
	[SerializeField]
	private float m_HideDuration = 0.25f;

	private ResourceIconsManager m_IconsManager;
	private Transform m_Target;
	private Vector3 m_Offset;
	private Vector3 m_LastAnchorPosition;

	public void Initialize(ResourceIconsManager iconsManager)
	{
		if (null == iconsManager || iconsManager == m_IconsManager)
		{
			return;
		}
		m_IconsManager = iconsManager;
		iconsManager.AddElement(this);
		gameObject.SetActive(false);
	}

	public void Show(Transform target, Vector2 offset)
	{
		CancelInvoke("HideNow");
		m_Target = target;
		m_Offset = offset;
		gameObject.SetActive(true);
		Animator animator = GetComponent<Animator>();
		if (animator)
		{
			animator.SetTrigger("show");
		}
	}

	public void Hide(bool instant)
	{
		m_Target = null;
		if (!gameObject.activeSelf)
		{
			return;
		}
		Animator animator = GetComponent<Animator>();
		if (instant || null == animator)
		{
			HideNow();
			return;
		}
		animator.SetTrigger("hide");
		Invoke("HideNow", m_HideDuration);
	}

	private void HideNow()
	{
		gameObject.SetActive(false);
	}

	public Vector3 GetAnchorPosition()
	{
		// Once the target is gone the pointer stays where it was while it fades out.
		if (null != m_Target)
		{
			m_LastAnchorPosition = m_Target.position + m_Offset;
		}
		return m_LastAnchorPosition;
	}

	public Transform GetTransform()
	{
		return transform;
	}

	public float GetScaleMultiplier()
	{
		return m_ScaleMultiplier;
	}
}
