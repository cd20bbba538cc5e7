/*
 * Shows one popup at a time on a shared overlay and tears it down again. ShowPopup instantiates
 * the panel under this object, copies the panel's size and scale, and sets up the dark background,
 * close button and modal gesture blocking; showing a second popup first dismisses the first.
 * DismissPopup destroys the popup, hides the overlay, re-enables hotel gestures, and raises
 * OnPopupDismiss and a tutorial event. The overlay deactivates itself in Start and each ShowPopup
 * reactivates it.
 */
using UnityEngine;
using UnityEngine.UI;
using FensaLor.OpsekiLib;
using System;

public class PopUpController : MonoBehaviour
{
    public static PopUpController Instance;

    public GameObject closeBtn;

    public event Action OnPopupDismiss = () => { };

    public bool PopupIsActive
    {
        get { return activePopup != null; }
    }

    private GameObject activePopup;    

    [SerializeField]
    private GameObject closeButtonOverride;
    [SerializeField]
    private GameObject backgroundHitArea;
    public Color darkenedBackgroundColor;

    [StaticClean]
    public static void StaticClean()
    {
        Instance = null;
    }

    void Start()
    {
        // Instance becomes available only once Start has run, and the overlay then stays hidden
        // until a popup is shown.
        Instance = this;
        gameObject.SetActive(false);
    }

    public GameObject ActivePopup
    {
        get { return activePopup; }
    }

    /// <summary>
    /// Resolves to the five-argument overload: darkened, generic close button, no room-fade
    /// override, modal, the same as the one-argument ShowPopup.
    /// </summary>
    public GameObject ShowPopupDark(GameObject panel)
    {
        return ShowPopup(panel, true, true);
    }

    /// <summary>
    /// Returns window root object.
    /// </summary>
    public GameObject ShowPopup(GameObject panel)
    {        
        return ShowPopup(panel, true, true, false, true);
    }

    /// <summary>
    /// Returns window's root component, with a default close button.
    /// </summary>
    public T ShowPopup<T>(GameObject prefab, bool darkenBg = true, bool withGenericCloseBtn = true, bool isModal = true) where T:MonoBehaviour
    {
        // ignoreRoomFade is fixed to false here, and T is looked up on the popup's root object
        // only.
        var goPopup = ShowPopup(prefab, darkenBg, withGenericCloseBtn, false, isModal);

        if(null == goPopup)
            return (T)null;

        T popup = goPopup.GetComponent<T>();

        return popup;
    }

    public void SetBackgroundEnabled(bool value, bool ignoreRoomFade = false)
    {
        // Needs an Image on this object. While a room fade is active and not ignored, the
        // background is enabled but fully transparent; disabling leaves its colour unchanged.
        Image image = GetComponent<Image>();
        image.enabled = value;

        if (value)
        {
            if (null != HotelTouchManager.Instance && HotelTouchManager.Instance.IsRoomFadeActive() && !ignoreRoomFade)
                image.color = Color.clear;
            else
                image.color = darkenedBackgroundColor;
        }
    }
	
	/// <summary>
	/// Shows a specific panel in a popup
	/// </summary>
	/// <param name="panel">The panel to show</param>
	/// <param name="darkenBg">Whether or not to darken the bg behind the panel</param>
	/// <param name="withGenericCloseBtn">Whether or not to automaticaly generate a close button</param>
    /// <param name="ignoreRoomFade">Whether or not the popup should show even though the camera AT is transitioning</param>
	public GameObject ShowPopup(GameObject panel, bool darkenBg, bool withGenericCloseBtn = true, bool ignoreRoomFade = false, bool isModal = true)
	{
        if (activePopup != null)
        {
            // Dismisses the previous popup with sound, OnPopupDismiss and the tutorial event
            // before the new one appears; this also clears any close button override.
            DismissPopup();
        }

        gameObject.SetActive(true);             
        SetBackgroundEnabled(darkenBg, ignoreRoomFade);
		
        activePopup = Instantiate(panel) as GameObject;
		// SetParent keeps world position by default, so the next lines move the popup to its
		// anchor point and copy scale and sizeDelta from the prefab.
		activePopup.transform.SetParent (transform);

        RectTransform activeRectTr = activePopup.GetComponent<RectTransform>();
        activeRectTr.anchoredPosition = Vector2.zero;
        activeRectTr.localScale = panel.transform.localScale;
        activeRectTr.sizeDelta = panel.GetComponent<RectTransform>().sizeDelta;

        ShowCloseButton(withGenericCloseBtn);
        // Modal popups block hotel gestures and activate the background hit area, while non-modal
        // ones leave gestures enabled.
        HotelTouchManager.Instance.ignoreGestures = isModal;

        if (null != backgroundHitArea)
        {
            backgroundHitArea.SetActive(isModal);
        }

        return activePopup;
	}

	/// <summary>
	/// Shows or hides the close button
	/// </summary>
	/// <param name="show">If set to <c>true</c> show.</param>
	public void ShowCloseButton(bool show)
	{
		if(show)
		{
			closeBtn.SetActive(true);
			// Moved last so it draws above the popup just added as a sibling.
			closeBtn.transform.SetAsLastSibling();
		}
		else
		{
			closeBtn.SetActive(false);
		}
	}

    /// <summary>
	/// Called via button
	/// </summary>
	public void DismissPopup()
    {
        DismissPopup(true);
    }

    public void DismissPopup(bool playsound)
    {
        if (activePopup == null)
            return;

        // Cleared on every dismissal, so an override applies only to the popup it was set for and
        // must be set after ShowPopup.
        closeButtonOverride = null;

        Destroy(activePopup);
        activePopup = null;
        // The overlay is hidden before OnPopupDismiss runs; a handler that opens a new popup
        // reactivates it.
        gameObject.SetActive(false);
        if (OnPopupDismiss != null)
            OnPopupDismiss.Invoke();
        HotelTouchManager.Instance.ignoreGestures = false;

		if (playsound) {
			SoundManager.DispatchSoundEvent(SoundManager.SoundEvent.POPUP_CLOSED);
		}

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.POPUP_DISMISSED);        
    }

    public void OnClickOutsidePopup()
    {
        // A tap outside dismisses without sound only when the generic close button or a set
        // override is active; otherwise the tap is ignored.
        if (closeBtn.activeSelf)
        {
            DismissPopup(false);
        }
        else
        { 
            if (null != closeButtonOverride && closeButtonOverride.activeSelf)
            {
                DismissPopup(false);
            }        
        }
    }

    public void SetCloseButtonOverride(GameObject overrideButton)
    {
        // Null is ignored, so only DismissPopup clears an override.
        if (overrideButton != null)
        {
            closeButtonOverride = overrideButton;
        }
    }
}
