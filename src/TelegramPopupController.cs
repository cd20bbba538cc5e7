/*
 * Presents the telegrams held by TelegramController one at a time, with the list position tracked
 * in currentTelegramIdx. MoveToTop, nextTelegram and prevTelegram set the index and call
 * PresentTelegram. PresentTelegram fills the guest portrait, style art, star requirement, stay and
 * reward, and greys out the accept button when check-in would fail. Every frame Update closes the
 * popup once the telegram expires, and otherwise refreshes the countdown text. Start subscribes to
 * OnTelegramGenerated so the "n/total" counter follows new telegrams. Both OnDestroy and the
 * expiry path unsubscribe. checkInClicked checks eligibility again before checking the guest in,
 * or shows an error message.
 */
using UnityEngine;
using UnityEngine.UI;

using Grand.Util;

using System.Linq;

using TMPro;
using System.Collections.Generic;

public class TelegramPopupController : MonoBehaviour
{
    [SerializeField]
    private TMP_Text guestName;

    [SerializeField]
    private Image guestImage;

    [SerializeField]
    private Image frameImage;

    [SerializeField]
    private Image styleColorBg;

    [SerializeField]
    private TMP_Text styleName;

    [SerializeField]
    private TMP_Text stylePointText;

    [SerializeField]
    private Image styleBg;

    [SerializeField]
    private Image styleBadge;

    [SerializeField]
    private GameObject styleContainer;

    [SerializeField]
    private TMP_Text standardNameText;

    [SerializeField]
    private TMP_Text expiryTime;

    [SerializeField]
    private Color expiryTimeColor;

    [SerializeField]
    private TMP_Text ratingValue;

    [SerializeField]
    private Sprite[] styleBackgrounds;

    [SerializeField]
    private Sprite[] styleBadges;

    [SerializeField]
    private TMP_Text stayDurationText;

    [SerializeField]
    private TMP_Text rewardAmount;

    [SerializeField]
    private Button prevButton;

    [SerializeField]
    private Button nextButton;

    [SerializeField]
    private GameObject overviewButton;

    [SerializeField]
    private Button acceptButton;

    [SerializeField]
    private TMP_Text telegramCount;

    /// <summary>
    /// Position in TelegramController.Instance.telegrams; next and prev wrap it around both ends.
    /// </summary>
    private int currentTelegramIdx;

    /// <summary>
    /// Null until the first PresentTelegram, and while it is null Update and UpdateExpiryText do
    /// nothing.
    /// </summary>
    private Telegram currentTelegram;

    /// <summary>
    /// True once the hotel level reaches the configured style intro level; it shows or hides the
    /// style container, badge and overview button.
    /// </summary>
    private bool showStyle = false;

    /// <summary>
    /// Starts at int.MinValue so the first positive whole-second value always differs and the text
    /// gets written.
    /// </summary>
    private int lastExpiryTimeSeconds = int.MinValue;

    [StaticClean]
    public static void StaticClean()
    {
    }

    /// <summary>
    /// Removes the counter subscription and hides the check-in overlay that PresentTelegram showed;
    /// both are skipped if the controller singleton is already gone.
    /// </summary>
    private void OnDestroy()
    {
        if (TelegramController.Instance)
        {
            TelegramController.Instance.OnTelegramGenerated -= UpdateTelegramCount;
            TelegramController.Instance.OverviewUIController.HideCheckInUI();
        }
    }

    void Start()
    {
        TelegramController.Instance.OnTelegramGenerated += UpdateTelegramCount;
    }

    private void Update()
    {
        if (currentTelegram==null)
        {
            return;
        }
        // If telegram slot expires, close the telegram popup
        if (currentTelegram.IsExpired())
        {           
            // Unsubscribing here as well as in OnDestroy is harmless, since removing a handler
            // that is not present leaves a C# event unchanged.
            TelegramController.Instance.OnTelegramGenerated -= UpdateTelegramCount;
            PopUpController.Instance.DismissPopup();
            return;
        }
        UpdateExpiryText();
    }

    /// <summary>
    /// Example: index 1 among 5 telegrams shows "2/5". The arrows are hidden when there is only one
    /// telegram or none.
    /// </summary>
    void UpdateTelegramCount()
    {
        telegramCount.text = (currentTelegramIdx + 1) + "/" + TelegramController.Instance.telegrams.Count;
        prevButton.gameObject.SetActive(TelegramController.Instance.telegrams.Count > 1);
        nextButton.gameObject.SetActive(TelegramController.Instance.telegrams.Count > 1);
    }

