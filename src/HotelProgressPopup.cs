/*
 * Shows the hotel name, the total room star rating and a segmented progress bar measured against
 * GameConfig.hotel_star_threshold, and lets the player rename the hotel. Initialize labels the
 * threshold markers, reads the rating and name, and calls Refresh for a static view.
 * HandleAnimationCompleted instead restarts the bar from zero and fills it segment by segment in a
 * coroutine. Both views get the same 0 to 1 fill from CalculateFillAmount. Renaming swaps the name
 * label for an input field and writes the result to ProgressionModel.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HotelProgressPopup : MonoBehaviour
{
	[SerializeField]
	private TMP_Text m_NameText = null;
	[SerializeField]
	private TMP_InputField m_NameInputField = null;
	[SerializeField]
	private Button m_NameEditButton = null;
	[SerializeField]
	private TMP_Text m_RatingText = null;
	[SerializeField]
	private Image m_ProgressBarMaskImage = null;
	[SerializeField]
	private Image m_ProgressBarFillImage = null;
	[SerializeField]
	private Image m_ProgressPointerImage = null;
	[SerializeField]
	private TMP_Text m_TotalDiamondText = null;
	/// <summary>
	/// Marker 0 stands for zero stars and stays empty; marker i shows threshold i - 1.
	/// </summary>
	[SerializeField]
	private TMP_Text[] m_ProgressDiamondTexts = null;
	[SerializeField]
	private HotelProgressItemWidget[] m_ItemWidgets = null;

	/// <summary>
	/// Kept under a Debug header so it appears in the inspector; Initialize overwrites it with the
	/// real total and Refresh can be run from the Button attribute.
	/// </summary>
	[Header("Debug")]
	[SerializeField]
	private int m_TotalRoomRating = 0;

	private ProgressionModel progressModel;
	/// <summary>
	/// Held so that OnDestroy and the next step of the sequence can kill a running fill tween.
	/// </summary>
	private Tweener m_ProgressTweener;

	private void OnDestroy()
	{
		StopAllCoroutines();

		if (null != m_ProgressTweener)
		{
			m_ProgressTweener.Kill();
		}

		m_ProgressTweener = null;
	}

	public void Initialize(ProgressionModel progressModel)
	{
		int size = m_ProgressDiamondTexts.Length;
		int[] diamondRatings = GameConfig.Instance.hotel_star_threshold;

		for (int i = 0; size > i; ++i)
		{
			if (i == 0)
			{
				// Zero star means no rating, set empty
				m_ProgressDiamondTexts[i].text = string.Empty;
				m_ProgressDiamondTexts[i].gameObject.SetActive(false);
			}
			else
			{
				// Labelling stops when there are more markers than thresholds; the extra markers
				// keep their existing text.
				int k = i - 1;
				// Irregular size in configuration, issue with datasheet.
				if (diamondRatings.Length <= k) break;
				m_ProgressDiamondTexts[i].text = ToRatingString(diamondRatings[k]);
				// Stored only in this branch, that is, once at least one threshold marker is
				// labelled; HandleEndEditName reads it.
				this.progressModel = progressModel;
			}

		}

		m_TotalRoomRating = GuestRoom.GetTotalRoomStarRating();
		string name = progressModel.hotelName;
		m_NameInputField.text = m_NameText.text = name;
		SetNameInputEnabled(false);

		Refresh();
	}

	[Button]
	private void Refresh()
	{
		int[] diamondRatings = GameConfig.Instance.hotel_star_threshold;
		// Example with thresholds {10, 30, 60} and a rating of 20. The first segment is full
		// (1/3), and the second is half full ((20-10)/(30-10) = 0.5, adding 1/6), so fill is 0.5.
		// completedCount is then (int)(0.5 * 3) = 1.
		float fillTo = CalculateFillAmount(m_TotalRoomRating, diamondRatings);
		m_ProgressBarMaskImage.fillAmount = fillTo;
		SetSliderPosition(m_ProgressPointerImage, fillTo);

		// Show text
		m_TotalDiamondText.text = ToRatingString(m_TotalRoomRating);

		// Show and fill slots
		int completedCount = (int)(fillTo * diamondRatings.Length);
		for (int i = 0, size = m_ItemWidgets.Length; size > i; ++i)
		{
			// Completed includes the index equal to completedCount, so slot 0 is always ticked and
			// the slot at completedCount is both ticked and selected.
			bool completed = completedCount >= i;
			bool selected = completedCount == i;
			m_ItemWidgets[i].SetCompleted(completed);
			m_ItemWidgets[i].SetSelected(selected);
		}

		for (int i = 0, size = m_ProgressDiamondTexts.Length; size > i; ++i)
		{
			bool completed = completedCount >= i;
			// Markers up to and including completedCount are hidden; later markers stay visible.
			m_ProgressDiamondTexts[i].gameObject.SetActive(!completed);
		}

		if (1 >= completedCount)
		{
			// Counts of 0 and 1 use the singular wording.
			m_RatingText.text = string.Format("{0} Star Hotel.", completedCount);
		}
		else
		{
			m_RatingText.text = string.Format("{0} Stars Hotel.", completedCount);
		}
	}

	float CalculateFillAmount(int currentValue, int[] progressValues)
	{
		// A rating of zero or less gives 0. Each threshold gets an equal share of the bar whatever
		// its spacing, and a rating above the last threshold gives a fill of 1.
		if (0 >= currentValue) return 0.0f;

		int size = progressValues.Length;
		// divisionSize specifies how much each index contributes to the total.
		// This will be different whenver the array sizes are different, don't copy/paste.
		float divisionSize = 1.0f / size;
		float fill = 0.0f;

		for (int i = 0; size > i; ++i)
		{
			if (progressValues[i] >= currentValue)
			{
				int previousProgress = (0 >= i) ? 0 : progressValues[i - 1];
				float progressSize = (float)(progressValues[i] - previousProgress);
				float currentProgress = (float)(currentValue - previousProgress);
				// Two equal consecutive thresholds make a zero-length segment; its part is set to
				// 0 instead of dividing by zero.
				float part = MathUtils.FloatEquals(progressSize, 0.0f) ? 0.0f : currentProgress / progressSize;
				fill += part * divisionSize;
				break;
			}
			else
			{
				fill += divisionSize;
			}
		}

		return fill;
	}

	void SetSliderPosition(Image pointerImage, float fillAmount)
	{
		// Moves the pointer along its parent's width: a fill of 0.5 on a 400-wide parent gives x =
		// 200.
		RectTransform rt = pointerImage.transform.parent.transform as RectTransform;
		float totalLength = rt.rect.size.x;
		Vector2 pos = pointerImage.rectTransform.anchoredPosition;
		pos.x = fillAmount * totalLength;
		pointerImage.rectTransform.anchoredPosition = pos;
	}

	string ToRatingString(int value)
	{
		// Appends a TextMeshPro inline sprite tag after the number.
		return value.ToString() + "<sprite=9>";
	}

	/// <summary>
	/// The input field is visible only while editing; the name label and edit button are shown only
	/// when not editing.
	/// </summary>
	void SetNameInputEnabled(bool value)
	{
		m_NameInputField.gameObject.SetActive(value);
		m_NameText.gameObject.SetActive(!value);
		m_NameEditButton.gameObject.SetActive(!value);
	}

	public void HandleStartEditName()
	{
		// A tap while the field is already open is ignored.
		if (m_NameInputField.gameObject.activeSelf)
		{
			return;
		}

		SetNameInputEnabled(true);
		m_NameInputField.Select();
		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.HOTEL_PROGRESS_POPUP_EDIT_NAME_START);
		GameTracker.TrackFunnel("TapEditName", (int)GameTracker.GameFunnelSteps.START_EDIT_HOTEL_NAME, "Record when player taps on pen symbol to edit name", (int)GameTracker.GameFunnelStepsUD.START_EDIT_HOTEL_NAME, true);
	}

	public void HandleEndEditName()
	{
		string name = m_NameInputField.text;
		// NOTE: Undoing the empty check by not receiving callbacks as they aren't that useful.
		// Might supplement with an event trigger if deemed more useful.
		if (string.IsNullOrEmpty(name))
		{
			// An empty name falls back to the name from the model passed to Initialize.
			name = progressModel.hotelName;
			m_NameInputField.text = name;
		}

		// Saved through the ProgressionModel singleton, not through the stored progressModel.
		ProgressionModel.Instance.UpdateHotelName(name);
		m_NameText.text = name;
		SetNameInputEnabled(false);
		GameTracker.TrackFunnel("ChangeName", (int)GameTracker.GameFunnelSteps.END_EDIT_HOTEL_NAME, name, (int)GameTracker.GameFunnelStepsUD.END_EDIT_HOTEL_NAME, true);
		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.HOTEL_PROGRESS_POPUP_EDIT_NAME_END);
	}

	public void HandleClickClose()
	{
		// Closing always runs the end-edit path first, so the name is saved and its tracking and
		// tutorial events fire even when no edit was started.
		HandleEndEditName();
		PopUpController.Instance.DismissPopup();
		GameTracker.TrackFunnel("ExitName", (int)GameTracker.GameFunnelSteps.EXIT_EDIT_HOTEL_NAME, "Exits change name screen", (int)GameTracker.GameFunnelStepsUD.EXIT_EDIT_HOTEL_NAME, true);
	}

	public void HandleAnimationCompleted()
	{
		var m_Animator = GetComponent<Animator>();
		if (m_Animator)
		{
			m_Animator.enabled = false;
		}

		// Stops any earlier sequence so two fills never run at once.
		StopAllCoroutines();
		StartCoroutine(DoProgressAnimationSequence());
	}

	/// <summary>
	/// Fills the bar from zero over up to one step per item widget, then shows the pointer. For
	/// example, a fill of 0.5 with three thresholds tweens to 0.333 and then to 0.5, 0.5 s each,
	/// with no tween on the third step.
	/// </summary>
	IEnumerator DoProgressAnimationSequence()
	{
		int[] progressRatingValues = GameConfig.Instance.hotel_star_threshold;
		float fillAmount = CalculateFillAmount(m_TotalRoomRating, progressRatingValues);
		int completedCount = (int)(fillAmount * progressRatingValues.Length);
		float fillStep = 1.0f / (float)progressRatingValues.Length;
		float fillValue = 0.0f;

		int progressWidgetCount = m_ItemWidgets.Length;
		m_ProgressBarMaskImage.fillAmount = 0.0f;
		// The fill image is made fully opaque before the bar animates.
		m_ProgressBarFillImage.color = m_ProgressBarFillImage.color.WithAlpha(1.0f);
		for (int i = 0; progressWidgetCount > i; ++i)
		{
			bool completed = completedCount >= i;
			bool selected = completedCount == i;
			m_ItemWidgets[i].SetCompleted(completed);
			m_ItemWidgets[i].SetSelected(selected);
			if (m_ProgressDiamondTexts.Length > i)
			{
				m_ProgressDiamondTexts[i].gameObject.SetActive(!completed);
			}

			// Animate after reveal
			if (fillAmount > fillValue)
			{
				// Don't go outside bounds.
				float delta = fillAmount - fillValue;
				// Each step grows by one segment or by the smaller remainder, so the target never
				// passes the computed fill. Kill(true) completes the previous tween before the
				// next one starts.
				fillValue += Mathf.Min(fillStep, delta);
				m_ProgressTweener.Kill(true);
				m_ProgressTweener = DOTween.To(() => m_ProgressBarMaskImage.fillAmount, x => m_ProgressBarMaskImage.fillAmount = x, fillValue, 0.5f).SetEase(Ease.Linear);
				yield return new WaitForSeconds(0.5f);
			}
		}

		m_ProgressTweener.Kill(true);
		m_ProgressTweener = null;

		// The pointer is activated only after the fill finishes.
		m_ProgressPointerImage.gameObject.SetActive(true);
		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.HOTEL_PROGRESS_POPUP_ANIMATION_COMPLETED);
	}
}
