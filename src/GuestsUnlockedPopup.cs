/*
 * Fills a container with a widget for each guest at the current hotel level, all set to the
 * unlocked and visited state. When the sequence starts, each active widget sends a fragment that
 * flies to the HUD guest book button, and every arrival callback bumps that button's scale. Close
 * raises OnClose at most once because the event is cleared when it fires.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;

public class GuestsUnlockedPopup : MonoBehaviour
{
    public event System.Action OnClose = delegate { };

    // Inspector
    [SerializeField]
    private Image m_BannerImage = null;
    [SerializeField]
    private Image m_BackRayImage = null;
    [SerializeField]
    private Transform m_GuestWidgetsTransform = null;

    // Privates
    int m_TweenCounter = 0;

    HotelTouchManager m_HotelTouchManager;
    bool m_IsPlaying = false;

    #region Public methods
    /// <summary>
    /// Stores the touch manager, which StartAnimationSequence needs in order to run, and creates
    /// the guest widgets. Call this before starting the sequence.
    /// </summary>
    public void Initialize(Transform wishingWellCameraTarget, HotelTouchManager hotelTouchManager)
    {
        m_HotelTouchManager = hotelTouchManager;

        PopulateGuestWidgets();
    }
    
    #endregion

    
    #region Private methods
    private void PopulateGuestWidgets()
    {
        int currentLevel = ProgressionModel.Instance.currentHotelLevel;

        List<GuestStaticData> guests = new List<GuestStaticData>();
        // Fills the list that is passed in with the guests for the current level, so the list has
        // to be allocated first.
        GuestStaticData.GetAllNonAlloc(guests, currentLevel);

        GuestBookGuestWidget prefab = Resources.Load<GuestBookGuestWidget>(typeof(GuestBookGuestWidget).Name);
        if (null == prefab)
        {
            Debug.LogWarning("Missing prefab.");
            return;
        }

        foreach (GuestStaticData guest in guests)
        {
            GuestBookGuestWidget widget = GameObject.Instantiate(prefab);
            // Passing false keeps the prefab's local position, rotation and scale under the
            // container instead of keeping its world placement.
            widget.transform.SetParent(m_GuestWidgetsTransform, false);	
            widget.Initialize(guest, null);
            widget.state = GuestBookGuestWidget.State.Unlocked_Visited;
        }
    }
    #endregion

    #region Private mothods
    /// <summary>
    /// Closes at once if Initialize supplied no touch manager. m_IsPlaying is never reset, so each
    /// instance plays the sequence at most once and any later call returns.
    /// </summary>
    public void StartAnimationSequence()
    {
        if(null == m_HotelTouchManager)
        {
            Close();
            return;
        }

        if(m_IsPlaying)
        {
            return;
        }
        m_IsPlaying = true;
        m_BannerImage.gameObject.SetActive(false);
        m_BackRayImage.gameObject.SetActive(false);

        // This is called directly, so the fly effects start right away instead of waiting for a
        // camera pan.
        HandleHotelTouchManager_OnAutoPanCameraCompleted();
    }

    private void HandleHotelTouchManager_OnAutoPanCameraCompleted()
    {
        if(null == HUDElementsVisibilityManager.Instance)
        {
            Close();
            return;
        }

        GuestBookGuestWidget[] children = GetComponentsInChildren<GuestBookGuestWidget>();
        for (int i = 0, count = children.Length; count > i; ++i)
        {
            if (children[i].gameObject.activeSelf == true)
            {
                RewardCollectionEffect.Instance.AnimateFragmentFliesToGuestBook(children[i].gameObject,0.5f,children[i].transform.position,HUDElementsVisibilityManager.Instance.guestBookButton.transform, BumpGuestBookButton);
            }
        }

        // Close runs as soon as the effects have been started, not after they finish, so OnClose
        // listeners run while the fragments are still flying.
        Close();
    }

    private void HandleTweenComplete(GuestBookGuestWidget widget)
    {
        m_TweenCounter--;
        DOTween.To(() => widget.GetComponent<CanvasGroup>().alpha, x => widget.GetComponent<CanvasGroup>().alpha = x, 0.0f, 0.25f).SetEase(Ease.OutCubic);

        if (m_TweenCounter == 0)
        {
            Invoke("Close", 0.25f);
        }
    }

    void BumpGuestBookButton(int amount)
    {
        Transform target = HUDElementsVisibilityManager.Instance.guestBookButton.transform;
        // Finishing any running tween on the button first means initialScale is its resting scale
        // and not a value caught in the middle of a bounce.
        DOTween.Complete(target);
        Vector3 initialScale = target.localScale;
        target.localScale = Vector3.zero;
        // The button grows from zero back to its resting scale with an elastic ease, starting 0.05
        // seconds into the tween.
        target.DOScale(initialScale, 0.5f).SetEase(Ease.OutElastic, 1f).Goto(0.05f, true);
    }

    public void Close()
    {
       

        // The handler is copied and the event nulled before invoking, so handlers fire only once
        // even if Close is called again during or after the callback.
        System.Action OnCloseRef = OnClose;

        OnClose = null;
        if (OnCloseRef != null)
        {
            OnCloseRef();
        }
    }
    #endregion

}
