using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One deco a guest photo unlocks: its icon, drawn with the unknown material until the photo is
/// completed, and a lock while the photo is locked. Holding it shows the guest book deco tooltip.
/// </summary>
public class GuestBookDecoWidget : DecoWidget
{
	[SerializeField]
	private Image m_ItemIcon = null;

	[SerializeField]
	private GameObject m_Lock = null;

	[SerializeField]
	private Material m_UnknownMaterial = null;

	public void Initialize(DecoStaticData staticData, GuestBookDecoTooltip tooltip)
	{
		this.staticData = staticData;

		var tooltipTrigger = GetComponent<TooltipTrigger>();
		if (tooltipTrigger)
		{
			tooltipTrigger.productInfoPopupManager = tooltip;
		}

		Refresh();
	}

	public override void Refresh()
	{
		if (m_ItemIcon)
		{
			m_ItemIcon.sprite = Resources.Load<Sprite>(staticData.iconName);
			m_ItemIcon.material = IsUnlocked ? null : m_UnknownMaterial;
		}

		if (m_Lock)
		{
			m_Lock.SetActive(State.Locked == state);
		}
	}
}
