/*
 * Fills in one star-tier row once, in Start. It shows the configured rating threshold for tier
 * m_TierIndex and tints its box by whether the player's current star rating has reached that tier.
 * It shows that many stars, white when reached and translucent gray otherwise. Nothing updates
 * after Start.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HotelStarRatingThresholdBar : MonoBehaviour
{
    /// <summary>
    /// Components are written on a 0–255 scale and divided by 255 into Unity's 0–1 color range.
    /// </summary>
    private readonly Color COLOR_TIER_EXCEEDED = new Color(186.0f, 249.0f, 113.0f, 255.0f) / 255.0f;
    private readonly Color COLOR_TIER_NOT_EXCEEDED = new Color(254.0f, 248.0f, 233.0f, 255.0f) / 255.0f;
    private readonly Color COLOR_GRAY_TRANSLUCENT = new Color(128.0f, 128.0f, 128.0f, 128.0f) / 255.0f;

    [SerializeField]
    private Image[] m_Stars;
    [SerializeField]
    private Image m_ThresholdBox;
    [SerializeField]
    private TMP_Text m_Threshold;
    [SerializeField]
    private int m_TierIndex;

    void Start()
    {
        float currentRating = ProgressionModel.Instance.currentHotelStarRating;

        // The threshold array is zero-based while tiers count from 1, so tier 1 reads element 0.
        int thresholdValue = GameConfig.Instance.hotel_star_threshold[m_TierIndex - 1];
        m_Threshold.text = thresholdValue.ToString();

        // Example: a rating of 2.5 reaches tiers 1 and 2 but not tier 3.
        bool ratingExceeded = currentRating >= m_TierIndex;

        // change color to show that rating has been exceeded
        m_ThresholdBox.color = (ratingExceeded ? COLOR_TIER_EXCEEDED : COLOR_TIER_NOT_EXCEEDED);

        // Needs m_Stars to hold at least MAX_HOTEL_STARS images; tier 3 shows stars 0–2 and hides
        // the rest.
        for (int i = 0; i < GameConfig.MAX_HOTEL_STARS; i++)
        {
            m_Stars[i].gameObject.SetActive(i < m_TierIndex);
            m_Stars[i].color = ratingExceeded ? Color.white : COLOR_GRAY_TRANSLUCENT;
        }
    }
}
