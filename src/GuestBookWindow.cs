/*
 * Shows a guest's photo progress in the guest book popup. Initialize subscribes to the list view's
 * OnViewGuest and passes it the guests. Each view destroys the widgets of the last one and builds
 * one widget per photo level under m_PhotoContent, tracked in m_PhotoWidgets.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The guest book popup: the list of guests and, for the guest viewed, a photo progress widget per
/// photo level (completed, in progress or locked).
/// </summary>
public class GuestBookWindow : MonoBehaviour
{
	[SerializeField]
	private GuestBookListView m_ListView = null;

	[SerializeField]
	private RectTransform m_PhotoContent = null;

	[SerializeField]
	private GuestBookPhotoProgressWidget m_PhotoWidgetPrefab = null;

	[SerializeField]
	private GuestBookDecoTooltip m_DecoTooltip = null;

	private List<GuestBookPhotoProgressWidget> m_PhotoWidgets = new List<GuestBookPhotoProgressWidget>();

	private void OnDestroy()
	{
		if (m_ListView)
		{
			m_ListView.OnViewGuest -= HandleListView_OnViewGuest;
		}
	}

	public void Initialize(List<GuestStaticData> guests)
	{
		if (!Grand.Util.Assert.IsNotNull(m_ListView, "List view not setup."))
		{
			return;
		}

		// Removing before adding keeps repeated Initialize calls from subscribing twice, which
		// would build every photo twice.
		m_ListView.OnViewGuest -= HandleListView_OnViewGuest;
		m_ListView.OnViewGuest += HandleListView_OnViewGuest;
		m_ListView.Initialize(guests);
	}

	private void HandleListView_OnViewGuest(GuestStaticData guest)
	{
		// Clearing comes first, so a null or locked guest leaves the photo area empty.
		ClearPhotos();

		// Locked guests have no photos to show.
		if (null == guest || null == m_PhotoContent || null == m_PhotoWidgetPrefab || !GuestData.IsGuestUnlocked(guest.guestId))
		{
			return;
		}

		var guestData = GuestData.Get(guest.guestId);
		for (int level = 1; level <= guest.MaxLevel; ++level)
		{
			var levelData = guest.GetLevelData(level);
			if (null == levelData)
			{
				continue;
			}

			// A completed chapter wins; otherwise only the level after guestData.level is
			// InProgress. With guestData.level 2, an uncompleted level 3 is InProgress and level 4
			// stays Locked.
			var state = GuestBookPhotoProgressWidget.State.Locked;
			if (guestData.HasCompletedChapter(level))
			{
				state = GuestBookPhotoProgressWidget.State.Completed;
			}
			else if (guestData.level + 1 == level)
			{
				state = GuestBookPhotoProgressWidget.State.InProgress;
			}

			var widget = Instantiate(m_PhotoWidgetPrefab);
			// Passing false keeps the prefab's local layout rather than its world position.
			widget.transform.SetParent(m_PhotoContent, false);
			widget.gameObject.SetActive(true);
			widget.Initialize(levelData, state, m_DecoTooltip);
			m_PhotoWidgets.Add(widget);
		}
	}

	private void ClearPhotos()
	{
		foreach (var widget in m_PhotoWidgets)
		{
			Destroy(widget.gameObject);
		}
		m_PhotoWidgets.Clear();
	}
}
