/*
 * Keeps the soft and premium currency labels in step with the Currency singleton and plays spend
 * sounds when a balance drops. The bump methods pop an icon up from zero scale with an elastic
 * tween and advance its child label by the gained amount, capped at the real balance.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class CurrencyPanel : MonoBehaviour
{
	public Transform soft1;

	public Transform hard;

	public TMP_Text soft1Text;

	public TMP_Text hardText;

	/// <summary>
	/// When false, currency change events neither play sounds nor update text.
	/// </summary>
	public bool updatingPanel = true;

	public void Initialize()
	{
		Currency.Instance.OnCurrencyChanged -= this.HandleCurrency_OnCurrencyChanged;
		Currency.Instance.OnCurrencyChanged += this.HandleCurrency_OnCurrencyChanged;
		// Fills both labels right after subscribing; Max with delta 0 matches no spend case, so no
		// sound plays.
		HandleCurrency_OnCurrencyChanged(Currency.Type.Max, 0);
	}

	private void HandleCurrency_OnCurrencyChanged(Currency.Type currencyType, int deltaAmount)
	{
		if (!updatingPanel)
		{
			return;
		}

		// Only decreases make a sound; gains just refresh the text.
		if (0 > deltaAmount)
		{
			switch (currencyType)
			{
				case Currency.Type.Soft1:
					SoundManager.DispatchSoundEvent(SoundManager.SoundEvent.SOFT_CURRENCY_SPENT);
					break;
				case Currency.Type.Premium:
					SoundManager.DispatchSoundEvent(SoundManager.SoundEvent.PREMIUM_CURRENCY_SPENT);
					break;
				case Currency.Type.Social:
					// Not supported right now
					break;
			}		
		}

		if (soft1Text)
		{
			soft1Text.text = Currency.Instance.SoftCurrency1.ToString();		
		}

		if (hardText)
		{
			hardText.text = Currency.Instance.PremiumCurrency.ToString();		
		}
	}

	public void BumpSoftCurrency1(int amount)
	{
		if (null == soft1)
		{
			return;
		}

		// Completing the old tweens first restores full scale before it is read as the new tween's
		// target.
		ClearTweensOnTarget(soft1.transform);

		Vector3 originalScale = soft1.localScale;
		soft1.transform.localScale = Vector3.zero;

		// Goto(0.05f, true) jumps 0.05 s into the 0.5 s elastic pop and plays on from there.
		soft1.transform.DOScale(originalScale, 0.5f).SetEase(Ease.OutElastic, 1f).Goto(0.05f, true);

		if ((bool)soft1.GetComponentInChildren<TMP_Text>())
		{
			// E.g. label 90, amount 20 and balance 100 show 100; the label must hold a plain
			// integer for int.Parse.
			soft1.GetComponentInChildren<TMP_Text>().text = Mathf.Min(int.Parse(soft1.GetComponentInChildren<TMP_Text>().text) + amount, Currency.Instance.SoftCurrency1) + "";
		}
	}

	public void BumpPremiumCurrency(int amount)
	{
		if (null == hard)
		{
			return;
		}

		ClearTweensOnTarget(hard.transform);

		Vector3 originalScale = hard.transform.localScale;
		hard.transform.localScale = Vector3.zero;

		hard.transform.DOScale(originalScale, 0.5f).SetEase(Ease.OutElastic, 1f).Goto(0.05f, true);
		if ((bool)hard.GetComponentInChildren<TMP_Text>())
		{
			hard.GetComponentInChildren<TMP_Text>().text = Mathf.Min(int.Parse(hard.GetComponentInChildren<TMP_Text>().text) + amount, Currency.Instance.PremiumCurrency) + "";
		}
	}

	private void ClearTweensOnTarget(object target)
	{
		// Passing true limits the lookup to playing tweens; Kill(true) completes each tween before
		// killing it.
		var existingTweens = DOTween.TweensByTarget(target, true);
		if (null == existingTweens)
		{
			return;
		}

		foreach(var tween in existingTweens)
		{
			tween.Kill(true);
		}
	}
}
