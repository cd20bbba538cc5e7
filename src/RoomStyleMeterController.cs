/*
 * Drives a room's style meter and star-rating row. Set shows a score at once: it turns the
 * per-style counts into cumulative radial fills, picks the leading style for the label and fills
 * the stars. SetLerpTarget stores a target score without starting anything, and
 * AnimateBounceRadialProgress bounces the frame and turns on the per-frame lerp in Update, which
 * moves stars and radials from the last Set values toward that target. SetMaxStar decides which
 * star slots are visible, and SetStarRating reports through OnUpgradeAvailable whether the rating
 * exceeds the unlocked star count.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Grand;

public class RoomStyleMeterController : MonoBehaviour
{
	/// <summary>
	/// Count of style categories. GetRadialValues and HasAnyStyle need at least this many entries
	/// in a style-count array, and it matches the four Vector4 components used for the radial
	/// fills.
	/// </summary>
	private const int NUM_STYLES = 4;

	[SerializeField]
	private Image[] m_RadialProgressBar = new Image[NUM_STYLES];

	[SerializeField]
	private Image[] m_StarProgressBars = new Image[5]; // 5 is the max star rating

	[SerializeField]
	private Image m_StyleTextBgImage = null;

	[SerializeField]
	private TMPro.TMP_Text m_StyleText = null;

	[SerializeField]
	private Sprite[] m_StyleTextBgSprites = new Sprite[NUM_STYLES];

	[SerializeField]
	private SpriteMap m_StyleRadialSprites = new SpriteMap()
	{
		{ (int)DecoStaticData.StyleCategory.Feminine, null },
		{ (int)DecoStaticData.StyleCategory.Masculine, null },
		{ (int)DecoStaticData.StyleCategory.Homey, null },
	};

	[SerializeField]
	private Sprite m_EmptyTextBgSprite = null;

	[SerializeField]
	private RectTransform m_RadialGroupTransform = null;

	[SerializeField]
	private RectTransform m_FrameTransform = null;

	[SerializeField]
	private Sprite m_StarFullSprite = null;

	[SerializeField]
	private ImageColorPulseTweener m_UpgradeStarColorTweener = null;

	/// <summary>
	/// True while Update is lerping. Only AnimateBounceRadialProgress sets it, and Set clears it.
	/// SetStarRating also reads it and skips the upgrade event and pulse while it is set.
	/// </summary>
	private bool m_LerpValue = false;
	private float m_LerpDuration = 0.0f;
	private float m_LerpTime = 0.0f;

	private RoomScoreInfo m_TargetScoreInfo;
	/// <summary>
	/// Start values for the lerp. Only Set writes them, so a finished lerp leaves them at the old
	/// score until the next Set.
	/// </summary>
	private RoomScoreInfo m_CurrentScoreInfo;

	private Vector4 m_TargetRadialValues;
	private Vector4 m_CurrentRadialValues;

	private int m_MaxStar = 0;
	private bool m_ShowUpgradeStar = false;

	/// <summary>
	/// Starts with an empty handler so SetStarRating can raise it without a null check.
	/// </summary>
	public event Action<bool> OnUpgradeAvailable = (a) => { };

	//--------------------------------------------------------------------------

	public Transform radialGroupTransform
	{
		get
		{
			return m_RadialGroupTransform;
		}
	}

	//--------------------------------------------------------------------------

	private void OnDestroy()
	{
		// Kills, without completing, the scale tweens this component starts on the frame and on
		// each star, so none keep running on destroyed transforms.
		if(m_FrameTransform)
		{
			DOTween.Kill(m_FrameTransform, false);
		}

		for(int i = 0, count = m_StarProgressBars.Length; i < count; ++i)
		{
			if(null == m_StarProgressBars[i]) { continue; }
			DOTween.Kill(m_StarProgressBars[i].transform, false);
		}

		if(m_UpgradeStarColorTweener)
		{
			m_UpgradeStarColorTweener.StopTween();
		}
	}

	//--------------------------------------------------------------------------

	public void SetLerpTarget(RoomScoreInfo info, float duration)
    {
        m_TargetScoreInfo = info;

        m_LerpDuration = duration;
        m_LerpTime = 0.0f;

        // Only the radials get a precomputed target. The star rating is read from
        // m_TargetScoreInfo each frame, and nothing moves until AnimateBounceRadialProgress sets
        // m_LerpValue.
        m_TargetRadialValues = GetRadialValues(info.styleCounts);
    }

	//--------------------------------------------------------------------------

	public void Initialize(int maxStar, bool showUpgradeStar)
	{
		SetMaxStar(maxStar, showUpgradeStar);

		// Starts at index 1, so radial bar 0 keeps whatever sprite it was given in the inspector.
		for (int i = m_RadialProgressBar.Length, index = 1; i > index; index++)
		{
			Sprite sprite = null;
			m_StyleRadialSprites.TryGetValue(index, out sprite);
			m_RadialProgressBar[index].sprite = sprite;
		}
	}

	//--------------------------------------------------------------------------

	public void SetMaxStar(int maxStar)
	{
		SetMaxStar(maxStar, false);
	}

	/// <summary>
	/// Slot i is shown with full alpha when i is below maxStar. The slot at exactly maxStar is
	/// shown at 0.3 alpha with its parent image hidden, but only when showUpgradeStar is set. All
	/// higher slots are hidden. For example, maxStar 3 with the upgrade star shows slots 0 to 2
	/// solid and slot 3 faint.
	/// </summary>
	public void SetMaxStar(int maxStar, bool showUpgradeStar)
	{
		m_MaxStar = maxStar;
		m_ShowUpgradeStar = showUpgradeStar;

		if(m_UpgradeStarColorTweener)
		{
			// Any running pulse is stopped first. SetStarRating at the end restarts it only if the
			// current rating still qualifies.
			m_UpgradeStarColorTweener.StopTween();
		}

		for (int i = m_StarProgressBars.Length, index = 0; i > index; index++)
		{
			if(maxStar > index)
			{
				// max star available & unlocked 
				m_StarProgressBars[index].transform.parent.gameObject.SetActive(true);
				m_StarProgressBars[index].transform.parent.GetComponent<Image>().enabled = true;
				m_StarProgressBars[index].color = m_StarProgressBars[index].color.WithAlpha(1.0f);
			}
			else if(maxStar == index && showUpgradeStar)
			{
				// max star unavailable & act optimistically 
				m_StarProgressBars[index].transform.parent.gameObject.SetActive(true);
				m_StarProgressBars[index].transform.parent.GetComponent<Image>().enabled = false;
				m_StarProgressBars[index].color = m_StarProgressBars[index].color.WithAlpha(0.3f);
			}
			else
			{
				m_StarProgressBars[index].transform.parent.gameObject.SetActive(false);
			}
		}

		// Reapplies the last Set rating so sprites, fills and the upgrade event match the new slot
		// layout.
		SetStarRating(m_CurrentScoreInfo.starRating);
	}

	//--------------------------------------------------------------------------

	public void Set(RoomScoreInfo info)
	{
		m_LerpValue = false;
		m_CurrentScoreInfo = info;

		SetStyleProgress(info.styleCounts);
		SetStarRating(info.starRating);
	}

	//--------------------------------------------------------------------------

	private void SetStarRating(float value)
	{
		int numStars = m_StarProgressBars.Length;
		int maxStar = m_MaxStar;

		for(int i = 0; i < numStars; ++i)
		{
			// set star sprite
			if(maxStar < i || (maxStar == i && !m_ShowUpgradeStar)) continue;

			m_StarProgressBars[i].sprite = m_StarFullSprite;

			if(i + 1 <= value)
			{
				// full star case
				m_StarProgressBars[i].color = Color.white;
				float prev = m_StarProgressBars[i].fillAmount;

				// force to 1
				m_StarProgressBars[i].fillAmount = 1;

				// The pop plays only when a star goes from partial to full, not on every call for
				// a star that is already full.
				if(1 > prev)
				{
					// animate scale effect for star gain
					DOTween.Complete(m_StarProgressBars[i].transform, false);
					Vector3 targetScale = m_StarProgressBars[i].transform.localScale;
					m_StarProgressBars[i].transform.localScale = Vector3.zero;
					// The tween scales up from zero over 1.5 s with an elastic ease and jumps 0.05
					// s in, so the first frame is not at zero size.
					m_StarProgressBars[i].transform.DOScale(targetScale, 1.5f).SetEase(Ease.OutElastic, 1f).Goto(0.05f, true);
				}
			}
			else
			{
				// non-full star case
				float fillAmount = Mathf.Max(value - i, 0.0f);

				// ensure to not show full star, since it is not
				m_StarProgressBars[i].fillAmount = Easing.Quadratic.OutIn(fillAmount);
				m_StarProgressBars[i].color = Color.gray;
			}
		}

		if(!m_LerpValue)
		{
			// For example, maxStar 3 and value 3.2 with showUpgradeStar set makes candidate true.
			// The same value without the flag, or a value of 3.0, gives false.
			bool candidate = maxStar < value && m_ShowUpgradeStar; // star rating is beyond max? upgrade is available!
			OnUpgradeAvailable(candidate);

			if(m_UpgradeStarColorTweener)
			{
				if(candidate)
				{
					// set color animation playing
					if(m_StarProgressBars.Length > maxStar)
					{
						var target = m_StarProgressBars[maxStar];
						m_UpgradeStarColorTweener.StartTween(target, Color.white.WithAlpha(0.3f), Color.white);
					}
				}
				else
				{
					m_UpgradeStarColorTweener.StopTween();
				}
			}
		}
	}

	//--------------------------------------------------------------------------

	public void AnimateBounceRadialProgress(int points)
	{
		if(null == m_FrameTransform)
		{
			return;
		}

		DOTween.Complete(m_FrameTransform, false);

		Vector3 targetScale = m_FrameTransform.localScale;
		m_FrameTransform.localScale = Vector3.zero;
		m_FrameTransform.DOScale(targetScale, 0.5f).SetEase(Ease.OutElastic, 1f).Goto(0.05f, true);

		m_LerpValue = true;
	}

	//--------------------------------------------------------------------------

	private Vector4 GetRadialValues(int[] styleCounts)
	{
		if(null == styleCounts || NUM_STYLES > styleCounts.Length)
        {
            return new Vector4(); 
        }

		int totalCount = styleCounts[0] + styleCounts[1] + styleCounts[2] + styleCounts[3];

		float v0 = 0.0f;
		float v1 = 0.0f;
		float v2 = 0.0f;
		float v3 = 0.0f;

		if(0 < totalCount)
		{
			v0 = 1.0f;
			v1 = ((float)styleCounts[1] / totalCount);
			v2 = ((float)styleCounts[2] / totalCount) + v1;
			v3 = ((float)styleCounts[3] / totalCount) + v2;
		}

		return new Vector4(v0, v1, v2, v3);
	}

	public bool HasAnyStyle()
    {
		// Reads the score from the last Set, not a lerp target.
		if (null == m_CurrentScoreInfo.styleCounts || NUM_STYLES > m_CurrentScoreInfo.styleCounts.Length)
		{
			return false;
		}

		int totalCount = 
			m_CurrentScoreInfo.styleCounts[0] + 
			m_CurrentScoreInfo.styleCounts[1] + 
			m_CurrentScoreInfo.styleCounts[2] + 
			m_CurrentScoreInfo.styleCounts[3];

		return 0 < totalCount;
    }

	//--------------------------------------------------------------------------

	private Sprite GetStyleTextBgSpriteByStyleId(int styleId)
    {
		switch(styleId)
		{
			case (int)DecoStaticData.StyleCategory.Feminine:
				return m_StyleTextBgSprites[(int)DecoStaticData.StyleCategory.Feminine];
			case (int)DecoStaticData.StyleCategory.Masculine:
				return m_StyleTextBgSprites[(int)DecoStaticData.StyleCategory.Masculine];
			case (int)DecoStaticData.StyleCategory.Homey:
				return m_StyleTextBgSprites[(int)DecoStaticData.StyleCategory.Homey];
			default:
				return m_EmptyTextBgSprite;
		}
	}

	/// <summary>
	/// Returns the index of the highest count among entries 1 and up, and on a tie the first one
	/// wins. For example, [5,2,3,3] gives 2. Only when all of those are zero does a positive entry
	/// 0 give 0. Null input, or nothing positive at all, gives -1.
	/// </summary>
	private int GetCurrentStyle(int[] styleCounts)
	{
		int styleId = -1;

		if(null == styleCounts)
		{
			return styleId;
		}

		int max = 0;

		for (int i = 1, count = styleCounts.Length; count > i; i++)
		{
			if(max >= styleCounts[i])
			{
				continue;
			}

			max = styleCounts[i];
			styleId = i;
		}

		if(0 < max)
		{
			return styleId;
		}

		if(0 < styleCounts.Length && 0 < styleCounts[0])
		{
			// style absence
			return 0;
		}

		return styleId;
	}

	//--------------------------------------------------------------------------

	private void SetStyleProgress(int[] styleCounts)
	{
		Vector4 radialValue = GetRadialValues(styleCounts);

        // Bars and vector components are indexed by StyleCategory values, which must fall in 0 to
        // 3 because the Vector4 indexer takes only those.
        m_RadialProgressBar[ (int)DecoStaticData.StyleCategory.Absence ].fillAmount = radialValue[(int)DecoStaticData.StyleCategory.Absence];
        m_RadialProgressBar[ (int)DecoStaticData.StyleCategory.Feminine ].fillAmount = radialValue[(int)DecoStaticData.StyleCategory.Feminine];
        m_RadialProgressBar[ (int)DecoStaticData.StyleCategory.Masculine ].fillAmount = radialValue[(int)DecoStaticData.StyleCategory.Masculine];
        m_RadialProgressBar[ (int)DecoStaticData.StyleCategory.Homey ].fillAmount = radialValue[(int)DecoStaticData.StyleCategory.Homey];

		// Becomes the lerp start point for Update.
		m_CurrentRadialValues = radialValue;

		int styleId = GetCurrentStyle(styleCounts);

		if(styleId < 0)
		{
			m_StyleTextBgImage.sprite = m_EmptyTextBgSprite;
			// The image is hidden when no sprite is assigned, rather than drawn empty.
			m_StyleTextBgImage.enabled = null != m_StyleTextBgImage.sprite;
			m_StyleText.text = string.Empty;
		}
		else
		{
			if(0 == styleId)
			{
				m_StyleTextBgImage.sprite = m_StyleTextBgSprites[(int)DecoStaticData.StyleCategory.Absence];
				m_StyleTextBgImage.enabled = null != m_StyleTextBgImage.sprite;
				m_StyleText.text = TextManager.Instance.GetText("name_style_0");
			}
			else
			{
				DecoStaticData.StyleDefinition styleDefinition = DecoStaticData.GetStyleDefinition(styleId);
				m_StyleTextBgImage.sprite = GetStyleTextBgSpriteByStyleId(styleId);
				m_StyleTextBgImage.enabled = null != m_StyleTextBgImage.sprite;

                string textKey = styleDefinition.nameKey;
				string value = string.Empty;
				// A style whose definition has no name key gets an empty label.
				if(!string.IsNullOrEmpty(textKey))
				{
					value = TextManager.Instance.GetText(textKey);
				}
				m_StyleText.text = value;
			}
		}
	}

	//--------------------------------------------------------------------------

	private void Update()
    {
        if (m_LerpValue)
        {
            // Progress is a fraction of m_LerpDuration, so a 0.5 s duration at 60 fps advances
            // about 0.033 per frame. Mathf.Lerp clamps past 1, so the final frame lands exactly on
            // the target.
            m_LerpTime += Time.deltaTime / m_LerpDuration;

            float starRating = Mathf.Lerp(m_CurrentScoreInfo.starRating, m_TargetScoreInfo.starRating, m_LerpTime);
            SetStarRating(starRating);

            m_RadialProgressBar[0].fillAmount = Mathf.Lerp(m_CurrentRadialValues[0], m_TargetRadialValues[0], m_LerpTime);
            m_RadialProgressBar[1].fillAmount = Mathf.Lerp(m_CurrentRadialValues[1], m_TargetRadialValues[1], m_LerpTime);
            m_RadialProgressBar[2].fillAmount = Mathf.Lerp(m_CurrentRadialValues[2], m_TargetRadialValues[2], m_LerpTime);
            m_RadialProgressBar[3].fillAmount = Mathf.Lerp(m_CurrentRadialValues[3], m_TargetRadialValues[3], m_LerpTime);

            if (m_LerpTime >= 1.0f)
            {
                m_LerpValue = false;
            }
        }
	}

	//--------------------------------------------------------------------------

}
