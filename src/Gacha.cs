using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using CollectionExtensions;

/// <summary>
/// Random prize draws. Each payment id is a row of GameConfig.gacha: how many rewards one draw
/// gives, and for each reward type its weight and amount. Photo fragments go only to guests of the
/// given floors, picked by their fragment drop percent.
/// </summary>
public static class Gacha
{
	public enum GachaRewardType
	{
		COIN,
		PREMIUM_CURRENCY,
		PHOTO_FRAGMENT,
	}

	public class GachaReward
	{
		public GachaRewardType rewardType;
		public int amount;

		public GachaReward(GachaRewardType rewardType, int amount)
		{
			this.rewardType = rewardType;
			this.amount = amount;
		}
	}

	public class GachaFragmentReward : GachaReward
	{
		public int guestId;

		public GachaFragmentReward(GachaRewardType rewardType, int amount, int guestId) : base(rewardType, amount)
		{
			this.guestId = guestId;
		}
	}

	/// <summary>
	/// Rolls the rewards of one draw; an unknown payment id gives none.
	/// </summary>
	public static List<GachaReward> GetGachaRewardsByFloor(int[] floorIds, int paymentId)
	{
		var rewards = new List<GachaReward>();

		Dictionary<string, object> config;
		if (null == GameConfig.Instance.gacha || !GameConfig.Instance.gacha.TryGetValue(paymentId, out config))
		{
			Debug.LogWarning("No gacha config for payment id " + paymentId);
			return rewards;
		}

		var guests = GuestStaticData.GetAll().Where(x => floorIds.Contains(x.unlockFloor)).ToList();

		int coinWeight = Mathf.Max(0, config.GetAs<int>("coin_weight", 0));
		int premiumWeight = Mathf.Max(0, config.GetAs<int>("premium_currency_weight", 0));
		// Without guests on those floors no fragment can be given, so that type drops out of the roll.
		int fragmentWeight = guests.Count > 0 ? Mathf.Max(0, config.GetAs<int>("photo_fragment_weight", 0)) : 0;
		int totalWeight = coinWeight + premiumWeight + fragmentWeight;

		int count = config.GetAs<int>("reward_count", 1);
		for (int i = 0; i < count && totalWeight > 0; ++i)
		{
			int roll = Random.Range(0, totalWeight);
			if (roll < coinWeight)
			{
				rewards.Add(new GachaReward(GachaRewardType.COIN, config.GetAs<int>("coin_amount", 0)));
			}
			else if (roll < coinWeight + premiumWeight)
			{
				rewards.Add(new GachaReward(GachaRewardType.PREMIUM_CURRENCY, config.GetAs<int>("premium_currency_amount", 0)));
			}
			else
			{
				rewards.Add(new GachaFragmentReward(GachaRewardType.PHOTO_FRAGMENT, config.GetAs<int>("photo_fragment_amount", 0), PickGuest(guests).guestId));
			}
		}

		return rewards;
	}

	/// <summary>
	/// Picks a guest weighted by fragment drop percent; with no positive percent, any guest alike.
	/// </summary>
	private static GuestStaticData PickGuest(List<GuestStaticData> guests)
	{
		float total = guests.Sum(x => Mathf.Max(0f, x.fragmentDropPercent));
		if (total <= 0f)
		{
			return guests[Random.Range(0, guests.Count)];
		}

		float roll = Random.Range(0f, total);
		for (int i = 0; i < guests.Count; ++i)
		{
			roll -= Mathf.Max(0f, guests[i].fragmentDropPercent);
			if (roll < 0f)
			{
				return guests[i];
			}
		}
		return guests[guests.Count - 1];
	}
}
