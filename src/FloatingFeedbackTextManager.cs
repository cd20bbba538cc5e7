/*
 * Shows one floating message on a UI canvas through a static Instance, which Start assigns before
 * deactivating the GameObject. ShowText converts a screen point (the centre by default) to the
 * parent's local space, places the text there, and tweens it upward while scaling it from zero to
 * full size. When that sequence ends, the text shrinks to zero over 0.15 s and deactivates. Each
 * call first resets tweens, color and scale, so a new message replaces one that is still
 * animating.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

[RequireComponent(typeof(TMP_Text), typeof(CanvasGroup))]
public class FloatingFeedbackTextManager : MonoBehaviour
{
	private CanvasGroup m_CanvasGroup;

	private TMP_Text m_TMPMessageText;

    /// <summary>
    /// Set in Start and cleared by StaticClean; null until this component's Start has run.
    /// </summary>
    public static FloatingFeedbackTextManager Instance;

	[SerializeField]
	private Color m_TextColor = Color.white;

	[StaticCleanAttribute]
	public static void StaticClean()
	{
		Instance = null;
	}

	public string messageText
	{
		get
		{
			return m_TMPMessageText.text;
		}
		set
		{
			m_TMPMessageText.text = value;
		}
	}

	public CanvasGroup canvasGroup
	{
		get
		{
			// Cached on first access.
			if (null == m_CanvasGroup)
			{
				m_CanvasGroup = GetComponent<CanvasGroup>();
			}

			return m_CanvasGroup;
		}
	}

	private void Awake()
	{
		m_TMPMessageText = GetComponent<TMP_Text>();	
	}

	private void Start()
	{
		Instance = this;
		m_TMPMessageText.enabled = true;
		// Hidden until ShowText activates it; Instance is assigned first, so callers can still
		// reach it.
		gameObject.SetActive(false);
	}

	public void ShowNotEnoughSC1Text()
	{
		string notEnoughSoftCurrency1Text = TextManager.Instance.GetText("floating_text-not_enough_softCurrency1");
		string currencyName = TextManager.Instance.GetText("name_soft_currency1");
		// The looked-up text serves as a format string, with the currency name as its only
		// argument.
		string text = string.Format(notEnoughSoftCurrency1Text, currencyName);
		ShowText(text);
	}

	public void ShowNotEnoughFCText()
	{
		string notEnoughFriendCurrency = TextManager.Instance.GetText("floating_text-not_enough_friend_currency");
		string currencyName = TextManager.Instance.GetText("name_friend_currency");
		string text = string.Format(notEnoughFriendCurrency, currencyName);
		ShowText(text);
	}

	public void ShowText(string text, float floatingDistance = 100, float time = 2)
	{
		ShowText(text, new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), floatingDistance, time);
	}

	public void ShowText(string text, Vector2 center, float floatingDistance = 100, float time = 2)
	{
		gameObject.SetActive(true);
		Reset();
		Vector2 localPoint;
		Transform floatTextTransform = transform;
		// A null camera suits a screen-space overlay canvas; the parent must have a RectTransform.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(floatTextTransform.parent.GetComponent<RectTransform>(), center, null, out localPoint);
		floatTextTransform.localPosition = localPoint;
		// With time 0 or less the text appears at full scale with no tween and stays until the
		// next call resets it.
		if (time > 0)
		{
			Sequence seq = DOTween.Sequence();
			Vector3 desiredPosition = floatTextTransform.localPosition + new Vector3(0, floatingDistance);
			// OnComplete and OutBack apply to the whole sequence: a rise lasting time seconds,
			// joined with a 0.25 s scale-up.
			seq.Append(floatTextTransform.DOLocalMove(desiredPosition, time)).OnComplete(OnComplete).Join(floatTextTransform.DOScale(Vector3.one, 0.25f)).SetEase(Ease.OutBack);
			seq.Play();
		}
		else
		{
			floatTextTransform.localScale = Vector3.one;
		}

		messageText = text;

		// Draws the text above its siblings.
		floatTextTransform.SetAsLastSibling();
	}

	private void OnComplete()
	{
		// Kills any remaining tweens on the transform before the shrink starts.
		transform.DOKill();
		transform.DOScale(Vector3.zero, 0.15f).SetEase(Ease.OutQuad).OnComplete(OnComplete2);
	}

	private void OnComplete2()
	{
		Reset();
		gameObject.SetActive(false);
	}

	private void Reset()
	{
		transform.DOKill();
		m_TMPMessageText.color = m_TextColor;
		transform.localScale = Vector3.zero;
	}
}
