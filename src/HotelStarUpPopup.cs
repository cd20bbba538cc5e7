/*
 * Fills a star-up news popup with localized congratulation and news texts and the hotel name, and
 * chooses a subtitle from the new star count. HandleAnimationComplete dispatches the news
 * animation tutorial event and shows the popup's close button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class HotelStarUpPopup : MonoBehaviour
{
	[SerializeField]
	private TMP_Text m_CongratsText = null;
	[SerializeField]
	private TMP_Text m_HotelNameText = null;
	[SerializeField]
	private TMP_Text m_NewsNameText = null;
	[SerializeField]
	private TMP_Text m_NewsTitleText = null;
	[SerializeField]
	private TMP_Text m_NewsSubtitleText = null;

	public void Initialize(int nextStar)
	{
		string name = ProgressionModel.Instance.hotelName;
		string title = TextManager.Instance.GetText("popup-hotel_starup-news_title");
		m_CongratsText.text = TextManager.Instance.GetText("popup-hotel_starup-congrats");
		m_HotelNameText.text = name;
		m_NewsNameText.text = TextManager.Instance.GetText("popup-hotel_starup-news_name");
		// The localized title is used as a format string with the hotel name as its argument.
		m_NewsTitleText.text = string.Format(title, name);
		// A count of 1 uses the first subtitle key, counts above 1 use the second key, and 0 or
		// less leaves the subtitle empty.
		if (1 == nextStar)
		{
			string subtitle = TextManager.Instance.GetText("popup-hotel_starup-news_subtitle_1");
			m_NewsSubtitleText.text = string.Format(subtitle, nextStar);
		}
		else if (1 < nextStar)
		{
			string subtitle = TextManager.Instance.GetText("popup-hotel_starup-news_subtitle_2");
			m_NewsSubtitleText.text = string.Format(subtitle, nextStar);
		}
		else
		{
			m_NewsSubtitleText.text = string.Empty;
		}
	}

	public void HandleAnimationComplete()
	{
		// Show close button.
		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.NEWSPAPER_ANIMATION_COMPLETED);
		PopUpController.Instance.ShowCloseButton(true);
	}
}
