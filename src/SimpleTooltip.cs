/*
 * A text-only tooltip. StartHold(string) starts the base hold and then sets the label, and showing
 * it enables the background and label.
 */
using UnityEngine;
using TMPro;

public class SimpleTooltip : AbstractTooltip
{
	[SerializeField]
	protected TMP_Text m_Text;

	protected override void ShowTooltip(GameObject target = null)
	{
		this.background.enabled = true;
		if((bool) this.m_Text) this.m_Text.gameObject.SetActive(true);
	}

	public void StartHold(string text)
	{
		// The cast picks the GameObject overload. A bare null would be ambiguous with this string
		// overload.
		this.StartHold((GameObject)null);

		if((bool) this.m_Text)
		{
			this.m_Text.text = text;
		}
	}
}
