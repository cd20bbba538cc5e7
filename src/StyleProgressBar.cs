/*
 * Sizes a fill bar and a preview bar as fractions of the bar's own width minus padding, and tints
 * the fill with a deco style colour.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class StyleProgressBar : MonoBehaviour {
    [SerializeField]
    Image m_FillImage = null;
    [SerializeField]
    Image m_FillPreviewImage = null;
    [SerializeField]
    float m_FillPadding = 1.0f;

    float m_DefaultWidth = 0.0f;

    void Awake() {
        Initialize();
    }

    public void Initialize() {
        var rectTransform = transform as RectTransform;
        // Example: a 200-unit-wide rect with padding 1 gives 198. Call this again if the rect is
        // resized after Awake.
        m_DefaultWidth = rectTransform.rect.size.x - (2.0f * m_FillPadding);
    }

    public void SetFillAmount(float value, float previewValue = 0.0f) {
        // Inputs are clamped to 0..1, so with that width 0.5 sets the fill to 99 units and 1.5
        // fills it fully.
        value = Mathf.Clamp01(value);
        previewValue = Mathf.Clamp01(previewValue);

        m_FillImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value * m_DefaultWidth);
        m_FillPreviewImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, previewValue * m_DefaultWidth);
    }

    public void ClearPreview() {
        m_FillPreviewImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0.0f);
    }

    public void SetStyle(DecoStaticData.StyleCategory style, bool isGuestStyle) {
        m_FillImage.color = DecoStaticData.GetColorForStyle(style);
    }
}
