/*
 * Shows the player level, XP progress within the current level and the hotel name, fed by
 * ProgressionModel events. Initialize subscribes and draws the current values. While updatingPanel
 * is false the XP and level events are ignored, and BumpXp moves the bar forward by a given amount
 * instead, together with a star bump.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class ProgressionPanel : MonoBehaviour 
{
    public Image barImage;
    public TMP_Text levelText;
    public Transform starTransform;
    public TMP_Text hotelName;

    /// <summary>
    /// Last XP value drawn on the bar; BumpXp adds to it.
    /// </summary>
    int xpAmount;

    Tweener m_Tweener;

    public bool updatingPanel = true;
	
    public void Initialize()
    {
        ProgressionModel.Instance.OnXpUpdate += OnXpUpdate;
        ProgressionModel.Instance.OnLevelUpdate += OnLevelUpdate;
        ProgressionModel.Instance.OnHotelNameUpdated += OnHotelNameUpdate;

        levelText.text = ProgressionModel.Instance.currentLevel.ToString();
        UpdateXp(ProgressionModel.Instance.Xp);
        OnHotelNameUpdate();
    }

    void OnLevelUpdate(int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency)
    {
        if (!updatingPanel)
            return;

        UpdateLevel(levelId);
    }

    void UpdateLevel(int level)
    {
        levelText.text = level.ToString();
    }

    void OnXpUpdate()
    {
        if (!updatingPanel)
            return;

        UpdateXp(ProgressionModel.Instance.Xp);
    }

    void OnHotelNameUpdate()
    {
        // hotelName is optional and skipped when unassigned.
        if (null != hotelName)
        {
            hotelName.text = ProgressionModel.Instance.hotelName;
        }
    }

    void UpdateXp(int amount)
    {
        xpAmount = amount;
        int min = ProgressionModel.Instance.GetCurrentLevelXp();
        int max = ProgressionModel.Instance.GetNextLevelXp();

        // Fraction of the way from current-level XP to next-level XP; e.g. min 100, max 300,
        // amount 250 gives 150 / 200 = 0.75. A max of 0 or less draws a full bar.
        if (max > 0)
            barImage.fillAmount = ((float)amount - min) / ((float)max - min);
        else
            barImage.fillAmount = 1;
    }

	public void BumpXp (int amount) 
    {
        // Finishing the previous tween restores the star's full scale before it is read below.
        if (m_Tweener != null)
        {
            m_Tweener.Complete();
            m_Tweener.Kill();
            m_Tweener = null;
        }	

        var rt = starTransform.localScale;
        starTransform.localScale = Vector3.zero;
        m_Tweener = starTransform.DOScale(rt, .5f).SetEase(Ease.OutElastic, 1f);
        m_Tweener.Goto(.05f, true);

        // Capped at the model's XP, e.g. shown 200, bump 80, model 250 draws 250; the level text
        // is refreshed regardless of updatingPanel.
        UpdateXp(Mathf.Min(xpAmount + amount, ProgressionModel.Instance.Xp));
        UpdateLevel(ProgressionModel.Instance.currentLevel);
	}
}
