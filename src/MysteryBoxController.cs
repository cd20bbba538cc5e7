using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The opened mystery box: shows the box's rewards until the player closes it, then raises
/// OnClose. Granting the rewards is the opener's job.
/// </summary>
public class MysteryBoxController : MonoBehaviour
{
	[SerializeField] GameObject m_Panel;
	[SerializeField] TMP_Text m_RewardsText;
	[SerializeField] Button m_CloseButton;

	public event Action OnClose = delegate { };

	void Awake()
	{
		if (m_CloseButton)
			m_CloseButton.onClick.AddListener(Close);
	}

	public void OpenSingleReward(MysteryBox mysteryBox)
	{
		Open(new[] { mysteryBox.GetSingleReward() });
	}

	public void OpenMultipleRewards(MysteryBox mysteryBox)
	{
		Open(mysteryBox.GetMultipleRewards());
	}

	void Open(MysteryBox.Reward[] rewards)
	{
		if (m_RewardsText)
		{
			m_RewardsText.text = string.Join("\n", rewards.Where(r => null != r && r.IsValid()).Select(r => DescribeReward(r)).ToArray());
		}
		if (m_Panel)
			m_Panel.SetActive(true);
	}

	static string DescribeReward(MysteryBox.Reward reward)
	{
		if (MysteryBox.RewardType.Currency == reward.type)
			return "+" + reward.amount + " " + (MysteryBox.CurrencyType)reward.typeId;
		return "+" + reward.amount + " " + reward.type;
	}

	public void Close()
	{
		if (m_Panel)
			m_Panel.SetActive(false);
		OnClose();
	}
}
