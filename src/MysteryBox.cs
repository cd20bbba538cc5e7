/*
 * Builds mystery box rewards and rolls their kind and amount. GetRandomMysteryReward draws a
 * RewardType by weights from config settings. AddRewardType and WithRewardType turn a type and
 * typeId into a Reward whose amount comes from CalculateBonusAmount: one for decorations and
 * fragments, and for currency a value from config multipliers, a random premium range or the
 * player's level data. Callers read back the first reward or all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MysteryBox
{
	private List<Reward> m_Rewards = new List<Reward>();

	public enum RewardType
	{
		None,
		Currency,
		Decoration,
		PhotoFragment,
		Max
	}

	public enum CurrencyType
	{
		/// <summary>
		/// Starts at 1, so every currency typeId passes the above-zero typeId check in IsValid.
		/// </summary>
		SoftCurrency1_1 = 1,
		SoftCurrency1_2,
		PremiumCurrency,
		FriendCurrency,
		Xp_1,
		Xp_2,
		Max
	}

	[Serializable]
	public class Reward
	{
		public RewardType type;
		public int typeId;
		public int amount;

		public Reward(RewardType type, int typeId, int amount)
		{
			this.type = type;
			this.typeId = typeId;
			this.amount = amount;
		}

		public bool IsValid()
		{
			// Only types strictly between None and Max are valid.
			if (RewardType.None >= this.type || RewardType.Max <= this.type)
			{
				return false;
			}

			if (0 >= this.typeId)
			{
				return false;
			}

			if (0 >= this.amount)
			{
				return false;
			}

			return true;
		}

	}


	public MysteryBox()
	{
	}

	/// <summary>
	/// Returns this so calls can be chained.
	/// </summary>
	public MysteryBox AddRewardType(RewardType type, int typeId)
	{
		int amount = CalculateBonusAmount(type, typeId);
		Reward reward = new Reward(type, typeId, amount);
		m_Rewards.Add(reward);

		return this;
	}

	public Reward GetSingleReward()
	{
		// Null when no reward was added.
		return m_Rewards.FirstOrDefault();
	}

	public Reward[] GetMultipleRewards()
	{
		return m_Rewards.ToArray();
	}

	public static MysteryBox WithRewardType(RewardType type, int typeId)
	{
		MysteryBox mysteryBox = new MysteryBox();
		mysteryBox.AddRewardType(type, typeId);

		return mysteryBox;
	}

	private static int CalculateCurrencyBonusAmount(CurrencyType type, int baseAmount)
	{
		float multiplier = 0;

		switch (type)
		{
			case CurrencyType.SoftCurrency1_1:
				multiplier = GameConfig.Instance.settings.GetAsFloat("slot_soft_currency1_01_multiplier");
				// Gives the extra above the base: a base of 100 with multiplier 1.5 yields
				// ceil(150 - 100) = 50.
				return Mathf.CeilToInt((baseAmount * multiplier) - baseAmount);

			case CurrencyType.SoftCurrency1_2:
				multiplier = GameConfig.Instance.settings.GetAsFloat("slot_soft_currency1_02_multiplier");
				return Mathf.CeilToInt((baseAmount * multiplier) - baseAmount);

			case CurrencyType.Xp_1:
				multiplier = GameConfig.Instance.settings.GetAsFloat("slot_xp_01_multiplier");
				return Mathf.CeilToInt((baseAmount * multiplier) - baseAmount);

			case CurrencyType.Xp_2:
				multiplier = GameConfig.Instance.settings.GetAsFloat("slot_xp_02_multiplier");
				return Mathf.CeilToInt((baseAmount * multiplier) - baseAmount);

			case CurrencyType.PremiumCurrency:
				int min = GameConfig.Instance.settings.GetAs<string, object, int>("slot_premium_currency_min");
				int max = GameConfig.Instance.settings.GetAs<string, object, int>("slot_premium_currency_max");
				// The integer Random.Range excludes max, matching the half-open range in the log.
				int rand = UnityEngine.Random.Range(min, max);
				Debug.Log(string.Format("PC [{0}, {1}) => {2}", min, max, rand));
				return rand;

			case CurrencyType.FriendCurrency:
				int level = ProgressionModel.Instance.currentLevel;
				PlayerLevelStaticData levelData = PlayerLevelStaticData.Get(level);

				if (null == levelData)
				{
					// Without level data the reward falls back to 1.
					return 1;
				}

				int checkIn = UnityEngine.Random.Range(levelData.rewardFriendCurrencyMin, levelData.rewardFriendCurrencyMax);
				Debug.Log(string.Format("FC [{0}, {1}) => {2}", levelData.rewardFriendCurrencyMin, levelData.rewardFriendCurrencyMax, checkIn));
				return checkIn;

			default:
				Debug.LogWarning("Invalid currency type = " + type);
				break;
		}

		return 0;
	}

	private static int CalculateBonusAmount(RewardType type, int typeId)
	{
		switch (type)
		{
			case RewardType.Currency:
				// typeId is read as a CurrencyType, and the base amount passed is 0.
				return CalculateCurrencyBonusAmount((CurrencyType)typeId, 0);

			case RewardType.PhotoFragment:
				return 1;

			case RewardType.Decoration:
				return 1;

			default:
				Debug.LogWarning("Invalid reward type = " + type);
				break;
		}

		return 0;
	}

	/// <summary>
	/// The weight table has seven entries: the first is deco, the last is fragment and the ones
	/// between are currencies.
	/// </summary>
	public static RewardType GetRandomMysteryReward(bool includeDeco = true)
	{
		var percentages = new[]
		{
			includeDeco ? GameConfig.Instance.settings.GetAs<string, object, int>("slot_deco_percent") : 0,
			GameConfig.Instance.settings.GetAs<string, object, int>("slot_soft_currency1_01_percent"),
			GameConfig.Instance.settings.GetAs<string, object, int>("slot_soft_currency1_02_percent"),
			GameConfig.Instance.settings.GetAs<string, object, int>("slot_xp_01_percent"),
			GameConfig.Instance.settings.GetAs<string, object, int>("slot_xp_02_percent"),
			GameConfig.Instance.settings.GetAs<string, object, int>("slot_premium_currency_percent"),
			GameConfig.Instance.settings.GetAs<string, object, int>("slot_fragment_percent")
		};
			
		int index = RandomPercentageIndex(percentages);
		// Only the category is returned; which currency weight was hit is not passed on.
		RewardType random = 0 == index ? RewardType.Decoration : (percentages.Length - 1 == index ? RewardType.PhotoFragment : RewardType.Currency);

		// Deco has weight 0 when excluded, so it is never returned.
		if (false == includeDeco && RewardType.Decoration == random)
		{
			random = RewardType.Currency;
		}

		return random;
	}

	private static int RandomPercentageIndex(int[] percentages)
	{
		// Sum the elements up to the current index
		int[] percSum = new int[percentages.Length];
		int sum = 0;

		for (int i = 0; i < percentages.Length; i++)
		{
			sum += percentages[i];
			percSum[i] = sum;
		}

		// Get the sample
		int sample = UnityEngine.Random.Range(1, sum);

		// Find the first index of the sum >= sample
		int index = 0;
		for (; index < percSum.Length; index++)
		{
			if (percSum[index] >= sample)
			{
				break;
			}
		}

		return index;
	}
}
