/*
 * Drives a loading screen. On `Start` it loads tip strings from a CSV, shows them in random order,
 * each once per second, and picks a random loading sprite. `SetProgress` lets the loader update
 * the label and the bar width. A named console object's logger window can also be switched on or
 * off.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class LoadingUI : MonoBehaviour
{
	public RectTransform ProgressBar;
	public float ProgressBarMaxScale;
	public TMP_Text ProgressText;
	public TMP_Text TipText;
	public Image LoadingImage;

    public List<Sprite> m_LoadingSprites;

    private int m_TotalTips = 0;
    private List<string> m_TipTexts;
    public Toggle showConsoleToggle;
    private void Start()
    {
        var tips = CSVReader.ReadAsKVPMap("CSV/loading_copy_en");
        m_TipTexts = tips.Select(x => (string)x.Value).ToList();
        // The map's first value is removed, so it is never shown as a tip.
        m_TipTexts.RemoveAt(0);
        m_TotalTips = m_TipTexts.Count;

        StartCoroutine(UpdateTipText());

        // Randomize loading sprites
        int selected_index = UnityEngine.Random.Range(0, m_LoadingSprites.Count);
        LoadingImage.sprite = m_LoadingSprites[selected_index];
    }

    public void SetProgress(string text, float value)
	{
        if (text != null)
        {
            ProgressText.text = text;
        }

        // A value of zero or less leaves the bar untouched, so a text-only update keeps the
        // current width. Example: with `ProgressBarMaxScale` 400 and value 0.25 the width becomes
        // 100; 1.5 clamps to 400.
        if (value > 0.0f)
        {
            value = Mathf.Clamp01(value);
            ProgressBar.sizeDelta = new Vector2(ProgressBarMaxScale * value, ProgressBar.sizeDelta.y);
        }
    }

    private const float LOADING_TIP_UPDATE_RATE = 1.0f;
    private IEnumerator UpdateTipText()
    {
        // Each shown tip is removed so none repeats. Once the list is used up the loop ends and
        // the last tip stays on screen.
        while (m_TotalTips > 0)
        {
            // Random next tip.
            var selected = UnityEngine.Random.Range(0, m_TotalTips);
            TipText.text = m_TipTexts[selected];
            m_TipTexts.RemoveAt(selected);
            --m_TotalTips;
            yield return new WaitForSeconds(LOADING_TIP_UPDATE_RATE);
        }
    }

    private const float LOADING_IMAGE_UPDATE_RATE = 1.0f;

    public void EvalAppConsoleToggle()
    {
        ToggleAppConsole(showConsoleToggle.isOn);
    }

    public void ToggleAppConsole(bool val)
    {
        // Looked up by exact object name; if no such object exists, the call does nothing.
        var logger = GameObject.Find("UberAppConsole");
        if (null != logger)
        {
            var script = logger.GetComponent<UberLoggerAppWindow>();
            script.enabled = val;
        }
    }
}
