/*
 * When Start runs, applies the inspector's hidden-element mask and then its visibility mode to the
 * HUD manager, doing nothing if no manager exists.
 */
using UnityEngine;

public class TutorialHUDControl : MonoBehaviour {
	public HUDElementsVisibilityManager.VisibilityMode mode;

	[EnumFlag]
	public HUDElementsVisibilityManager.ElementType hideElements;

	void Start () {

		if(null == HUDElementsVisibilityManager.Instance)
		{
			return;
		}

		HUDElementsVisibilityManager.Instance.SetElementsHiddenMask(hideElements);
		HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(mode);
	}
}
