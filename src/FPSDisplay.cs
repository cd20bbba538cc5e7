/*
 * Shows frame time and frame rate in the top-left corner, smoothed by a running average updated
 * every frame and drawn with a font 2% of the screen height.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    private float deltaTime = 0.0f;
    private string text;
    private GUIStyle style = new GUIStyle();
    private Rect rect = new Rect();
    private Color textColor = Color.white;
    private string format = "{0:0.0} ms ({1:0.} fps)";

    void Start()
    {
        style.alignment = TextAnchor.UpperLeft;
        style.normal.textColor = textColor;
    }

    void Update()
    {
        // Exponential average with weight 0.1. Because it starts at zero, the first 0.02 s frame
        // gives 0.002 s, shown as "2.0 ms (500 fps)", and the readings approach the true value
        // over tens of frames.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        int w = Screen.width, h = Screen.height;
        rect.width = w;
        rect.height = h * 2 / 100;
        style.fontSize = h * 2 / 100;
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        text = string.Format(format, msec, fps);
    }

    void OnGUI()
    {
        GUI.Label(rect, text, style);
    }
}
