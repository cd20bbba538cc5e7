/*
 * Fills a decoration tooltip from the DecoWidget on the target object. It sets the icon sprite and
 * then picks one of two layouts. The guest-set layout shows style points and an outline in the
 * style's color. The generic layout hides the style row and uses the default outline color. The
 * icon material and the title are then set from the widget's lock state. StopHold hides the whole
 * tooltip object.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class DecoTooltip : AbstractTooltip
{
	[SerializeField] private RectTransform m_RootTransform;
	[SerializeField] private Image m_ItemIcon;
	[SerializeField] private TMP_Text m_TitleText;
	[SerializeField] private TMP_Text m_StarRatingText;
	[SerializeField] private TMP_Text m_StyleText;
	[SerializeField] private Material m_UnknownMaterial;

	[SerializeField] private Outline m_OutlineEffect;
	[SerializeField] private Image m_DefaultColorImage;

	[SerializeField] private LayoutElement m_IncomeElement;
	[SerializeField] private LayoutElement m_StyleElement;

	[SerializeField] private const string INCOME_TEXT_FORMAT = "{0}";

	protected override void ShowTooltip(GameObject target = null)
	{
		// Each guard returns before anything is shown, so a bad target or an unassigned reference
		// leaves the tooltip as it was.
		if(!Grand.Util.Assert.IsNotNull(target, "Tooltip target is invalid.")) return;

		DecoWidget decoWidget = target.GetComponent<DecoWidget>();
		if(!Grand.Util.Assert.IsNotNull(decoWidget, "Deco widget is invalid.")) return;

		if(null == m_ItemIcon || null == m_RootTransform || null == m_TitleText) return;

		// Icon.
		m_ItemIcon.sprite = Resources.Load<Sprite>(decoWidget.staticData.iconName);

		// Show differently for deco's of guest set and Styles has been unlocked.
		bool showGuestTooltip = ProgressionModel.Instance.IsStylesUnlocked();
		// Guest-set decorations fall back to the generic layout until styles are unlocked.
		if(decoWidget.staticData.isGuestSet && showGuestTooltip)
		{
			ShowForGuestDeco(decoWidget.staticData);
		}
		else
		{
			ShowForGenericDeco(decoWidget.staticData);
		}

		// The state switch runs after the layout, so only the icon material and the title depend
		// on lock state, while the income and style rows depend on the layout.
		m_RootTransform.gameObject.SetActive(true);

		switch(decoWidget.state)
		{
			case(DecoWidget.State.Locked):
			// Locked and still-mystery decorations share the same placeholder title and
			// unknown-material icon, which hides the real item.
			case(DecoWidget.State.StillMystery):
				m_ItemIcon.material = m_UnknownMaterial;
				m_TitleText.text = TextManager.Instance.GetText("guest_book-locked_furniture_name");
				break;
			case(DecoWidget.State.Unlocked):
				// Clearing the material lets the sprite draw with the default UI material, which
				// undoes an earlier locked display.
				m_ItemIcon.material = null;
				m_TitleText.text = TextManager.Instance.GetText(decoWidget.staticData.nameTextId);
				break;
			default:
				// An unknown state still leaves the root active, showing whatever title and
				// material the last call set.
				UnityEngine.Debug.LogError("Invalid state.");
				break;
		}
	}

	private void ShowForGenericDeco(DecoStaticData data)
	{
		// If any of these four references is missing, the method returns without touching the
		// rows, so the previous layout stays visible.
		if((null == m_IncomeElement) || (null == m_StyleElement) || (null == m_OutlineEffect) || (null == m_StarRatingText)) return;

		m_IncomeElement.gameObject.SetActive(true);
		m_StyleElement.gameObject.SetActive(false);

		m_OutlineEffect.effectColor = m_DefaultColorImage.color;
		// The format just passes the star rating through as text.
		m_StarRatingText.text = string.Format(INCOME_TEXT_FORMAT, data.decoStarRating);
	}

	private void ShowForGuestDeco(DecoStaticData data)
	{
		if((null == m_IncomeElement) || (null == m_StyleElement) || (null == m_OutlineEffect) ||
			(null == m_StarRatingText) || (null == m_StyleText)) return;

		m_IncomeElement.gameObject.SetActive(true);
		m_StyleElement.gameObject.SetActive(true);

		// The outline color comes from the style category's definition, and the style text shows
		// the points this decoration gives in its own category.
		DecoStaticData.StyleDefinition styleDefinition = DecoStaticData.GetStyleDefinition(data.styleCategoryId);
		m_OutlineEffect.effectColor = styleDefinition.color;

		m_StarRatingText.text = string.Format(INCOME_TEXT_FORMAT, data.decoStarRating);
		m_StyleText.text = data.GetStylePoint(data.styleCategoryId).ToString();
	}

	public override void StopHold()
	{
		base.StopHold();
		// Deactivation comes after the base stop, so the object is hidden whatever the base does.
		gameObject.SetActive(false);
	}
}