    private void PresentTelegram()
    {
        // Needs currentTelegramIdx to be a valid index into the list.
        currentTelegram = TelegramController.Instance.telegrams[currentTelegramIdx];

        OverviewUIController overviewUiController = TelegramController.Instance.OverviewUIController;
        // The overview is pointed at this telegram before the guest lookup, so it follows the
        // telegram even when guest data is missing.
        overviewUiController.ShowCheckInUI(currentTelegram);
        UpdateTelegramCount();

        if(TelegramController.Instance.telegrams.Count == 0)
        {
            return;
        }

        int senderId = currentTelegram.senderId;
        GuestStaticData guestStaticData = GuestStaticData.Get(senderId);
        if (guestStaticData == null)
        {
            Debug.LogWarning("Invalid guest id = " + senderId);
            return;
        }
        guestName.text = TextManager.Instance.GetText(guestStaticData.guestNameKey);
        guestImage.sprite = Resources.Load<Sprite>(guestStaticData.iconName);
        string frameImageName = GuestStaticData.GetFrameImageNameByRarityType((GuestStaticData.RarityType)guestStaticData.rarity);
        frameImage.sprite = Resources.Load<Sprite>(frameImageName);
        var styleDefinition = DecoStaticData.GetStyleDefinition(guestStaticData.styleId);
        styleName.text = TextManager.Instance.GetText(styleDefinition.nameKey);

        // Style ids 1, 2 and 3 map to array entries 0, 1 and 2. Any other id finds no key and
        // assigns a null sprite. The arrays need at least three entries.
        Dictionary<int, Sprite> styleBgsDic = new Dictionary<int, Sprite>();
        styleBgsDic[1] = styleBackgrounds[0];
        styleBgsDic[2] = styleBackgrounds[1];
        styleBgsDic[3] = styleBackgrounds[2];
        Sprite spriteForBg = null;
        styleBgsDic.TryGetValue(guestStaticData.styleId, out spriteForBg);
        styleColorBg.sprite = spriteForBg;

        // Same id-to-sprite mapping as the backgrounds, applied to the badge sprites.
        Dictionary<int, Sprite> styleBadgesDic = new Dictionary<int, Sprite>();
        styleBadgesDic[1] = styleBadges[0];
        styleBadgesDic[2] = styleBadges[1];
        styleBadgesDic[3] = styleBadges[2];
        Sprite spriteForBadge = null;
        styleBadgesDic.TryGetValue(guestStaticData.styleId, out spriteForBadge);
        styleBadge.sprite = spriteForBadge;

        
        
        Assert.NotUsed(styleBg);

        Assert.NotUsed(stylePointText);

        Assert.NotUsed(standardNameText);

        UpdateExpiryText();

       

        // One sprite tag for each required star, so a requirement of 3 gives three "<sprite=9>"
        // tags and 0 gives an empty string.
        string aggregatedString = string.Concat(Enumerable.Repeat("<sprite=9>", currentTelegram.starRequirements).ToArray());
        ratingValue.text = aggregatedString;
        standardNameText.text = RoomStaticData.GetRoomStandardNameByRating(currentTelegram.starRequirements);
        stayDurationText.text = currentTelegram.GetStayDurationString();
        // A stay duration of zero hides the stay text entirely.
        stayDurationText.gameObject.SetActive(currentTelegram.stayDuration != 0);
        rewardAmount.text = string.Empty + currentTelegram.contractReward;

        // A missing "style_intro_level" setting reads as 0.
        int requiredCheckInGuestLevel = CollectionExtensions.Extensions.GetAs<string, object, int>(GameConfig.Instance.settings, "style_intro_level", 0);
        showStyle = ProgressionModel.Instance.currentHotelLevel >= requiredCheckInGuestLevel;

        // Assert.IsNotNull returns a bool, so it also serves as the null guard for each optional
        // reference.
        if (Assert.IsNotNull(styleContainer, "Missing styleContainer"))
        {
            styleContainer.SetActive(showStyle);
        }

        if (Assert.IsNotNull(styleBadge, "Missing styleBadge"))
        {
            styleBadge.gameObject.SetActive(showStyle);
        }

        if (Assert.IsNotNull(overviewButton, "Missing overviewButton"))
        {
            overviewButton.SetActive(showStyle);
        }

        TelegramController.CheckInResultType result = TelegramController.Instance.CanCheckInForTelegram(currentTelegram);
        bool allowed = TelegramController.CheckInResultType.Success == result;

        // Only the look changes; the button stays clickable, and checkInClicked runs the same
        // check again.
        acceptButton.image.material = allowed ? null : Resources.Load<Material>("Grayscale");

        // The room star ratings are serialized to JSON so they can be sent with the tracking
        // event.
        string starsStr = King.Core.Json.JsonMapper.ToJson(GuestRoom.GetRoomsStarRating());
        GameTracker.TrackTelegramOpen(currentTelegram.uniqueId, ProgressionModel.Instance.currentLevel, starsStr);
    }

    /// <summary>
    /// Truncates timeLeft to whole seconds and rewrites the text only when that number changes; at
    /// zero or below the label is hidden. Example: 59.7 s becomes 59, and later frames at 59.2 s
    /// skip the update.
    /// </summary>
    private void UpdateExpiryText()
    {
        if (currentTelegram == null || currentTelegram.expiration == null)
        {
            return;
        }

        if (null == expiryTime)
        {
            return;
        }

        int currentExpiryTimeSeconds = (int) currentTelegram.expiration.timeLeft;
        if(0 >= currentExpiryTimeSeconds)
        {
            expiryTime.gameObject.SetActive(false);
            return;
        }

        if(currentExpiryTimeSeconds == lastExpiryTimeSeconds)
        {
            // time hasn't passed since last update, don't update
            return;
        }

        lastExpiryTimeSeconds = currentExpiryTimeSeconds;

        expiryTime.gameObject.SetActive(true);

        var timeLeftStr = currentTelegram.expiration.Hours + "h " + currentTelegram.expiration.Minutes + "m " + currentTelegram.expiration.Seconds + "s";
        expiryTime.text = string.Format("Expires in: <color={0}>{1}</color>", expiryTimeColor.ToHex(), timeLeftStr);
    }

