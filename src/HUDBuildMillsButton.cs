/*
 * Shows a HUD badge with the number of mills whose progression data is flagged new. The count is
 * redone on Initialize and on every level update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HUDBuildMillsButton : MonoBehaviour
{
	[SerializeField]
	private Image m_BadgeImage;

	[SerializeField]
	private TMP_Text m_BadgeNumberText;

	private List<MillStaticData> m_AllMillList = new List<MillStaticData>();

    private void OnDestroy()
    {
        // Pairs with the subscription made in Initialize.
        ProgressionModel.Instance.OnLevelUpdate -= HandleProgressionModel_OnLevelUpdate;
    }

	public void Initialize()
	{
	    ProgressionModel.Instance.OnLevelUpdate -= HandleProgressionModel_OnLevelUpdate;
	    ProgressionModel.Instance.OnLevelUpdate += HandleProgressionModel_OnLevelUpdate;

	    Refresh();
    }

    private void HandleProgressionModel_OnLevelUpdate(int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency)
    {
        Refresh();
    }
    
    public void Refresh()
    {
        // Cleared first, so the list holds only the mills from this fill.
        m_AllMillList.Clear();
        MillStaticData.GetAllNonAlloc(m_AllMillList);

	    var newCount = 0;
        for (int i = 0, count = m_AllMillList.Count; count > i; ++i)
        {
            MillStaticData msd = m_AllMillList[i];
            var data = ProgressionModel.Instance.GetMillData(msd.category, msd.typeId);
            // Mills with no progression data are skipped and not counted.
            if (null == data)
            {
                continue;
            }

            if (data.isNew)
            {
                ++newCount;
            }
        }

        var hasNew = 0 < newCount;
        m_BadgeImage.gameObject.SetActive(hasNew);

        // The number text is written only while the badge is visible.
        if (hasNew)
        {
            m_BadgeNumberText.text = newCount.ToString();
        }
    }
}
