/*
 * Reads the held target's GuestBookGuestWidget, fills the name text by that widget's state and
 * shows the root, while StopHold hides the whole tooltip object.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Tooltip held on a guest book card: the guest's name once unlocked, else the floor that brings
/// the guest.
/// </summary>
public class GuestBookGuestTooltip : AbstractTooltip
{
	[SerializeField]
	private RectTransform m_RootTransform = null;

	[SerializeField]
	private TMP_Text m_NameText = null;

	protected override void ShowTooltip(GameObject target = null)
	{
		// Assert logs and returns false, so a null target or a target without the widget leaves
		// the tooltip unshown instead of throwing.
		if (!Grand.Util.Assert.IsNotNull(target, "Tooltip target is invalid.")) return;

		GuestBookGuestWidget guestWidget = target.GetComponent<GuestBookGuestWidget>();
		if (!Grand.Util.Assert.IsNotNull(guestWidget, "Guest widget is invalid.")) return;

		var guest = guestWidget.guestStaticData;
		if (null == guest || null == m_RootTransform || null == m_NameText) return;

		m_RootTransform.gameObject.SetActive(true);

		// Only the Locked state shows the unlock floor; every other state shows the name.
		if (GuestBookGuestWidget.State.Locked == guestWidget.state)
		{
			m_NameText.text = TextManager.Instance.GetText("guest_book-char_unlock_floor", guest.unlockFloor);
		}
		else
		{
			m_NameText.text = TextManager.Instance.GetText(guest.guestNameKey);
		}
	}

	public override void StopHold()
	{
		base.StopHold();
		// Runs after the base handling and hides this whole object, not just the root.
		gameObject.SetActive(false);
	}
}
