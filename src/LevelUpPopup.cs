/*
 * Shows the level-up screen and its rewards. Start sets the level texts, plays the level-up sound,
 * creates the shared background if none exists, and subscribes DismissPopup to popup dismissal.
 * SetReward builds one slot per reward and records each slot and reward type. DismissPopup
 * unsubscribes, plays a collection effect from each slot by reward type, then dismisses the popup.
 * OnDestroy destroys the shared background.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelUpPopup : MonoBehaviour
{
	public ProductTooltip productTooltip;
	public SimpleTooltip basicTooltip;
	public GameObject message;
	public GameObject levelNumber;
	public GameObject levelupPopupBackground;
	public Transform resourceScrollView;

	int currentIconSet;

	LevelUpReward levelupRewards;
	/// <summary>
	/// Filled in step with m_ResourceSlotTransforms in SetReward, so index i in both lists refers
	/// to the same reward; DismissPopup depends on that.
	/// </summary>
	List<LevelUpReward.RewardType> rewardTypes = new List<LevelUpReward.RewardType>();

	/// <summary>
	/// Static so that all popups share one background; Start creates it only when it is null, and
	/// StaticClean resets the reference.
	/// </summary>
	static GameObject levelupPopupBackgroundInstance;

	GameObject m_LevelUpResourceSlotPrefab;

	List<Transform> m_ResourceSlotTransforms;

	[StaticClean]
	public static void StaticClean()
	{
		levelupPopupBackgroundInstance = null;
	}

	void Awake()
	{
		// SetReward uses both the prefab and the list, so it must run after Awake.
		m_LevelUpResourceSlotPrefab = Resources.Load<GameObject>("LevelUpResourceSlot");
		m_ResourceSlotTransforms = new List<Transform>();
	}

	void Start()
	{
		if (levelupPopupBackgroundInstance == null)
		{
			levelupPopupBackgroundInstance = GameObject.Instantiate(levelupPopupBackground) as GameObject;
		}

		if (message.GetComponent<TMP_Text>())
		{
			message.GetComponent<TMP_Text>().text = "Level";
		}

		if (levelNumber.GetComponent<TMP_Text>())
		{
			levelNumber.GetComponent<TMP_Text>().text = ProgressionModel.Instance.currentLevel.ToString();
		}

		SoundManager.DispatchSoundEvent(SoundManager.SoundEvent.LEVEL_UP);

		// The subscription is removed again at the start of DismissPopup.
		PopUpController.Instance.OnPopupDismiss += DismissPopup;
	}

	public void animationComplete()
	{
		PopUpController.Instance.ShowCloseButton(true);
	}

	public void DismissPopup()
	{
		PopUpController.Instance.OnPopupDismiss -= DismissPopup;

		int resourcesCount = m_ResourceSlotTransforms.Count;
		for (int i = 0; i < resourcesCount; ++i)
		{
			Transform t = m_ResourceSlotTransforms[i];
			if (rewardTypes[i] == LevelUpReward.RewardType.SOFT_CURRENCY_1)
			{
				RewardCollectionEffect.Instance.AnimateCollectingSoftCurrency1(levelupRewards.SoftCurrency1, t.transform.position);
			}
			else if (rewardTypes[i] == LevelUpReward.RewardType.PREMIUM_CURRENCY)
			{
				RewardCollectionEffect.Instance.AnimateCollectingPremiumCurrency(levelupRewards.PremiumCurrency, t.transform.position);
			}
			else if (rewardTypes[i] == LevelUpReward.RewardType.PRODUCTS)
			{
				// The product id is read back from the slot's tooltip trigger. Every matching pair
				// in rewardProducts animates its quantity from the slot at half the slot's scale.
				var tooltipTrigger = t.GetComponentInChildren<ProductTooltipTrigger>(true);
				int rewardProductId = tooltipTrigger.id;
				List<Tuple<int, int>> rewardProductsList = levelupRewards.rewardProducts;
				foreach (Tuple<int, int> pair in rewardProductsList)
				{
					if (rewardProductId == pair.Item1)
					{
						RewardCollectionEffect.Instance.AnimateCollectingProduct(rewardProductId, pair.Item2, t.transform.position, t.transform.localScale * .5f);
					}
				}
			}
		}

		PopUpController.Instance.DismissPopup();
	}

	void OnDestroy()
	{
		// Destroys the shared background whenever this popup is destroyed.
		GameObject.Destroy(levelupPopupBackgroundInstance);
	}

	public void SetReward(LevelUpReward levelUpReward)
	{
		levelupRewards = levelUpReward;
		List<LevelUpReward.RewardInfo> rewards = levelUpReward.GetRewardsIconsAndDescriptions();

		int rewardsCount = rewards.Count;
		rewardTypes.Clear();
		m_ResourceSlotTransforms.Clear();
		for (int i = 0; i < rewardsCount; ++i)
		{
			Transform newSlot = GameObject.Instantiate(m_LevelUpResourceSlotPrefab).transform;
			// Children are found by the names "Icon" and "Text", so the slot prefab must contain
			// both.
			Transform icon = newSlot.FindChild("Icon");
			Transform itemNameText = newSlot.FindChild("Text");
			m_ResourceSlotTransforms.Add(newSlot);

			newSlot.SetParent(resourceScrollView);
			newSlot.localScale = Vector3.one;
			icon.GetComponent<Image>().sprite = rewards[i].sprite;
			itemNameText.GetComponent<TMP_Text>().text = rewards[i].name;

			if (string.IsNullOrEmpty(rewards[i].tooltip))
			{
				// A reward with no tooltip text gets a product tooltip keyed by its typeId; one
				// with text gets a simple text tooltip instead.
				var productTrigger = icon.GetComponent<ProductTooltipTrigger>();
				productTrigger.enabled = true;
				productTrigger.id = rewards[i].typeId;
				productTrigger.productInfoPopupManager = productTooltip;
			}
			else
			{
				var tooltipTrigger = icon.GetComponent<TooltipTrigger>();
				tooltipTrigger.enabled = true;
				tooltipTrigger.text = rewards[i].tooltip;
				tooltipTrigger.productInfoPopupManager = basicTooltip;
			}

			rewardTypes.Add(rewards[i].type);
		}
	}
}
