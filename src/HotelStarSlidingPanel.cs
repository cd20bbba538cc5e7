/*
 * Sliding HUD panel that shows hotel room rating progress toward the next star threshold. It
 * follows the model's rating-updated event to redraw the bar and may show a star level-up popup;
 * after that popup is dismissed, a building-permit popup is queued. A rating gain animates when
 * SetLerpTarget (slide in, store target and duration, reset the clock) is followed by Bump (pop
 * the icon, start the lerp). Update advances the lerp and counts down a timer that slides the
 * panel back out. Hints are paused during these popups and resumed on each exit path.
 */
using DG.Tweening;
using TransformExtensions;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class HotelStarSlidingPanel : MonoBehaviour
{
    [SerializeField]
    private RectTransform m_BouncingRect;
    [SerializeField]
    private UnityEngine.UI.Image m_Fillbar;
    [SerializeField]
    private TMPro.TMP_Text m_AmountText;
    [SerializeField]
    private HotelStarRatingWidget m_HotelStarRatingWidget;
    [SerializeField]
    private RectTransform m_HideRect;
    [SerializeField]
    private RectTransform m_ShowRect;

    [SerializeField]
    float m_ShowDurationSeconds = 5.0f;

    [SerializeField]
    float m_SlideDurationSeconds = 0.5f;

    [SerializeField]
    private GameObject buildPermitPrefab;

    /// <summary>
    /// True while Update is interpolating the bar toward the target.
    /// </summary>
    private bool m_LerpValue = false;
    private float m_LerpDuration = 0.0f;
    private float m_LerpTime = 0.0f;
    /// <summary>
    /// Seconds left before auto-hide; zero or below means no countdown is running.
    /// </summary>
    private float m_HideTimeSeconds = 0.0f;
    private DG.Tweening.Tweener m_SlideTweener = null;
    private DG.Tweening.Tweener m_BounceTweener = null;
    /// <summary>
    /// Start value of the lerp; only RefreshTotalRoomRating changes it, by reading the model.
    /// </summary>
    private float m_CurrentTotalRoomRating = 0f;
    private float m_TargetTotalRoomRating = 0f;
    private RectTransform m_RectTransform;

    public RectTransform rectTransform
    {
        get
        {
            return m_RectTransform ?? (m_RectTransform = GetComponent<RectTransform>());
        }
    }

    public void Initialize()
    {
        // Removing before adding keeps a single subscription when Initialize runs more than once.
        ProgressionModel.Instance.OnHotelStarRatingUpdated -= RefreshTotalRoomRating;
        ProgressionModel.Instance.OnHotelStarRatingUpdated += RefreshTotalRoomRating;

        RefreshTotalRoomRating(false);
        m_HotelStarRatingWidget.RefreshHotelStarRating();
    }

    private void OnDestroy()
    {
        if (ProgressionModel.Instance != null)
            ProgressionModel.Instance.OnHotelStarRatingUpdated -= RefreshTotalRoomRating;

        DG.Tweening.TweenExtensions.Kill(m_SlideTweener);
        DG.Tweening.TweenExtensions.Kill(m_BounceTweener);

        m_SlideTweener = null;
        m_BounceTweener = null;
    }

    private void HandleSlideCompleted()
    {
        // Nulling the field lets UpdateHideTimer treat the slide as finished.
        DG.Tweening.TweenExtensions.Kill(m_SlideTweener);
        m_SlideTweener = null;
    }

    public void Show(bool show)
    {
        // Any slide in progress is killed without completing, so the new slide starts from
        // wherever the panel is.
        DG.Tweening.TweenExtensions.Kill(m_SlideTweener);

        UberDebug.LogChannel("Hotel Rating", "SHOW sliding bar");

        // An inactive panel never slides in; it takes the hide path, which also zeroes the timer.
        if (show && gameObject.activeInHierarchy)
        {
            m_HideTimeSeconds = m_ShowDurationSeconds;
            m_SlideTweener = DG.Tweening.TweenSettingsExtensions
                .OnComplete(
                    DG.Tweening.TweenSettingsExtensions
                    .SetEase(DG.Tweening.ShortcutExtensions46.DOAnchorPos(rectTransform, m_ShowRect.anchoredPosition, m_SlideDurationSeconds), Ease.OutQuad),
                    HandleSlideCompleted);
        }
        else
        {
            m_HideTimeSeconds = 0.0f;
            m_SlideTweener = DG.Tweening.TweenSettingsExtensions
                .OnComplete(
                        DG.Tweening.TweenSettingsExtensions
                        .SetEase(DG.Tweening.ShortcutExtensions46.DOAnchorPos(rectTransform, m_HideRect.anchoredPosition, m_SlideDurationSeconds), Ease.OutQuad),
                        HandleSlideCompleted);
        }
    }

    public void RefreshTotalRoomRating(bool showLevelupPopup)
    {
        if (ProgressionModel.Instance == null)
            return;

        // Cancels any running lerp, so the bar jumps straight to the model value.
        m_LerpValue = false;

        if (showLevelupPopup)
        {
            ShowHotelStarLevelupPopup();
        }

        m_CurrentTotalRoomRating = ProgressionModel.Instance.currentTotalRoomRating; //returns float
        SetTotalRoomRatingUI(m_CurrentTotalRoomRating);
        m_HotelStarRatingWidget.RefreshHotelStarRating();
    }

    public void SetTotalRoomRatingUI(float value)
    {
        int portion = (int)Mathf.Floor(value);
        int total = 0;
        float amount = 0;

        int[] thresholds = GameConfig.Instance.hotel_star_threshold;
        // Picks the threshold bracket. With thresholds {10, 25, 50}: 5 gives "5/10" and fill 0.5;
        // 30 gives "30/50" and fill (30-25)/(50-25) = 0.2; 60 gives "60/50" and a full bar.
        if (value < thresholds[0])
        {
            total = thresholds[0];
            amount = value / thresholds[0];
        }
        else if (value >= thresholds[thresholds.Length - 1])
        {
            total = thresholds[thresholds.Length - 1];
            amount = 1.0f;
        }
        else
        {
            for (int i = 1; i < thresholds.Length; ++i)
            {
                if ((value >= thresholds[i - 1]) && (value < thresholds[i]))
                {
                    total = thresholds[i];
                    amount = (value - thresholds[i - 1]) / (thresholds[i] - thresholds[i - 1]);
                    break;
                }
            }
        }

        SetAmountBarLength(amount);
        SetAmountText(portion, total);
    }

    /// <summary>
    /// Call before Bump: only this resets m_LerpTime and sets the duration, while Bump is what
    /// starts the interpolation.
    /// </summary>
    public void SetLerpTarget(float targetRating, float duration)
    {
        // pre-show before bouncing
        Show(true);

        m_TargetTotalRoomRating = targetRating;
        m_LerpDuration = duration;
        m_LerpTime = 0.0f;
    }

    public void Bump(int points)
    {
        if (null == m_BouncingRect)
        {
            return;
        }

        // Completing the previous bounce first restores the full scale, so initialScale is not
        // read mid-bounce.
        DG.Tweening.TweenExtensions.Kill(m_BounceTweener, true);

        var initialScale = m_BouncingRect.localScale;

        m_BouncingRect.localScale = Vector3.zero;
        m_BounceTweener = DG.Tweening.ShortcutExtensions.DOScale(m_BouncingRect, initialScale, 0.5f).SetEase(Ease.OutElastic, 1.0f);
        // Seeks 0.05 s into the 0.5 s tween and plays, so the pop starts just past zero scale.
        DG.Tweening.TweenExtensions.Goto(m_BounceTweener, 0.05f, true); // fake seek to prestart

        // animate
        m_LerpValue = true;
        // Each bump rearms the hide timer for the full show duration.
        m_HideTimeSeconds = m_ShowDurationSeconds;

        UberDebug.LogChannel("Hotel Rating", "BUMP sliding bar");
    }

    private void Update()
    {
        UpdateProgressBar();
        UpdateHideTimer();
    }

    private void UpdateProgressBar()
    {
        if (m_LerpValue)
        {
            // m_LerpTime is a 0..1 fraction; with a 2 s duration at 60 fps it grows by about
            // 0.0083 per frame. Mathf.Lerp clamps, so the last step draws exactly the target.
            m_LerpTime += Time.deltaTime / m_LerpDuration;
            float rating = Mathf.Lerp(m_CurrentTotalRoomRating, m_TargetTotalRoomRating, m_LerpTime);
            SetTotalRoomRatingUI(rating);
            if (1.0f <= m_LerpTime)
            {
                m_LerpValue = false;
            }
        }
    }

    private void UpdateHideTimer()
    {
        if (0.0f < m_HideTimeSeconds)
        {
            m_HideTimeSeconds -= Time.deltaTime;

            // Reaching zero slides the panel out and dispatches the slide-out tutorial event, once
            // per countdown.
            if (0.0f >= m_HideTimeSeconds)
            {
                Show(false);
                TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.HOTEL_STAR_METER_SLIDEOUT);
            }
        }
        else if (null == m_SlideTweener || m_SlideTweener.IsComplete())
        {
            // if was hidden but hasn't slid out of view, make sure it stay until sliding out is completed
            if (0 < rectTransform.anchoredPosition.x)
            {
                UberDebug.LogChannel("Hotel Rating", "Does this ever happen?");
                // Rearms the timer when no countdown or slide is running but the panel's anchored
                // x is still positive.
                m_HideTimeSeconds = m_ShowDurationSeconds;
            }
        }
    }

    private void SetAmountBarLength(float fillAmount)
    {
        if (null == m_Fillbar)
        {
            return;
        }

        // simple fill
        Rect fillRect = m_Fillbar.rectTransform.GetParentRect();
        // The width is the parent's width times the fraction: 400 × 0.2 gives 80.
        float width = fillRect.size.x * fillAmount;
        m_Fillbar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }

    private void SetAmountText(int portion, int total)
    {
        m_AmountText.text = portion + "/" + total;
    }

    private void ShowHotelStarLevelupPopup()
    {
        // Hints stay paused until the dismiss handler resumes them. Both early exits below call
        // that handler directly, so the pause is always undone.
        HintSystem.Paused = true;

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.HOTEL_STAR_UP);

        int highestStarRating = ProgressionModel.Instance.highestHotelStarRating;

        // Only levels 1–5 have a popup; any other value goes straight to the dismiss handling.
        string prefabName = GetHotelStarUpPopupPrefabName(highestStarRating);
        if (string.IsNullOrEmpty(prefabName))
        {
            HandlePopUpController_OnPopupDismiss();
            return;
        }

        var prefab = Resources.Load<HotelStarUpPopup>(prefabName);
        if (null == prefab)
        {
            HandlePopUpController_OnPopupDismiss();
            return;
        }

        GameObject popupContent = PopUpController.Instance.ShowPopup(prefab.gameObject, true, false);
        HotelStarUpPopup popupController = popupContent.GetComponent<HotelStarUpPopup>();
        popupController.Initialize(highestStarRating);

        // One-shot subscription: the handler removes itself when it runs.
        PopUpController.Instance.OnPopupDismiss -= HandlePopUpController_OnPopupDismiss;
        PopUpController.Instance.OnPopupDismiss += HandlePopUpController_OnPopupDismiss;
    }

    private string GetHotelStarUpPopupPrefabName(int level)
    {
        switch (level)
        {
            case 1:
                return "HotelStarRatingAnimLv01";
            case 2:
                return "HotelStarRatingAnimLv02";
            case 3:
                return "HotelStarRatingAnimLv03";
            case 4:
                return "HotelStarRatingAnimLv04";
            case 5:
                return "HotelStarRatingAnimLv05";
        }

        return string.Empty;
    }

    private void HandlePopUpController_OnPopupDismiss()
    {
        PopUpController.Instance.OnPopupDismiss -= HandlePopUpController_OnPopupDismiss;

        // With an empty FTUE key, hints resume and no permit popup is queued.
        if (string.IsNullOrEmpty(GameConfig.FTUEKey))
        {
            HintSystem.Paused = false;
            return;
        }

        GameObject popupInstance = null;
        // popupInstance is still null here, so this exits when no permit prefab is assigned.
        if (buildPermitPrefab == popupInstance)
        {
            HintSystem.Paused = false;
            return;
        }

        // Queued stages: construct shows the permit popup for the next floor (highest star rating
        // + 1). Present runs the queue's continuation, then dispatches the permit tutorial event.
        // Destruct resumes hints.
        PresentationQueue.Instance.Queue(
      
            // 1. construct
            () =>
            {
                // The same prefab check runs again when the queue reaches the construct stage.
                if (buildPermitPrefab == popupInstance)
                {
                    HintSystem.Paused = false;
                    return;
                }

                popupInstance = PopUpController.Instance.ShowPopup(buildPermitPrefab, true, false);
                var popup = popupInstance.GetComponent<BuildingPermitPopup>();
                popup.SetFloor(ProgressionModel.Instance.highestHotelStarRating + 1);
            },

            // 2. present
            h =>
            {
                h();
                TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.BUILDING_PERMIT_ISSUED);
            },

            // 3. destruct
            h =>
            {
                HintSystem.Paused = false;
            }
        );
    }
}
