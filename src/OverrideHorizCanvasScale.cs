using UnityEngine;

/// <summary>
/// Rescales the element against a 4:3 base so wider screens crop top and bottom.
/// </summary>
public class OverrideHorizCanvasScale : MonoBehaviour
{
    RectTransform rectTrans;

    const float baseAspectRatio = 4f / 3f;
    Vector3 originalScale;
    float prevAsepctRatio = baseAspectRatio;


    private void Start()
    {
        rectTrans = gameObject.GetComponent<RectTransform>();
        if(null == rectTrans) {
            Debug.LogWarning("No RectTransform found on this object.");
            return;
        }

        // Stored so each rescale is applied to the authored scale rather than compounding.
        originalScale = rectTrans.localScale;
    }

    void Update()
    {
        // Don't bother for TINY differences in aspect ratio.

        float aspectRatio = (float)Screen.width / (float)Screen.height;
        // True means the ratio did NOT change meaningfully (under 0.01); the name reads inverted.
        bool hasAspectRatioChanged = 0.01f > Mathf.Abs(aspectRatio - prevAsepctRatio);
        if (hasAspectRatioChanged) { return; }

        prevAsepctRatio = aspectRatio;

        // Override the MatchWidthOrHeight (in horizontal/portrait mode) to MATCH WIDTH (i.e. expand based on width).

        // i.e. cut off top and bottom.

        float newVertScale = baseAspectRatio / aspectRatio;

        rectTrans.localScale = originalScale * newVertScale;
    }
}
