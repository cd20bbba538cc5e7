/*
 * Fills one reward card. Every reward shows its amount as "x" followed by the number, and coin and
 * premium rewards show an icon loaded from Resources. Photo-fragment rewards switch to the
 * fragment image, set the guest's fragment icon, and choose a frame sprite from the guest's rarity
 * in the game config.
 */
using UnityEngine;
using UnityEngine.UI;

using CollectionExtensions;

using TMPro;

public class GachaRewardWidget : MonoBehaviour 
{
    [SerializeField] private Image m_FragmentImage;
    [SerializeField] private Image m_FragmentGuestImage;
    [SerializeField] Image m_RewardImage;
    [SerializeField] TMP_Text m_RewardAmtText;

    public Image fragmentImage
    {
        get { return m_FragmentImage; }
    }

    public void SetGachaReward(Gacha.GachaReward reward)
    {
        // Sets the default layout for currency rewards; the fragment branch below swaps which
        // image is shown.
        m_RewardImage.gameObject.SetActive(true);
        m_FragmentImage.gameObject.SetActive(false);

        m_RewardAmtText.text = "x" + reward.amount;

        if (reward.rewardType == Gacha.GachaRewardType.COIN)
        {
            m_RewardImage.sprite = Resources.Load<Sprite>("icon-coin");
        }
        else if (reward.rewardType == Gacha.GachaRewardType.PREMIUM_CURRENCY)
        {
            m_RewardImage.sprite = Resources.Load<Sprite>("icon-diamond");
        }
        else if (reward.rewardType == Gacha.GachaRewardType.PHOTO_FRAGMENT)
        {
            m_RewardImage.gameObject.SetActive(false);
            m_FragmentImage.gameObject.SetActive(true);

            Gacha.GachaFragmentReward fragmentReward = (Gacha.GachaFragmentReward)reward;

            GuestStaticData staticGuestData = GuestStaticData.Get(fragmentReward.guestId);
            m_FragmentGuestImage.sprite = Resources.Load<Sprite>(staticGuestData.fragmentIconName);

            // The config text is parsed case-insensitively into RarityType. A missing key falls
            // back to the name Invalid, and text matching no enum name makes Enum.Parse throw.
            string rarity = GameConfig.Instance.guest_rarity[staticGuestData.rarity].GetAs<string>("guest_rarity", GuestStaticData.RarityType.Invalid.ToString());
            GuestStaticData.RarityType rarityType = (GuestStaticData.RarityType)System.Enum.Parse(typeof(GuestStaticData.RarityType), rarity, ignoreCase: true);
            string frameName = GuestStaticData.GetFragmentFrameImageNameByRarityType(rarityType);

            m_FragmentImage.sprite = Resources.Load<Sprite>(frameName);
        }
        
    }
}
