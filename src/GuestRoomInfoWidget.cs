/*
 * Shows a guest room's info card: its name and rank, a star rating, a preview of stars gained by a
 * decoration, and the current guest's details. Initialize caches the room and guest and then
 * refreshes. Refresh rebuilds the top panel and the guest panel from static and saved data. Star
 * changes can be set at once with SetStarRating, or animated: SetLerpTarget stores the target,
 * AnimateBounce sets m_LerpValue, and Update eases the stars toward the target. When a whole star
 * is newly passed, the rank label changes and can spawn a rating-up effect.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using TransformExtensions;

public class GuestRoomInfoWidget : MonoBehaviour
{
    [SerializeField] private RectTransform m_BouncingRect;

    [Header("Top Panel")]
    [SerializeField] private RectTransform m_TopRectTransform;
    [SerializeField] private LayoutElement m_TopLayoutElement;
    [SerializeField] private RectTransform m_StarGroupTransform;
    [SerializeField] private RectTransform m_StyleGroupTransform;

    [SerializeField] private UnityEngine.UI.Image[] m_StarImages = new UnityEngine.UI.Image[5];
    [SerializeField] private UnityEngine.UI.Image[] m_DiffStarImages = new UnityEngine.UI.Image[5];

    [SerializeField] private TMP_Text   m_RoomText;
    [SerializeField] private Sprite     m_FillStar;
    [SerializeField] private Sprite     m_FullStar;
    [SerializeField] private Image      m_StandardBgImage;
    [SerializeField] private TMP_Text   m_StandardText;
    [SerializeField] private Color      m_StandardTextEmptyColor;
    [SerializeField] private Color      m_StandardTextFillColor;
    [SerializeField] private Animator   m_DiffStarAnimator;

    [Header("Guest Panel")]
    [SerializeField] private RectTransform              m_GuestRectTransform;
    [SerializeField] private StyleProgressBar[]         m_StyleProgressBar;
    [SerializeField] private UnityEngine.UI.Image       m_BigStyleImage;
    [SerializeField] private UnityEngine.UI.Image       m_GuestFrameImage;
    [SerializeField] private UnityEngine.UI.Image       m_GuestIconImage;
    [SerializeField] private UnityEngine.Sprite[]       m_BigStyleImages;
    [SerializeField] private UnityEngine.UI.Image       m_StyleUpIndicator;
    [SerializeField] private TMP_Text                   m_GuestStarReqText;
    [SerializeField] private TMP_Text                   m_CheckoutTimeText;
    [SerializeField] private TMP_Text                   m_ContractValueText;

    [Header("Bottom Panel")]
    [SerializeField] private LayoutElement      m_BottomLayoutElement;
    [SerializeField] private Button             m_AcceptGuestButton;
    [SerializeField] private RectTransform      m_ExpandButtonArrow;
    [SerializeField] private UnityEngine.UI.Image   m_TelegramImage;
    [SerializeField] private UnityEngine.UI.Image m_Tab;

    [Header("Flags")]
    [SerializeField] private bool   m_HasStyle;
    [SerializeField] private bool   m_HasGuest;
    [SerializeField] private bool   m_Expanded;

    public RectTransform bouncingTransform { get { return m_BouncingRect; } }

    private int     m_RoomId;
    private int     m_GuestId;

    /// <summary>
    /// True while Update is moving the shown stars from m_CurrentScoreInfo toward
    /// m_TargetScoreInfo. Only AnimateBounce sets it; SetStarRating(RoomScoreInfo) clears it.
    /// </summary>
    private bool                m_LerpValue;
    private float               m_LerpDuration;
    /// <summary>
    /// Normalized progress from 0 to 1, advanced each frame by deltaTime divided by m_LerpDuration.
    /// </summary>
    private float               m_LerpTime;
    /// <summary>
    /// Set by SetLerpTarget; the lerp only starts when AnimateBounce is called afterwards.
    /// </summary>
    private RoomScoreInfo       m_TargetScoreInfo;
    private RoomScoreInfo       m_CurrentScoreInfo;
    private IRoomController     m_RoomController;
    private int                 m_PrevRoomRating;       // compare star ratings per 1 point unit

    private Tweener             m_BounceTweener;

    public event System.Action OnClickAcceptGuest = delegate {};
    
    private void OnDestroy()
    {
    }
    public void Initialize(IRoomController roomController, TelegramController telegramController )
    {
        m_RoomId        = roomController.roomId;
        m_GuestId       = GuestRoom.GuestIdForRoom(m_RoomId);
        m_RoomController = roomController;
        // The rating is cast to int, which drops the fraction; for example, 2.7 stars is stored as
        // 2. A later whole star above this value triggers the rating-up effect.
        m_PrevRoomRating = (int)roomController.GetScoreInfo(false).starRating;

        // Guest ids above zero count as a real guest; zero or less means the room is empty.
        m_HasGuest      = 0 < m_GuestId;
        m_HasStyle      = ProgressionModel.Instance.IsStylesUnlocked();

        m_StyleUpIndicator.gameObject.SetActive(false);

        // SetExpand also runs Refresh, so the panels are rebuilt here with the guest panel
        // collapsed.
        SetExpand(false);

        // Starts with the preview stars empty and their animator off.
        ClearRoomStatsFX();
    }
    
    private void SetGuestFrame(int guestId)
    {
        var data = GuestStaticData.Get(guestId);
        if(null == data)
        {
            // When the guest has no static data, the frame is hidden and a fixed portrait and the
            // first style image are used instead.
            m_GuestFrameImage.gameObject.SetActive(false);
            m_GuestIconImage.sprite = Resources.Load<Sprite>("icon-portrait-00");
            m_BigStyleImage.sprite = m_BigStyleImages[0];
            return;
        }

        m_GuestFrameImage.gameObject.SetActive(true);

        var rarity = (GuestStaticData.RarityType)data.rarity;
        var frameImageName = GuestStaticData.GetFrameImageNameByRarityType(rarity);
        var frameSprite = Resources.Load<Sprite>(frameImageName);
        m_GuestFrameImage.sprite = frameSprite;

        var guestIconName   = data.iconName;
        var guestSprite     = Resources.Load<Sprite>(guestIconName);
        m_GuestIconImage.sprite = guestSprite;
        
        // Indexes the sprite array by style id, so m_BigStyleImages needs an entry for every style
        // id in the data.
        m_BigStyleImage.sprite = m_BigStyleImages[(int)data.styleId];
    }

    #region Step 1. Toggle Button
    public void SetExpand(bool value)
    {
        m_Expanded = value;
        // Flips the arrow vertically with a scale of -1 to show the expanded state.
        m_ExpandButtonArrow.SetLocalScaleY(value ? -1.0f : 1.0f);
        Refresh();
    }
    
    public void ToggleExpand()
    {
        SetExpand(!m_Expanded);
    }

    public void ClickAcceptGuest()
    {
        OnClickAcceptGuest.Invoke();
    }

    #endregion

    #region Step 2. Refresh
    [Button]
    public void Refresh()
    {
        SetDefaultValues();
            
        RefreshTopPanel();
        RefreshGuestPanel();
    }
    
    private void RefreshTopPanel()
    {
        RefreshRoomLabel();

        if(m_HasStyle)
        {
            // The top panel's height is taken from whichever group is showing; the star group
            // itself is never hidden here.
            m_TopLayoutElement.preferredHeight = m_StyleGroupTransform.rect.size.y;
            m_StyleGroupTransform.gameObject.SetActive(true);
        }
        else
        {
            m_TopLayoutElement.preferredHeight = m_StarGroupTransform.rect.size.y;
            m_StyleGroupTransform.gameObject.SetActive(false);
        }
    }
    private void RefreshRoomLabel()
    {
        var roomData            = RoomStaticData.Get(m_RoomId);
        string formattedString  = roomData.nameKey;

        if(string.IsNullOrEmpty(formattedString))
        {
            // If the room has no name key, the room id becomes the lookup key; room 12, for
            // example, looks up "12".
            formattedString = "" + m_RoomId;
        }

        m_RoomText.text         = TextManager.Instance.GetText( formattedString );
    }

    private void RefreshStarRating()
    {
        if (null == m_RoomController) return;

        var starRating = m_RoomController.GetScoreInfo(true).starRating;
        SetStarRating( starRating );
    }

    /// <summary>
    /// Returns 0 when there is no guest, no static data, no saved level, or no level entry. The
    /// hourly earnings are cast to int, dropping any fraction.
    /// </summary>
    private int GetMaxTipRateForCurrentGuest()
    {
        if(0 >= m_GuestId)
        {
            return 0;
        }

        var guestData = GuestStaticData.Get(m_GuestId);
        if(null == guestData)
        {
            return 0;
        }

        var guestLevel = GuestData.Get(m_GuestId);
        if(null == guestLevel)
        {
            return 0;
        }

        var levelData = guestData.GetLevelData(guestLevel.level);
        if(null == levelData)
        {
            Debug.LogWarning($"No saved data for guest id = {guestLevel.guestId}, level = {guestLevel.level}.");
            return 0;
        }

        return (int)levelData.earningsPerHour;
    }

    private void RefreshGuestPanel()
    {
        m_Tab.gameObject.SetActive( m_HasGuest );

        // The guest details show only while the card is expanded and a guest is present; the tab
        // above only needs a guest.
        if(false == m_Expanded || false == m_HasGuest)
        {
            m_GuestRectTransform.gameObject.SetActive(false);
            return;
        }
        m_GuestRectTransform.gameObject.SetActive(true);

        var roomData = GuestRoom.GuestRoomById(m_RoomId);
        if(null == roomData)
        {
            Debug.LogWarning("Invalid room id = " + m_RoomId);

            // When the room is unknown, the requirement and reward texts are hidden and the guest
            // frame is left unchanged.
            m_GuestStarReqText.gameObject.SetActive(false);
            m_ContractValueText.gameObject.SetActive(false);

            return;
        }

        m_GuestStarReqText.gameObject.SetActive(true);
        m_ContractValueText.gameObject.SetActive(true);

        m_GuestStarReqText.text = roomData.guestStar.ToString();
        m_ContractValueText.text = string.Empty + roomData.contractReward;

        SetGuestFrame( m_GuestId );
    }
    #endregion

    #region Step 3. Set Value
    private void SetDefaultValues()
    {
    }
    
    /// <summary>
    /// Gets the delta point by replacing wallpaper.
    /// We don't use adding to computer the values. We just want to replace current wallpaper to new wallpaper.
    /// If we use the adding function, we may encounter situation that user couldn't get the point which is at current room score info.
    ///     Eg. 50 + 20 + (65 - 40) = 50 + 45; (X)
    ///         50 - 40 + 65 = 75;  // Get the replacing delta point and add to the original point. => So if the new point is over then current one, we would get the + rating.
    ///                             // However, when we remove wallpaper (new is default wallpaper), apply this function will get the minus delta point.
    /// </summary>
    /// <returns>The delta point by replacing wallpaper.</returns>
    /// <param name="currTypeId">Current type identifier.</param>
    /// <param name="nextTypeId">Next type identifier.</param>
    private int GetDeltaPointByReplacingWallpaper(int currTypeId, int nextTypeId)
    {
        if(currTypeId == nextTypeId)
        {
            return 0;
        }

        var currWallpaper   = DecoStaticData.Get(currTypeId);
        var nextWallpaper   = DecoStaticData.Get(nextTypeId);
        if(null == currWallpaper || null == nextWallpaper)
        {
            // wallpaper may be default.
            Debug.LogWarning("Missing static data = " + currTypeId + " OR " + nextTypeId);
            return 0;
        }

        // For example, replacing a wallpaper worth 40 points with one worth 65 gives +25; going
        // back the other way gives -25.
        var replacedPoint = nextWallpaper.decoStarRating - currWallpaper.decoStarRating;
        return replacedPoint;
    }
    public void ShowRoomStatsFXForDeco(DecoStaticData data, bool removing = false)
    {
        if(null == m_RoomController)
        {
            return;
        }

        // Stays 0 when a paint-category decoration is previewed in a room without a
        // PaintingManager, which clears the preview stars.
        float nextRating = 0;

        DecoStaticData.PlaceCategory category = (DecoStaticData.PlaceCategory)data.placeCategoryId;
        if(category == DecoStaticData.PlaceCategory.Paint)
        {
            var paintingMgr = m_RoomController.roomTransform.GetComponent<PaintingManager>();
            if(paintingMgr)
            {
                var currTypeId = paintingMgr.GetWallpaperTypeIdBeforePainting();

                // This process for Painting only.
                var deltaPoint = GetDeltaPointByReplacingWallpaper(currTypeId, data.typeId);

                // Paint replaces the current wallpaper, so only the change in points is added to
                // the room total.
                var nextPoint = m_CurrentScoreInfo.totalPoint + deltaPoint;
                nextRating     = m_RoomController.staticData.GetStarRatingFromTotalDecoPoint(nextPoint);
            }
        }
        else
        {
            // Any other decoration adds its full points; for example, a total of 50 plus a
            // decoration worth 10 gives 60, which the room's static data turns into a star rating.
            int nextPoint  = m_CurrentScoreInfo.totalPoint + data.decoStarRating;
            nextRating     = m_RoomController.staticData.GetStarRatingFromTotalDecoPoint(nextPoint);
        }

        SetDiffStarRating( nextRating );
    }

    public void ClearRoomStatsFX()
    {
        SetDiffStarRating( 0 );
    }
    
    private void SetDiffStarRating(float value)
    {
        int length = m_DiffStarImages.Length;
        for (int i = 0; i < length; i++)
        {
            // Whole stars up to the value are filled. The next star gets the eased fraction, and
            // stars beyond it get the eased value of 0. For 2.5 with five images, stars 1 and 2
            // are full, star 3 gets the eased value of 0.5, and stars 4 and 5 get the eased value
            // of 0.
            if (i + 1 <= value)
            {
                m_DiffStarImages[i].fillAmount = 1;
            }
            else
            {
                float fill = Mathf.Max(value - i, 0);
                m_DiffStarImages[i].fillAmount = Easing.Quadratic.OutIn(fill);
            }
        }

        if(m_DiffStarAnimator)
        {
            // The preview animator runs only while some preview rating above zero is shown.
            var enableAnimator      = 0 < value;
            m_DiffStarAnimator.enabled = enableAnimator;
        }
    }

    public void SetStarRating(RoomScoreInfo roomScoreInfo)
    {
        m_LerpValue = false;
        // Makes this score the new starting point for later lerps and deco previews.
        m_CurrentScoreInfo = roomScoreInfo;
        SetStarRating( roomScoreInfo.starRating );
    }
    private void SetStarRating(float value)
    {
        int length = m_StarImages.Length;
        for (int i = 0; i < length; i++)
        {
            if (i + 1 <= value)
            {
                m_StarImages[i].color       = Color.white;

                var prev                    = m_StarImages[i].fillAmount;
                
                m_StarImages[i].fillAmount  = 1f;

                // Only a star that was partial or empty before pops in, so a star that stays full
                // does not animate again on each frame of a lerp.
                if(prev < 1.0f)
                {
                    // Finishes any running tween on this star first, so the scale read next is its
                    // resting scale and not a scale caught in mid-pop.
                    DOTween.Complete( m_StarImages[i].transform );

                    var originalScale           = m_StarImages[i].transform.localScale;
                    m_StarImages[i].transform.localScale = Vector3.zero;
                    
                    // Grows back from zero with an elastic ease over 1.5 seconds. Goto jumps to
                    // 0.05 seconds and keeps playing, so the star is visible at once.
                    m_StarImages[i].transform
                                    .DOScale(originalScale, 1.5f)
                                    .SetEase(Ease.OutElastic, 1f)
                                    .Goto(0.05f, true);
                }
            }
            else
            {
                float fill                  = Mathf.Max(value - i, 0);
                m_StarImages[i].fillAmount  = Easing.Quadratic.OutIn( fill );
                m_StarImages[i].color       = Color.grey;
            }
        }

        // When Star Rating is animating, do not change standard rating. It may be weird.(+1star max, but rating Above+1)
        if( false == m_LerpValue)
        {
            int starRating          = (int)value;

            // m_PrevRoomRating only ever rises. From 2, a value of 3.4 shows the effect and stores
            // 3. A later 2.9 gives 2, which shows no effect and keeps 3.
            bool showRoomRatingUpFX = starRating > m_PrevRoomRating;

            SetRoomStandardNameByRating( starRating, showRoomRatingUpFX );

            if(showRoomRatingUpFX)
            {
                m_PrevRoomRating    = starRating;
            }
        }
    }

    private void SetRoomStandardNameByRating(int rating, bool showFx)
    {
        string ratingStr    = RoomStaticData.GetRoomStandardNameByRating(rating);
        m_StandardText.text = ratingStr;

        // A rating of 0 or less draws the background with the Grayscale material; any higher
        // rating uses the default material.
        m_StandardBgImage.material = (rating > 0) ? null : Resources.Load<Material>("Grayscale");

        if(showFx)
        {
            var loadedPrefab        = Resources.Load<RoomRatingUpFXController>("RoomRatingUpFX");
            var canvas              = GetComponentInParent<Canvas>();

            // The effect is only created when its prefab loads and the widget sits under a Canvas;
            // otherwise only the text and background change.
            if(loadedPrefab && canvas)
            {
                var generatedFx         = GameObject.Instantiate<RoomRatingUpFXController>( loadedPrefab );
                
                generatedFx.transform.SetParent(canvas.transform);
                generatedFx.transform.localPosition = Vector3.zero;
                // Keeps the prefab's own scale after re-parenting, and the effect is centred on
                // the canvas.
                generatedFx.transform.localScale    = loadedPrefab.transform.localScale;

                string ratingTypeStr    = RoomStaticData.GetRoomStandardTypeNameByRating( rating );

                generatedFx.Show( ratingStr, ratingTypeStr );
            }
        }
    }

    public void SetLerpTarget(RoomScoreInfo info, float duration)
    {
        m_TargetScoreInfo = info;
        m_LerpDuration = duration;
        m_LerpTime = 0;
    }

    public void AnimateBounce(int points)
    {
        if(null == m_BouncingRect)
        {
            return;
        }

        // If a bounce is still running, it jumps back to its 0.05-second point to replay. The
        // scale is not captured again, because capturing it mid-bounce would store a shrunken
        // size.
        if(null != m_BounceTweener)
        {
            m_BounceTweener.Goto(0.05f, true);
        }
        else
        {
            var originalScale       = m_BouncingRect.localScale;
            m_BouncingRect.localScale = Vector3.zero;

            // When the bounce ends, OnComplete kills the tween and clears the reference, so the
            // next bounce captures the resting scale again.
            m_BounceTweener         = m_BouncingRect
                                        .DOScale(originalScale, 0.5f)
                                        .SetEase(Ease.OutElastic)
                                        .OnComplete( KillBounceTweener );
            m_BounceTweener.Goto(0.05f, true);
        }

        // Starts the star lerp in Update toward the target stored by SetLerpTarget.
        m_LerpValue = true;
    }
    private void KillBounceTweener()
    {
        if(null == m_BounceTweener)
        {
            return;
        }

        m_BounceTweener.Kill(false);
        m_BounceTweener = null;
    }

    private void UpdateGuestTimer()
    {
        var gtimer = GuestRoom.CheckOutTimerForGuest( m_GuestId );
        if(null == gtimer)
        {
            return;
        }

        if(false == gtimer.isRunning)
        {
            // A stopped timer shows "--" in place of hours and minutes.
            m_CheckoutTimeText.text = $"--";
        }
        else
        {
            m_CheckoutTimeText.text = $"{gtimer.Hours}h {gtimer.Minutes}m ";
        }
    }
    #endregion

    #region MonoBehavior Functions
    void Update()
    {
        if(m_LerpValue)
        {
            // For example, with a 2-second duration at 60 frames per second, each frame adds about
            // 0.0083. Mathf.Lerp clamps at 1, so the stars stop at the target.
            m_LerpTime += Time.deltaTime / m_LerpDuration;
            float stars = Mathf.Lerp(m_CurrentScoreInfo.starRating, m_TargetScoreInfo.starRating, m_LerpTime);
            SetStarRating(stars);

            if(m_LerpTime >= 1f)
            {
                // Ends the lerp: this clears m_LerpValue, makes the target the current score, and
                // updates the rank label, which was held back during the animation.
                SetStarRating(m_TargetScoreInfo);
            }
        }

        if(m_HasGuest)
        {
            // Refreshes the checkout countdown every frame while the room has a guest.
            UpdateGuestTimer();
        }
    }
    #endregion
}