    /// <summary>
    /// Matches by sender, so an expiring telegram from the same sender closes the popup;
    /// currentTelegram must already be set.
    /// </summary>
    public void telegramExpired(Telegram telegram)
    {
        if (telegram.senderId == currentTelegram.senderId)
        {
            PopUpController.Instance.DismissPopup();
        }
    }

    /// <summary>
    /// Sets the index directly, with no range check, and presents that telegram.
    /// </summary>
    public void MoveToTop(int index)
    {
        currentTelegramIdx = index;
        PresentTelegram();
    }

    public void nextTelegram()
    {
        // Wraps forward: with 3 telegrams, index 2 becomes 0.
        currentTelegramIdx++;
        if (currentTelegramIdx >= TelegramController.Instance.telegrams.Count)
        {
            currentTelegramIdx = 0;
        }
        PresentTelegram();

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.TELEGRAM_PREV_OR_NEXT);

        Telegram telegram = TelegramController.Instance.telegrams[currentTelegramIdx];
        // The funnel step is tracked only at level 3, after the move.
        if (ProgressionModel.Instance.currentLevel == 3 && telegram != null)
        {
            GameTracker.TrackFunnel("ToggleArrowAccept", 41, "Tap on right arrow to toggle to different telegram", 56, true);
        }
    }

    public void prevTelegram()
    {
        // Wraps back: index 0 becomes the last index.
        currentTelegramIdx--;
        if (currentTelegramIdx < 0)
        {
            currentTelegramIdx = TelegramController.Instance.telegrams.Count - 1;
        }
        PresentTelegram();
        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.TELEGRAM_PREV_OR_NEXT);
    }
    public void checkInClicked()
    {
        // Eligibility can change while the popup is open, so it is checked again here rather than
        // trusting the button shade.
        TelegramController.CheckInResultType resultType = TelegramController.Instance.CanCheckInForTelegram(currentTelegram);

        if (TelegramController.CheckInResultType.Success == resultType)
        {
            TelegramController.Instance.CheckInSender(currentTelegram);
            PopUpController.Instance.DismissPopup();
            TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.TELEGRAM_ACCEPTED);
        }
        else
        {
            TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.TELEGRAM_REJECTED);

            string errorMessage = GetCheckInErrorMessage(resultType);
            // The message appears centred horizontally at 80% of the screen height, measured in
            // screen space from the bottom.
            FloatingFeedbackTextManager.Instance.ShowText(errorMessage, new Vector2(Screen.width * 0.5f, Screen.height * 0.8f), 100.0f, 2.0f);
            string starsJson = King.Core.Json.JsonMapper.ToJson(GuestRoom.GetRoomsStarRating());
            GameTracker.TrackTelegramAcceptFail(currentTelegram.uniqueId, resultType.ToString(), ProgressionModel.Instance.currentLevel, starsJson);

            // The funnel step is logged only for a full hotel at level 2.
            if (resultType == TelegramController.CheckInResultType.NoAvailableRoom && ProgressionModel.Instance.currentLevel == 2)
            {
                GameTracker.TrackFunnel("AcceptGuest2a", 8, "Tries to accept guest 2 (writer)", 9, false);
            }
        }
    }

    /// <summary>
    /// Maps the three known failures to localized text keys; any other result, including Success,
    /// returns an empty string.
    /// </summary>
    private string GetCheckInErrorMessage(TelegramController.CheckInResultType errorType)
    {
        string key = string.Empty;
        switch (errorType)
        {
            case TelegramController.CheckInResultType.TelegramExpired:
                key = "floating_text-telegram_has_expired";
                break;
            case TelegramController.CheckInResultType.NoAvailableRoom:
                key = "floating_text-no_available_rooms";
                break;
            case TelegramController.CheckInResultType.NotMeetingRoomRequirements:
                key = "floating_text-not_meeting_room_requirements";
                break;
            default:
                break;
        }

        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }
        
        string message = TextManager.Instance.GetText(key);
        return message;
    }

    /// <summary>
    /// Dismisses the popup first, then finds the overview controller under the HUD overview panel
    /// and shows the current telegram in it.
    /// </summary>
    public void overviewClicked()
    {
        PopUpController.Instance.DismissPopup();
        OverviewUIController overviewUiController = HUDElementsVisibilityManager.Instance.overviewPanel.GetComponentInChildren<OverviewUIController>();
        if (!Assert.IsNotNull(overviewUiController, "Missing OverviewUIController"))
        {
            return;
        }
        overviewUiController.ShowCheckInUI(currentTelegram);
    }
}
