/*
 * Fills a check-in panel from a Telegram. The star requirement becomes that many repeated sprite
 * tags, and the stay duration and contract reward become text. The sender's guest data supplies a
 * portrait and a rarity-based frame, both loaded from Resources by name. EnableSelectRoomButton
 * greys the button with a Grayscale material when disabling it and clears the material when
 * enabling it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OverviewRoomCheckInPanel : MonoBehaviour
{
    [SerializeField]
    Image m_GuestIcon;
    [SerializeField]
    Image m_GuestBorder;
    [SerializeField]
    Button m_SelectRoomButton;
    [SerializeField]
    TMP_Text m_StarRequirementText;
    [SerializeField]
    TMP_Text m_StayDurationText;
    [SerializeField]
    TMP_Text m_RewardText;
    public void SetWithTelegram(Telegram telegram)
    {
        // For a starRequirements of 3 this yields three consecutive <sprite=9> tags, and 0 yields
        // an empty string.
        var starString = string.Concat(Enumerable.Repeat("<sprite=9>", telegram.starRequirements).ToArray());
        m_StarRequirementText.text = starString;
        m_StayDurationText.text = $"Rent for: <size=+10>{telegram.GetStayDurationString()}</size>";
        m_RewardText.text = telegram.contractReward.ToString();
        SetGuest(telegram.senderId);
    }
    public void EnableSelectRoomButton(bool enable)
    {
        m_SelectRoomButton.image.material = enable ? null : Resources.Load<Material>("Grayscale");
        m_SelectRoomButton.enabled = enable;
    }

    public void SetGuest(int guestId)
    {
        var imageName = GuestStaticData.Get(guestId).portraitImageName;
        var icon = Resources.Load<Sprite>(imageName);
        m_GuestIcon.sprite = icon;
        var frameImageName = GuestStaticData.GetFrameImageNameByRarityType((GuestStaticData.RarityType)GuestStaticData.Get(guestId).rarity);
        var frameImage = Resources.Load<Sprite>(frameImageName);
        m_GuestBorder.sprite = frameImage;
    }
    void SetStarRating(int value)
    {

    }
    
}
