/*
 * Draws an on-screen debug label showing the time left until the next telegram. Update rebuilds
 * the text only when the whole-second countdown changes, and OnGUI draws it only while
 * showTelegramTimer is set, a flag CheatsManager toggles.
 */
using UnityEngine;

public class DebugOnGUI : MonoBehaviour
{
    public static DebugOnGUI instance { get; private set; }

    [SerializeField]
    private GUIStyle m_DebugGUIStyle = new GUIStyle();

    public bool showTelegramTimer = false;

    private int m_TelegramLastTimeLeftSeconds = 0;
    private TelegramController m_TelegramController = null;
    private string m_TelegramDebugText = null;

    private void OnDestroy()
    {
        // Clears the static reference only if it still points to this object, so a newer instance
        // is kept.
        if (this == instance)
            instance = null;
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnGUI()
    {
        DebugTelegram_OnGUI();
    }

    private void Update()
    {
        DebugTelegram_Update();
    }

    private void DebugTelegram_Update()
    {
        // Caches TelegramController.Instance once it is found; until then, every frame tries
        // again.
        var telegramController = m_TelegramController ?? (m_TelegramController = TelegramController.Instance);
        if (null == telegramController)
            return;

        var timeLeftSeconds = (int)telegramController.GetTimeLeftToNextTelegramSeconds();
        // Skipping an unchanged second avoids rebuilding the string on every frame.
        if (timeLeftSeconds == m_TelegramLastTimeLeftSeconds)
            return;

        m_TelegramLastTimeLeftSeconds = timeLeftSeconds;
        m_TelegramDebugText = "Next telegram in: " + TimeFormatter.GetMostSignificantValuesFromRawTime(timeLeftSeconds);
    }

    private void DebugTelegram_OnGUI()
    {
        if (!showTelegramTimer)
            return;

        // Set up debug gui style
        var w = Screen.width;
        var h = Screen.height;
        var style = m_DebugGUIStyle;
        // Font size is 2% of screen height using integer division; at a height of 1080 it is 21,
        // and the label sits 42 pixels from the top.
        var fontSize = h * 2 / 100;
        var rect = new Rect(10, fontSize + fontSize, w, fontSize);
        style.fontSize = fontSize;

        // Debug telegram timer
        GUI.Label(rect, m_TelegramDebugText, style);
    }
}
