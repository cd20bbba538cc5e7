/*
 * Runs a one-shot token gacha window that pays out one photo fragment for a guest chosen at random
 * from a given pool. Initialize stores the token cost and guest pool and fills the guest widgets.
 * ClickToken checks funds, grants the fragment, deducts the tokens and shows a reward widget.
 * ClickAny acts only after that attempt has ended. It sends the fragment image flying to the guest
 * book button, which bumps when it arrives, and then closes the window. Close raises OnClose with
 * this window.
 */
using DG.Tweening;

using System;
using System.Collections.Generic;
using System.Linq;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class SpecialGachaWindow : MonoBehaviour
{
	/// <summary>
	/// Starts with a no-op handler so Close can invoke it when nobody has subscribed.
	/// </summary>
	public event Action<SpecialGachaWindow> OnClose = (_a) => { };

	[SerializeField]
	private TMP_Text m_HeaderText = null;

	[SerializeField]
	private TMP_Text m_TokenCountText = null;
	/// <summary>
	/// The same value is shown as the price and deducted from the social currency.
	/// </summary>
	private int m_TokenCount = 0;

	[SerializeField]
	private GuestBookGuestWidget[] m_GuestWidgets = null;
	/// <summary>
	/// Initialize appends to this list, so calling it twice doubles the pool.
	/// </summary>
	private List<GuestStaticData> m_GuestList = new List<GuestStaticData>();

	[SerializeField]
	private GachaRewardWidget m_RewardWidgetPrefab = null;
	[SerializeField]
	private RectTransform m_RewardWidgetContainerTransform = null;
	[SerializeField]
	private Button m_GachaButton = null;
	private GachaRewardWidget m_RewardWidget = null;

	/// <summary>
	/// Gates the two click handlers: ClickToken stops once it is set and ClickAny waits until it is
	/// set. Every failure path sets it too, so a tap anywhere still closes the window.
	/// </summary>
	private bool m_HasCollectedReward = false;

	public void Initialize(int tokenCount, List<GuestStaticData> guestList)
	{
		m_TokenCount = tokenCount;
		m_GuestList.AddRange(guestList);

		m_HeaderText.text = TextManager.Instance.GetText("floor-unlock_title");
		m_TokenCountText.text = "x" + tokenCount.ToString();

		PopulateGuestList(guestList);
	}

	/// <summary>
	/// Needs at least as many widgets as guests, or indexing m_GuestWidgets throws; any extra
	/// widgets are left untouched.
	/// </summary>
	void PopulateGuestList(List<GuestStaticData> guestList)
	{
		int guestCount = guestList.Count;
		for (int i = 0; guestCount > i; ++i)
		{
			var widget = m_GuestWidgets[i];
			widget.Initialize(guestList[i], null);
			widget.state = GuestBookGuestWidget.State.Unlocked_Visited;
		}
	}

	public void ClickToken()
	{
		if (m_HasCollectedReward)
			return;

		// Without enough tokens nothing is granted, but the window is marked done so the next tap
		// closes it.
		if (!Currency.Instance.CanAffordSocialCurrency(m_TokenCount))
		{
			Debug.LogWarning("Not enough social tokens.");
			m_HasCollectedReward = true;
			return;
		}

		// The pick is made only from guest ids passed to Initialize, and each pick is one
		// fragment.
		var allGuestId = m_GuestList.Select((x) => { return x.guestId; }).ToArray();
		if (allGuestId.Length == 0)
		{
			Debug.LogWarning("Invalid guest pool size.");
			m_HasCollectedReward = true;
			return;
		}

		var fragmentCount = 1;
		var rewardGuestId = allGuestId.Random();
		var gachaFragmentReward = new Gacha.GachaFragmentReward(Gacha.GachaRewardType.PHOTO_FRAGMENT, fragmentCount, rewardGuestId);
		if (gachaFragmentReward == null)
		{
			Debug.LogWarning("Missing gacha reward.");
			m_HasCollectedReward = true;
			return;
		}

		var guestData = GuestData.New(rewardGuestId);
		if (guestData == null)
		{
			Debug.LogWarning("Missing guest data with id = " + rewardGuestId);
			m_HasCollectedReward = true;
			return;
		}

		// The fragment is added and the button hidden before the tokens are deducted, so a second
		// tap cannot start another draw.
		guestData.AddFragmentInventory(fragmentCount);
		m_GachaButton.gameObject.SetActive(false);
		Currency.Instance.DeductSocialCurrency(m_TokenCount);
		ShowReward(gachaFragmentReward);
	}

	public void ClickAny()
	{
		if (!m_HasCollectedReward)
			return;

		// When ShowReward bailed out because the prefab was missing, m_RewardWidget is still null,
		// so the window closes with no flight animation.
		if (m_RewardWidget && m_RewardWidget.fragmentImage)
		{
			RewardCollectionEffect.Instance.AnimateFragmentFliesToGuestBook(
				m_RewardWidget.fragmentImage.gameObject,
				1.0f,
				m_RewardWidget.transform.position,
				HUDElementsVisibilityManager.Instance.guestBookButton.transform,
				BumpGuestBookButton);
		}

		Close();
	}

	/// <summary>
	/// The amount is ignored. The button snaps to zero scale and tweens back to its earlier scale
	/// over 0.5 s with an elastic ease. Goto skips the first 0.05 s and keeps it playing.
	/// </summary>
	void BumpGuestBookButton(int amount)
	{
		var buttonTransform = HUDElementsVisibilityManager.Instance.guestBookButton.transform;
		var targetScale = buttonTransform.localScale;
		buttonTransform.localScale = Vector3.zero;
		const float kTargetDurationSeconds = 0.5f;
		buttonTransform.DOScale(targetScale, kTargetDurationSeconds).SetEase(Ease.OutElastic, 1.0f).Goto(kTargetDurationSeconds * 0.1f, true);
	}

	void ShowReward(Gacha.GachaReward reward)
	{
		if (null == m_RewardWidgetPrefab)
		{
			Debug.LogWarning("Missing prefab");
			m_HasCollectedReward = true;
			return;
		}

		m_RewardWidget = Instantiate(m_RewardWidgetPrefab);
		m_RewardWidget.SetGachaReward(reward);
		// worldPositionStays is false, so the prefab's local layout is kept under the container.
		m_RewardWidget.transform.SetParent(m_RewardWidgetContainerTransform, false);

		m_HasCollectedReward = true;
	}

	public void Close()
	{
		var closeCallback = OnClose;
		OnClose = null;
		closeCallback(this);
	}
}
