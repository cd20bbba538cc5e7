/*
 * Drives a counter widget for deco inventory: it shows "count/max", turns the count red when the
 * limit is reached, and switches between enabled and disabled upgrade visuals. The hint animation
 * is played only while the upgrade button is active, and stopping it also stops the particle
 * effect. The Animator is fetched lazily and cached on first use.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class DecoInventoryCounterWidget : MonoBehaviour
{
	[SerializeField]
	private TMP_Text m_CounterText = null;
	[SerializeField]
	private UIParticleSystem m_ParticleFX = null;
	[SerializeField]
	private Button m_UpgradeButton = null;
	[SerializeField]
	private Image m_BgImage = null;
	[SerializeField]
	private Image m_BgImageDisabled = null;
	private Animator m_Animator;

	public Animator animator
	{
		// The Animator is looked up once and cached; RequireComponent keeps one on the object.
		get { return m_Animator ?? (m_Animator = GetComponent<Animator>()); }
	}

	public void SetCounter(int count, int max)
	{
		string counterString = string.Empty;

		// At or over the limit only the count is coloured; for example 5 of 5 gives the red "5"
		// followed by "/5".
		if (max <= count)
		{
			Color color = Color.red;
			counterString = string.Format("<color={0}>{1}</color>/{2}", color.ToHex(), count, max);
		}
		else
		{
			counterString = string.Format("{0}/{1}", count, max);
		}

		m_CounterText.text = counterString;
	}

	public void SetUpgradeEnabled(bool value)
	{
		if (value)
		{
			m_BgImage.gameObject.SetActive(true);
			m_BgImageDisabled.gameObject.SetActive(false);

			m_UpgradeButton.gameObject.SetActive(true);
		}
		else
		{
			m_BgImage.gameObject.SetActive(false);
			m_BgImageDisabled.gameObject.SetActive(true);

			m_UpgradeButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Reads activeSelf, so it reflects the last SetUpgradeEnabled call even when a parent object
	/// is inactive.
	/// </summary>
	public bool IsUpgradeButtonEnabled()
	{
		return m_UpgradeButton.gameObject.activeSelf;
	}

	public void PlayUpgradeHintAnimation()
	{
		if (!IsUpgradeButtonEnabled())
		{
			return;
		}

		// The animator is re-enabled here because StopUpgradeHintAnimation disables it.
		animator.enabled = true;
		animator.Play("play_fx");
	}

	public void StopUpgradeHintAnimation()
	{
		animator.enabled = false;
		PlayParticleFX(false);
	}

	public void TriggerParticleFX()
	{
		PlayParticleFX(true);
	}

	/// <summary>
	/// With no particle system assigned, every call does nothing.
	/// </summary>
	public void PlayParticleFX(bool value)
	{
		if (null == m_ParticleFX)
		{
			return;
		}

		if (value)
		{
			// Clearing first restarts the effect from empty instead of adding to particles that
			// are still alive.
			m_ParticleFX.Clear();
			m_ParticleFX.Play();

		}
		else
		{
			m_ParticleFX.Stop();
		}
	}
}
