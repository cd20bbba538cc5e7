/*
 * Shows one guest as a tile in a guest book grid, with portrait, rarity frame and background,
 * style icon, lock overlay, badges and a blink effect. Initialize stores the static data and
 * tooltip, and fetches the player's GuestData only when the guest is unlocked, then loads the
 * sprites by resource name. Setting state calls Refresh, which picks the overlays, badges and
 * effects for that state. Initialize has to run before state is set, because RefreshBadge,
 * RefreshNew and ToggleLock read the data it stores. Select raises OnSelected only for a visited
 * guest.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GuestBookGuestWidget : MonoBehaviour
{
    /// <summary>
    /// Refresh handles the first three values and sends Max, or any other value, to its default
    /// branch, so they are drawn like Locked.
    /// </summary>
    public enum State
    {
        Locked = 0,
        Unlocked_Not_Visited = 1,
        Unlocked_Visited = 2,
        Max = 3,
    }

    /// <summary>
    /// Select event handler.
    /// </summary>
    public event Action<GuestBookGuestWidget> OnSelected = (a) => { };

    #region Serialize Fields

    [SerializeField]
    private Image m_FrameImage = null;

    [SerializeField]
    private Image m_BgImage = null;

    [SerializeField]
    private Image m_GuestImage = null;

    [SerializeField]
    private GameObject m_BadgePhoto = null;

    [SerializeField]
    private TMPro.TMP_Text m_BadgeFragmentCountText = null;

    [SerializeField]
    private Sprite m_UnknownSprite = null;

    [SerializeField]
    private Material m_UnknownMaterial = null;

    [SerializeField]
    private Image m_LockedImage = null;

    [SerializeField]
    private TMPro.TMP_Text m_LockedText = null;

    [SerializeField]
    private Image m_TelegramImage = null;

    [SerializeField]
    private ParticleSystem m_FxBlink = null;

    [SerializeField]
    private Image m_FadeImage = null;

    [SerializeField]
    private Image m_StyleImage = null;

    [SerializeField]
    private GameObject m_BadgeNew = null;

    #endregion

    /// <summary>
    /// Changed only through the state property, so each change is followed by a Refresh.
    /// </summary>
    private State m_State = State.Locked;

    private Sprite m_FrameSprite = null;

    /// <summary>
    /// Stays null unless the guest was unlocked when Initialize ran. Badge and "new" refreshes
    /// treat null as nothing to show.
    /// </summary>
    private GuestData m_GuestData = null;

    /// <summary>
    /// Widget state.
    /// </summary>
    public State state
    {
        get => m_State;
        set
        {
            m_State = value;

            // Every assignment redraws, even when the value is unchanged.
            Refresh();
        }
    }

    /// <summary>
    /// Guest book guest tooltip.
    /// </summary>
    public GuestBookGuestTooltip tooltip
    {
        get;
        private set;
    }

    /// <summary>
    /// Guest static data.
    /// </summary>
    public GuestStaticData guestStaticData
    {
        get;
        private set;
    }

    private void InitializeTooltip()
    {
        // Passes the tooltip given to Initialize to a TooltipTrigger on the same GameObject.
        // Without that component this does nothing.
        var tooltipTrigger = GetComponent<TooltipTrigger>();
        if(tooltipTrigger)
        {
            tooltipTrigger.productInfoPopupManager = tooltip;
        }
    }

    private void InitializeGuestImage()
    {
        if (null == m_GuestImage || null == guestStaticData)
        {
            return;
        }

        // Resources.Load returns null when no sprite exists at that path, which leaves the image
        // without a sprite.
        var guestSprite = Resources.Load<Sprite>(guestStaticData.portraitImageName);
        m_GuestImage.sprite = guestSprite;
    }

    private void InitializeFrame()
    {
        if (null == guestStaticData || null == m_FrameImage)
        {
            return;
        }

        // The rarity id is first mapped to a rarity type, and that type then gives the frame
        // resource name. InitializeBackground follows the same two steps.
        var rarity = GuestStaticData.GetRarityTypeByRarityId(guestStaticData.rarity);
        var frameImageName = GuestStaticData.GetFrameImageNameByRarityType(rarity);
        var frameSprite = Resources.Load<Sprite>(frameImageName);

        m_FrameImage.sprite = frameSprite;
    }

    private void InitializeBackground()
    {
        if (null == guestStaticData || null == m_BgImage)
        {
            return;
        }

        var rarity = GuestStaticData.GetRarityTypeByRarityId(guestStaticData.rarity);
        var bgImageName = GuestStaticData.GetBackgroundImageNameByRarityType(rarity);
        var bgSprite = Resources.Load<Sprite>(bgImageName);

        m_BgImage.sprite = bgSprite;
    }

    private void InitializeStyle()
    {
        // Unlike the other helpers this has no null checks, so it relies on Initialize having set
        // guestStaticData and on m_StyleImage being assigned.
        var styleDef = DecoStaticData.GetStyleDefinition(guestStaticData.styleId);
        m_StyleImage.sprite = Resources.Load<Sprite>(styleDef.portraitImageName);
    }

    /// <summary>
    /// Initialize the guest book widget.
    /// </summary>
    /// <param name="guestStaticData">Guest static data.</param>
    /// <param name="tooltip">Guest book guest tooltip.</param>
    public void Initialize(GuestStaticData guestStaticData, GuestBookGuestTooltip tooltip)
    {
        // Only a null guestStaticData stops initialization. The asserts that follow report missing
        // references but let execution continue.
        if (!Grand.Util.Assert.IsNotNull(guestStaticData, "Invalid guest static data."))
        {
            return;
        }
        Grand.Util.Assert.IsNotNull(m_StyleImage, "Style image is not setup.");
        Grand.Util.Assert.IsNotNull(m_BgImage, "BG image is not setup.");
        Grand.Util.Assert.IsNotNull(m_BadgePhoto, "Badge photo is not setup.");
        Grand.Util.Assert.IsNotNull(m_BadgeFragmentCountText , "Fragment count badege text is not setup.");
        Grand.Util.Assert.IsNotNull(m_LockedImage, "Locked image is not setup.");
        Grand.Util.Assert.IsNotNull(m_TelegramImage, "Telegram image is not setup.");
        Grand.Util.Assert.IsNotNull(m_FxBlink, "Fx blink is not setup.");
        Grand.Util.Assert.IsNotNull(m_FadeImage, "Fade image is not setup.");
        Grand.Util.Assert.IsNotNull(m_BadgeNew, "Badge new is not setup.");

        this.tooltip = tooltip;
        this.guestStaticData = guestStaticData;

        var guestId = guestStaticData.guestId;
        // For a locked guest no GuestData is fetched here.
        if (GuestData.IsGuestUnlocked(guestId))
        {
            m_GuestData = GuestData.Get(guestId);
        }

        // No Refresh happens here. State-dependent visuals update only when the state property is
        // assigned.
        InitializeTooltip();        
        InitializeGuestImage();
        InitializeFrame();
        InitializeBackground();
        InitializeStyle();
    }

    /// <summary>
    /// Toggle photo badge visibility.
    /// </summary>
    /// <param name="value">True if enough pieces to show the photo badge.</param>
    public void ShowPhotoBadge(bool value)
    {
        if (null == m_BadgePhoto)
        {
            return;
        }

        m_BadgePhoto.SetActive(value);
    }

    /// <summary>
    /// Toggle count badge visibility.
    /// </summary>
    /// <param name="count">Fragment count.</param>
    public void ShowCounterBadge(int count)
    {
        if (null == m_BadgeFragmentCountText)
        {
            return;
        }

        // Only positive counts show. For example, 3 shows the text "3", while 0 or a negative
        // count hides the badge.
        var visible = 0 < count;
        // Hides the text's parent object, so the badge background disappears along with the
        // number.
        m_BadgeFragmentCountText.transform.parent.gameObject.SetActive(visible);

        if (visible)
        {
            m_BadgeFragmentCountText.text = count.ToString();
        }
    }

    private void RefreshBadge()
    {
        // guest static data or guest data is invalid
        if(null == guestStaticData || null == m_GuestData)
        {
            // invalid
            ShowPhotoBadge(false);
            ShowCounterBadge(0);

            return;
        }

        // check if the photo badge can be shown
        var shownPhoto = m_GuestData.IsEnoughFragmentsToCompleteNextPhoto();
        ShowPhotoBadge(shownPhoto);

        // check if a fragment count badge can be shown
        var count = 0;
        {
            count = m_GuestData.fragmentInventoryCount;
        }

        ShowCounterBadge(count);
    }

    private void ToggleLock(bool isShow)
    {
        if (null == guestStaticData || null == m_LockedImage || null == m_LockedText)
        {
            return;
        }

        m_LockedImage.gameObject.SetActive(isShow);

        if (isShow && null != guestStaticData)
        {
            // Fills the localized unlock message with the guest's unlock floor.
            m_LockedText.SetText(TextManager.Instance.GetText("guest_book-char_unlock_floor", guestStaticData.unlockFloor));
        }
    }

    private void ToggleStyle(bool isShow)
    {
        if (null == m_StyleImage)
        {
            return;
        }

        var isStylesUnlocked = ProgressionModel.Instance.IsStylesUnlocked();
        // The style icon's parent shows only when styles are unlocked in progression and the
        // caller asks to show it.
        m_StyleImage.transform.parent.gameObject.SetActive(isStylesUnlocked && isShow);
    }

    /// <summary>
    /// Toggle blink visibility.
    /// </summary>
    /// <param name="isShow">True if blink visible.</param>
    public void ToggleBlink(bool isShow)
    {
        if(null == m_FxBlink)
        {
            return;
        }

        if(isShow)
        {
            // The particle system plays only in the Unlocked_Visited state.
            m_FxBlink.Play();
        }
        else
        {
            m_FxBlink.Stop();
        }
    }

    private void RefreshNew()
    {
        if(null == m_BadgeNew)
        {
            return;
        }

        // With no player data the "new" badge is forced off.
        if(null == m_GuestData)
        {
            m_BadgeNew.gameObject.SetActive(false);
            return;
        }

        m_BadgeNew.gameObject.SetActive(m_GuestData.isNew);
    }

    /// <summary>
    /// Refresh the widget.
    /// </summary>
    public void Refresh()
    {
        // invalid state
        if (null == m_GuestImage
            || null == m_TelegramImage
            || null == m_FadeImage
            || null == m_BadgeNew)
        {
            return;
        }

        switch(m_State)
        {
            // unlocked but not visited
            case State.Unlocked_Not_Visited:
                {
                    // Not visited: the portrait uses the unknown material, the telegram icon
                    // shows, and the fragment badges are cleared.
                    m_GuestImage.material = m_UnknownMaterial;

                    ToggleLock(false);
                    m_TelegramImage.gameObject.SetActive(true);
                    ToggleBlink(false);
                    m_FadeImage.gameObject.SetActive(false);
                    ShowPhotoBadge(false);
                    ShowCounterBadge(0);
                    ToggleStyle(false);
                    RefreshNew();

                    break;
                }
            // unlocked and visited
            case State.Unlocked_Visited:
                {
                    // A null material restores the image's default, so the portrait draws
                    // normally. This is the only state that shows blink, badges and style.
                    m_GuestImage.material = null;

                    ToggleLock(false);
                    m_TelegramImage.gameObject.SetActive(false);
                    ToggleBlink(true);
                    RefreshBadge();
                    m_FadeImage.gameObject.SetActive(false);
                    ToggleStyle(true);
                    RefreshNew();

                    break;
                }
            // locked
            case State.Locked:
            default:
                {
                    // Locked and unlisted values show the fade overlay and lock text. The "new"
                    // badge is switched off directly rather than through RefreshNew, so it stays
                    // hidden even when the data marks the guest as new.
                    m_GuestImage.material = m_UnknownMaterial;

                    ToggleLock(true);
                    m_TelegramImage.gameObject.SetActive(false);
                    ToggleBlink(false);
                    m_FadeImage.gameObject.SetActive(true);
                    ShowPhotoBadge(false);
                    ShowCounterBadge(0);
                    ToggleStyle(false);
                    m_BadgeNew.gameObject.SetActive(false);

                    break;
                }
        }
    }

    /// <summary>
    /// Select widget.
    /// </summary>
    public void Select()
    {
        // Taps on locked or unvisited guests raise no event.
        if(state == State.Unlocked_Visited)
        {
            OnSelected(this);
        }
    }
}
