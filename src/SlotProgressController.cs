/*
 * Shows the timer, progress bar and speedup button for the product in one slot. Assigning the
 * product points the timer display at the product's timer and shows the widgets only while that
 * timer runs; Update then refreshes the fill and the speedup cost every frame. A speedup click
 * checks that the queue controller allows collecting, then charges premium currency and completes
 * the timer, reporting the outcome through OnSpeedup.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class SlotProgressController : MonoBehaviour
{
    /// <summary>
    /// Arguments: the product, whether the speedup was paid, the currency minus the cost on failure
    /// (0 on success), and the seconds left at the moment of the click.
    /// </summary>
    public event Action<Refinement, bool, int, int> OnSpeedup = delegate { };

    [SerializeField] TimerDisplay m_TimerDisplay;
    [SerializeField] Image m_ProgressBar;
    [SerializeField] Button m_SpeedupButton;
    [SerializeField] TMP_Text m_SpeedupCostText;

    Refinement m_Product;

    ISlotQueueController m_SlotQueueController;

    #region PROPERTIES
    public Refinement product
    {
        get { return m_Product; }
        private set
        {
            m_Product = value;
            if (m_TimerDisplay)
            {
                m_TimerDisplay.timer = (m_Product == null) ? null : m_Product.Timer;
                bool showIfTimerIsActive = null != m_TimerDisplay.timer && m_TimerDisplay.Active;
                Show(showIfTimerIsActive);
            }
            else
            {
                Show(false);
            }
        }
    }
    #endregion

    public void Initialize(ISlotQueueController slotQueueController)
    {
        m_SlotQueueController = slotQueueController;
    }

    public void StartProduct(Refinement product)
    {
        this.product = product;
        // Hides the bar and resets it to zero until UpdateProgress sees a positive fill.
        SetProgressBarEnabled(false);
    }

    public void Clear()
    {
        product = null;
    }

    private void UpdateProgress()
    {
        if (null == m_ProgressBar || null == m_TimerDisplay || m_TimerDisplay.timer == null)
            return;

        if (!m_TimerDisplay.Active)
            return;

        if (m_SpeedupCostText)
        {
            // A cost of 0 shows localized free text instead of the number.
            m_SpeedupCostText.text = m_TimerDisplay.timer.SpeedupCost == 0 ? TextManager.Instance.GetText("speedup_cost-free") : m_TimerDisplay.timer.SpeedupCost.ToString();
        }

        float progress = m_TimerDisplay.timer.Progress;
        // Progress at or above 1 shows an empty bar: 0.4 fills 40%, but 1.0 fills nothing.
        m_ProgressBar.fillAmount = (1f <= progress) ? 0f : progress;
        if (0f < m_ProgressBar.fillAmount && !IsProgressBarEnabled())
            SetProgressBarEnabled(true);


    }

    bool IsProgressBarEnabled()
    {
        // The bar's parent object is what gets toggled, so its active flag stands for the bar's
        // visibility.
        return (m_ProgressBar && m_ProgressBar.transform.parent.gameObject.activeSelf);
    }

    void SetProgressBarEnabled(bool value)
    {
        if (null == m_ProgressBar)
            return;

        m_ProgressBar.transform.parent.gameObject.SetActive(value);

        if (!value)
            m_ProgressBar.fillAmount = 0f;
    }

    void Update()
    {
        UpdateProgress();
    }

    public void OnSpeedupClick()
    {
        if (null == m_TimerDisplay || m_TimerDisplay.timer == null || product == null)
            return;

        if (m_SlotQueueController == null || !m_SlotQueueController.collectEnabled)
        {
            TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.PRODUCT_SLOT_COLLECT_NOT_ALLOWED);
            return;
        }

        Refinement refinement = this.product;
        if (Currency.Instance.CanAffordPremium(m_TimerDisplay.timer.SpeedupCost))
        {
            TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.PRODUCT_SLOT_SPEEDUP);
            Currency.Instance.DeductPremium(m_TimerDisplay.timer.SpeedupCost, Currency.GemSpendType.ProductSpeedup);
            // Read before Complete, so the event reports the time that was skipped.
            int secondsLeft = (int)m_TimerDisplay.timer.timeLeft;
            m_TimerDisplay.timer.Complete();
            OnSpeedup(refinement, true, 0, secondsLeft);
        }
        else
        {
            FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-not_enough_premiumCurrency"),
                new Vector2(Screen.width * 0.5f, Screen.height * 0.8f), 100f, 2f);
            // For example, 30 premium against a cost of 50 reports -20.
            int remaining = Currency.Instance.PremiumCurrency - m_TimerDisplay.timer.SpeedupCost;
            OnSpeedup(refinement, false, remaining, (int)m_TimerDisplay.timer.timeLeft);
        }
    }

    public bool IsVisible()
    {
        return m_TimerDisplay && m_TimerDisplay.gameObject.activeSelf;
    }

    public void Show(bool value)
    {
        // A request to show is turned into hide unless a timer is attached and running.
        if (null == m_TimerDisplay || m_TimerDisplay.timer == null || !m_TimerDisplay.timer.isRunning)
            value = false;

        if (m_TimerDisplay)
            m_TimerDisplay.gameObject.SetActive(value);

        if (m_SpeedupButton)
            m_SpeedupButton.gameObject.SetActive(value);

        SetProgressBarEnabled(value);
    }
}
