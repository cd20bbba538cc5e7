/*
 * Drives the guest book badges: one for new guests, a count of stored photo fragments across all
 * guests, and one for when any guest has enough fragments for their next photo. Guest unlock and
 * fragment events only set a dirty flag, and Update refreshes at most once per frame. Opening the
 * guest book popup subscribes to its dismissal, which clears the new flag on the guests from the
 * last refresh, saves, and refreshes the badges.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using System.Collections.Generic;

public class GuestBookButtonManager : MonoBehaviour
{
    [SerializeField]
    private TMP_Text m_BadgeFragmentText;

    [SerializeField]
    private GameObject m_BadgePhoto;

    [SerializeField]
    private GameObject m_BadgeNewGuest;

    /// <summary>
    /// Set by guest events and consumed by Update.
    /// </summary>
    private bool m_NeedRefresh;

    private List<GuestStaticData> m_GuestStaticList = new List<GuestStaticData>();

    /// <summary>
    /// Reused buffer that also keeps the guests from the last Refresh for the dismiss handler.
    /// </summary>
    private List<GuestData> m_GuestList = new List<GuestData>();

	private void OnDestroy()
	{
        GuestData.OnNewGuestUnlocked -= HandleGuestData_OnNewUpdate;
        GuestData.OnNewGuestFragment -= HandleGuestData_OnNewUpdate;
	}

	public void Initialize()
	{
        GuestData.OnNewGuestUnlocked -= HandleGuestData_OnNewUpdate;
        GuestData.OnNewGuestUnlocked += HandleGuestData_OnNewUpdate;
        GuestData.OnNewGuestFragment += HandleGuestData_OnNewUpdate;

        Refresh();
	}

    private void Refresh()
    {
        GuestData.GetAllNonAlloc(m_GuestList);
        
        var guestCount = m_GuestList.Count;
        var newGuestCount = 0;
        var fragmentCount = 0;
        var photoCount = 0;
        for (int i = 0; guestCount > i; ++i)
        {
            var guest = m_GuestList[i];
            if (guest.isNew)
            {
                ++newGuestCount;
            }

            // Only positive counts are summed, e.g. 3, 0 and 2 fragments give a badge of 5.
            if (0 < guest.fragmentInventoryCount)
            {
                fragmentCount += guest.fragmentInventoryCount;
            }

            if (guest.IsEnoughFragmentsToCompleteNextPhoto())
            {
                ++photoCount;
            }
        }

        m_BadgeNewGuest.SetActive(0 < newGuestCount);

        var hasFragments = 0 < fragmentCount;
        // The fragment badge is the text's parent, so hiding it hides the number too.
        m_BadgeFragmentText.transform.parent.gameObject.SetActive(hasFragments);
        if (hasFragments)
        {
            m_BadgeFragmentText.text = fragmentCount.ToString();
        }

        m_BadgePhoto.SetActive(0 < photoCount);
    }

    private void HandleGuestData_OnNewUpdate(GuestData obj)
    {
        // Deferred to Update so that several events in one frame cause a single refresh.
        m_NeedRefresh = true;
    }

	private void Update()
	{
	    if (m_NeedRefresh)
	    {
	        Refresh();
	        m_NeedRefresh = false;
	    }
	}

    public void ShowPopup(GameObject inventoryPanel)
    {
        GameObject guestbookInstance = PopUpController.Instance.ShowPopup(inventoryPanel);
        
        GuestBookWindow guestbookPanel = guestbookInstance.GetComponent<GuestBookWindow>();

        // Without a GuestBookWindow, no list is loaded and no dismiss handler is added, so the new
        // flags stay set.
        if (guestbookPanel)
        {
            GuestStaticData.GetAllSortedByRarityThenUnlockFloor(out m_GuestStaticList);
            guestbookPanel.Initialize(m_GuestStaticList);
            
            PopUpController.Instance.OnPopupDismiss -= HandlePopUpController_OnPopupDismiss;
            PopUpController.Instance.OnPopupDismiss += HandlePopUpController_OnPopupDismiss;
        }
    }

    private void HandlePopUpController_OnPopupDismiss()
    {
        // Walks the guests collected by the last Refresh from the end down to index 0.
        for (int i = m_GuestList.Count; 0 < i; )
        {
            --i;
            var guest = m_GuestList[i];
            guest.isNew = false;
        }

        GuestData.Save();

        // Unsubscribes itself, so later popups don't trigger it.
        PopUpController.Instance.OnPopupDismiss -= HandlePopUpController_OnPopupDismiss;
        Refresh();
    }
}
