using System.Linq;
using UnityEngine;

/// <summary>
/// A tutorial step that points the UI hand at the active TutorialUIHintTarget named targetName and
/// limits UI input to the filter key until it is released. Release (also at the end of a tutorial
/// sequence) hides the pointer and opens the UI again.
/// </summary>
public class TutorialUIHint : MonoBehaviour
{
	public string targetName;
	public string filterKey = string.Empty;
	public Vector2 offset;
	public FlipDir flip = FlipDir.Auto;

	private static TutorialUIHint s_Current;

	[StaticClean]
	public static void StaticClean()
	{
		s_Current = null;
	}

	public static void Release()
	{
		if (null != s_Current)
		{
			s_Current = null;
			TutorialGameActions.HideHandPointerUI(true);
		}
		TutorialUIFilterControl.currentTargetName = string.Empty;
	}

	private void OnEnable()
	{
		TutorialUIHintTarget target = TutorialUIHintTarget.GetTargetsWithName(targetName).FirstOrDefault();
		if (null == target)
		{
			Debug.LogWarning("No tutorial UI hint target named " + targetName);
			return;
		}

		s_Current = this;
		TutorialUIFilterControl.currentTargetName = filterKey ?? string.Empty;
		RectTransform rectTransform = target.transform as RectTransform;
		if (null != rectTransform)
		{
			TutorialGameActions.ShowHandPointerUI(rectTransform, offset, flip, false);
		}
		else
		{
			TutorialGameActions.ShowHandPointerUI(target.transform, offset, flip, false);
		}
	}

	private void OnDisable()
	{
		if (this == s_Current)
		{
			Release();
		}
	}
}
